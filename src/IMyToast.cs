/*
 * Contract that shows a text message; the flag selects short display.
 */
namespace norroRex
{
   public interface IMyToast
    {
       void MakeText(string Text, bool Short);
    }
}
