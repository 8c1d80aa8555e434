/*
 * Shows a password-change screen and sends the new password to the web service. The constructor
 * builds a fixed header bar holding the title and a back image, and a scrolling form below it with
 * two password entries, a Save button and a hidden activity indicator. Tapping Save checks the
 * input locally, then posts a JSON request as the form field "Content" to the cached service
 * address plus "/ResetPassword". A reply of "true" makes the screen replace home's content: a
 * logged-in user gets the main page after the cached password is updated, anyone else gets the
 * sign-in screen. Every outcome is reported through Settings.Message, and RecordId should be set
 * before Save is tapped because it is sent as it stands.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// Sets a new password for RecordId: the forced change of a signed-in user (Exp7 "1"), which then
    /// opens the main page, or the last step of a recovery, which then opens the sign-in screen.
    /// </summary>
    public class ResetPassword
    {
        /// <summary>
        /// w is the screen width that every control is sized from; h is only stored.
        /// </summary>
        int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        private HomePage home;
        /// <summary>
        /// Created here rather than in the constructor; the constructor sets its Content only after
        /// InitializeComponents has filled Container.
        /// </summary>
        public ScrollView Scroll = new ScrollView();
        CustomLabel LBTop;
        public Entry EPassword, ERepeatPassword;
        Button BTSave;
        /// <summary>
        /// Guards against a second request while one is in flight: a Save tap while it is false
        /// passes all checks and does nothing, and it is set back to true after both success and
        /// failure.
        /// </summary>
        private bool IsReady = true;
        private ActivityIndicator AILoading;
        private CachedImage ImgBack;
        public string RecordId { get; set; }

        public ResetPassword(int w, int h, HomePage home)
        {
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = Settings.MainColor };
            // Must run before the row definitions, because the first row's height is read from
            // LBTop, which is still null until this call creates it.
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing = 0 };
            // The header row takes the label's height, 23 + 20 = 43, so the title bar keeps its
            // size and the form fills the rest.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            // The form goes in row 1 and the menu bar in row 0, so the header stays in place while
            // only the form scrolls.
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
        }

        private void InitializeComponents()
        {
            // top is both the height of each entry and button and the vertical step between them;
            // left is the control width, leaving a 10-unit margin on each side since controls sit
            // at x = 10 (for w = 360, controls are 340 wide and end at 350).
            var top = 45;
            var left = w - 20;
            var topMenu = 23;
            MenuBar = new AbsoluteLayout { BackgroundColor = Settings.DarkColor, WidthRequest = w, HeightRequest = topMenu + 20 };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = topMenu + 20,
                TextColor = Color.White,
                FontSize = Settings.FontSize + 2,
                Text = "NEW PASSWORD",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            // The back image is 43 - 10 = 33 units square, and placed at (5, 5) it leaves 5 units
            // above and below in the 43-unit bar.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            // Tapping the image goes through the page's back-button handling, just as the hardware
            // back key does.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { home.SendBackButtonPressed(); }) });
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // Controls stack at y = 20, 65 and 110, and the indicator at 155, just below the
            // button.
            var y = 20.0;
            EPassword = new Entry { WidthRequest = left, HeightRequest = top, TextColor = Color.Black, FontSize = Settings.FontSize, Placeholder = "New Password", Text = "", IsPassword = true, BackgroundColor = Color.White };
            Container.Children.Add(EPassword, new Point(10, y));
            y += top;
            ERepeatPassword = new Entry { WidthRequest = left, HeightRequest = top, TextColor = Color.Black, FontSize = Settings.FontSize, Placeholder = "Repeat Password", Text = "", IsPassword = true, BackgroundColor = Color.White };
            Container.Children.Add(ERepeatPassword, new Point(10, y));
            y += top;
            BTSave = new Button { WidthRequest = left, HeightRequest = top, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = Settings.FontSize, Text = "Save", FontAttributes = FontAttributes.Bold };
            BTSave.Clicked += BTSave_Clicked;
            Container.Children.Add(BTSave, new Point(10, y));
            // The indicator spins from the start; the save handler shows and hides it only through
            // IsVisible.
            AILoading = new ActivityIndicator { Color = Color.Blue, IsRunning = true, IsVisible = false, WidthRequest = w };
            Container.Children.Add(AILoading, new Point(0, y + top));
        }

        private async void BTSave_Clicked(object sender, EventArgs e)
        {
            // The checks run in order: length first, then match, then the busy flag, so a short
            // password is reported even when the two fields differ. Text starts as "" so Length
            // works before any typing, and Length counts UTF-16 characters.
            if (EPassword.Text.Length < 6)
                Settings.Message = "Password must be at least 6 characters.";
            else if (EPassword.Text != ERepeatPassword.Text)
                Settings.Message = "Password is not matched. please check your password again.";
            else if (IsReady)
            {
                IsReady = false;
                AILoading.IsVisible = true;
                try
                {
                    // The request carries the app key, the record id, the new password and both
                    // database names from the cache, serialized as one JSON string.
                    var content = JsonConvert.SerializeObject(new ResetPasswordRequest { AppKey = Settings.AppKey, RecordId = RecordId, Password = EPassword.Text, BaseDBName = Settings.cash.BaseDBName, DBName = Settings.cash.DBName });
                    // The JSON goes as a single form-urlencoded field named "Content", not as a
                    // JSON body.
                    var httpContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Content", content) });
                    HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/ResetPassword"), httpContent);
                    // A non-success status throws here and ends up in the catch below, so it is
                    // reported as a connection problem, like any other exception in the block.
                    response.EnsureSuccessStatusCode();
                    var json = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    // Only the exact string "true" from Settings.GetJson counts as success; any
                    // other reply gets the generic error message.
                    if (json == "true")
                    {
                        Settings.Message = "Your password was changed successfully";
                        // A logged-in user is in a forced change: the cached password is replaced
                        // and saved so the stored credentials match the new one, the main page's
                        // images are reset for the user's role, and the main page is shown.
                        // Without a login this was a recovery, so the sign-in screen follows.
                        if (Settings.cash.LoggedIn)
                        {
                            Settings.cash.user.Password = EPassword.Text;
                            Settings.SaveCash();
                            Settings.mainPage.ResetImageListAsync(Settings.cash.user.UserRole);
                            home.Content = Settings.mainPage.MainLayout;
                        }
                        else
                        {
                            home.Content = Settings.logIn.MainLayout;
                        }
                    }
                    else
                    {
                        Settings.Message = "An error occured please try again later";
                    }
                }
                catch
                {
                    Settings.Message = "Please check your internet connection";
                }
                // Reached after success, a refused reply and an exception alike, so the button
                // works again and the spinner is hidden even when the page has already been
                // replaced.
                IsReady = true;
                AILoading.IsVisible = false;
            }
        }
    }
}
