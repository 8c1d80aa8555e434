// Stand-in for Rg.Plugins.Popup, which no registry here serves: popup pages kept in a stack that the device stand-in shows on top of the page.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly List<PopupPage> Stack = new List<PopupPage>();

        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        /// <summary>
        /// Ignores animate and completes at once, unlike Rg.Plugins.Popup's animated push.
        /// </summary>
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            if (Application.Current != null)
                page.Parent = Application.Current;
            PopupPage.Stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            // An empty stack is ignored here, where Rg.Plugins.Popup throws.
            if (PopupPage.Stack.Count > 0)
            {
                var page = PopupPage.Stack[PopupPage.Stack.Count - 1];
                PopupPage.Stack.RemoveAt(PopupPage.Stack.Count - 1);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }
    }
}
