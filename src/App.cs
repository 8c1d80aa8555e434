using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// The application a phone's platform starts: one HomePage on which the splash screen loads the
    /// saved session, builds every screen and then shows sign-in or the main page.
    /// </summary>
    public class App : Application
    {
        public App(int width, int height)
        {
            Settings.width = width;
            Settings.height = height;
            Settings.homePage = new HomePage();
            MainPage = Settings.homePage;
            Settings.splashScreen = new SplashScreen(width, height, Settings.homePage);
        }
    }
}
