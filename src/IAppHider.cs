/*
 * Contract with one parameterless void method that hides the app.
 */
namespace norroRex
{
    public interface IAppHider
    {
        void HideApp();
    }
}
