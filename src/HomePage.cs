using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// The app's one page. Each screen shown is pushed onto Settings.PageStack; the main page and
    /// the sign-in screen start the stack afresh; back pops to the screen under it, or hides the app on a root.
    /// </summary>
    public class HomePage : ContentPage
    {
        public new View Content
        {
            get { return base.Content; }
            set
            {
                if (value == Settings.mainPage?.MainLayout || value == Settings.logIn?.MainLayout)
                {
                    Settings.PageStack.Clear();
                }
                if (Settings.PageStack.Count == 0 || Settings.PageStack.Peek() != value)
                {
                    Settings.PageStack.Push(value);
                }
                base.Content = value;
            }
        }

        public void RefreshContent()
        {
            base.Content = Settings.PageStack.Peek();
        }

        protected override bool OnBackButtonPressed()
        {
            if (Settings.PageStack.Count > 1)
            {
                Settings.PageStack.Pop();
                RefreshContent();
            }
            else
            {
                DependencyService.Get<IAppHider>().HideApp();
            }
            return true;
        }
    }
}
