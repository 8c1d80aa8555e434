/*
 * Shows a small rounded box with a running spinner over a "Loading ...." label, centred on a
 * transparent layer of the given size. The constructor builds the layout and sets it as the page
 * content. The back button and taps outside the box are both ignored, so the popup stays until
 * code closes it.
 */
using Xamarin.Forms;

namespace norroRex
{
	public class SavingPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        int w;
        int h;
        AbsoluteLayout Container;
        AbsoluteLayout ALSaving;
        CustomLabel LBSaving;
        ActivityIndicator AILoading;
        HomePage home;
        public SavingPopup(int w, int h,HomePage home)
        {
            this.w = w;
            this.h = h;
            this.home = home;
            InitializeComponents();
            Settings.SetFont(ref Container);
            this.Content = Container;
        }
        private void InitializeComponents()
        {
            // The transparent layer spans the full w by h passed in, and the box is centred on it.
            Container = new AbsoluteLayout
            {
                WidthRequest = w,
                HeightRequest = h,
                BackgroundColor = Color.Transparent
            };
            // The box is one button height tall for the spinner plus one label height for the text
            // under it.
            ALSaving = new AbsoluteLayout
            {
                WidthRequest = 200,
                HeightRequest = Settings.ButtonHeight + Settings.CustomLabelheight,
                BackgroundColor = Color.White
            };
            AILoading = new ActivityIndicator
            {
                WidthRequest = 200,
                HeightRequest = Settings.ButtonHeight,
                IsRunning = true,
                BackgroundColor = Color.Transparent,
                Color = Settings.AppColor
            };
            ALSaving.Children.Add(AILoading, new Point(0, 0));
            LBSaving = new CustomLabel
            {
                WidthRequest = 200,
                HeightRequest = Settings.CustomLabelheight,
                TextColor = Color.Black,
                FontSize = Settings.FontSize + 2,
                Text = "Loading ....",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // The label starts at y = ButtonHeight, directly under the spinner.
            ALSaving.Children.Add(LBSaving, new Point(0, Settings.ButtonHeight));
          
            // The frame takes the box's size, so its 10-radius corners clip the white box.
            Frame FPop = new Frame
            {
                CornerRadius = 10,
                IsClippedToBounds = true,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                OutlineColor = Settings.UnFocusColor,
                Content = ALSaving,
                WidthRequest = ALSaving.WidthRequest,
                HeightRequest = ALSaving.HeightRequest
            };
            // Centres the box: with w = 400, the 200-wide box starts at x = (400 - 200) / 2 = 100,
            // and its y comes the same way from h and its height.
            Point P = new Point((w - ALSaving.WidthRequest) / 2, (h - ALSaving.HeightRequest) / 2);
            Container.Children.Add(FPop, P);
        }
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }

        /// <summary>
        /// Returning false keeps the popup open when the area outside the box is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
