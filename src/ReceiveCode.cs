/*
 * Checks a recovery code with the web service. Continue packs the typed code, RecordId and the
 * cached company's database names into a CheckCode body, then posts it as the form field Content
 * to the cached WebServiceUrl plus "/CheckCode". On the reply "true" it primes the shared
 * reset-password screen and shows it. RecordId, and EmailText for the prompt, need to be set
 * before the screen is shown; each outcome is reported through Settings.Message.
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
    /// Second step of the password recovery: the code sent by SendCodeScreen is typed and checked
    /// with CheckCode; a right code opens ResetPassword for the same account.
    /// </summary>
    public class ReceiveCode
    {
        int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        private HomePage home;
        public ScrollView Scroll = new ScrollView();
        CustomLabel LBTop;
        CustomLabel LBEmail;
        public Entry ECode;
        Button BTContinue;
        /// <summary>
        /// Cleared while a check is in flight, so repeated taps on Continue send one request at a
        /// time. It is set again after every outcome, because the catch swallows all exceptions.
        /// </summary>
        private bool IsReady = true;
        private ActivityIndicator AILoading;
        private CachedImage ImgBack;
        public string RecordId { get; set; }
        /// <summary>
        /// Write-only: there is no getter, so the shown address cannot be read back from this
        /// screen.
        /// </summary>
        public string EmailText
        {
            set { LBEmail.Text = "The code was sent to " + value + ", please type it below."; }
        }

        public ReceiveCode(int w, int h, HomePage home)
        {
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = Settings.MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing = 0 };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
        }

        private void InitializeComponents()
        {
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
                Text = "ENTER THE CODE",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { home.SendBackButtonPressed(); }) });
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // Rows stack down from y = 20 in steps of top = 45: the 90-high prompt, the entry at
            // 110, Continue at 155 and the spinner at 200. left = w - 20 keeps a 10-unit margin on
            // both sides.
            var y = 20.0;
            LBEmail = new CustomLabel { WidthRequest = left, HeightRequest = top * 2, TextColor = Color.Black, FontSize = Settings.FontSize };
            Container.Children.Add(LBEmail, new Point(10, y));
            y += top * 2;
            // The numeric keyboard only shapes input; the text is sent as typed with no digit
            // check.
            ECode = new Entry { WidthRequest = left, HeightRequest = top, TextColor = Color.Black, FontSize = Settings.FontSize, Placeholder = "Code", Text = "", Keyboard = Keyboard.Numeric, BackgroundColor = Color.White };
            Container.Children.Add(ECode, new Point(10, y));
            y += top;
            BTContinue = new Button { WidthRequest = left, HeightRequest = top, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = Settings.FontSize, Text = "Continue", FontAttributes = FontAttributes.Bold };
            BTContinue.Clicked += BTContinue_Clicked;
            Container.Children.Add(BTContinue, new Point(10, y));
            AILoading = new ActivityIndicator { Color = Color.Blue, IsRunning = true, IsVisible = false, WidthRequest = w };
            Container.Children.Add(AILoading, new Point(0, y + top));
        }

        private async void BTContinue_Clicked(object sender, EventArgs e)
        {
            // The empty check comes before the IsReady guard, so a blank code sets a message even
            // while a check is running.
            if (ECode.Text == null || ECode.Text.Length < 1)
            {
                Settings.Message = "Please enter the code";
                return;
            }
            if (!IsReady)
                return;
            IsReady = false;
            AILoading.IsVisible = true;
            try
            {
                var content = JsonConvert.SerializeObject(new CheckCode { AppKey = Settings.AppKey, RecordId = RecordId, Code = ECode.Text, BaseDBName = Settings.cash.BaseDBName, DBName = Settings.cash.DBName });
                var httpContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Content", content) });
                HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/CheckCode"), httpContent);
                // A non-success status throws here and, like a network or URI failure, lands in
                // the catch, so every failure reads as a connection problem.
                response.EnsureSuccessStatusCode();
                var json = Settings.GetJson(await response.Content.ReadAsStringAsync());
                // Only the exact string "true" from Settings.GetJson counts as a match; any other
                // reply is treated as a wrong code.
                if (json == "true")
                {
                    // The reset screen is shared, so its RecordId is overwritten and both password
                    // boxes are emptied before it is shown. Setting home.Content then pushes it
                    // onto the page stack above this screen.
                    Settings.resetPassword.RecordId = RecordId;
                    Settings.resetPassword.EPassword.Text = "";
                    Settings.resetPassword.ERepeatPassword.Text = "";
                    home.Content = Settings.resetPassword.MainLayout;
                }
                else
                {
                    Settings.Message = "The code is not correct please try again";
                }
            }
            catch
            {
                Settings.Message = "Please check your internet connection";
            }
            IsReady = true;
            AILoading.IsVisible = false;
        }
    }
}
