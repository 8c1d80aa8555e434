/*
 * Builds a "Contact Us" screen for a Xamarin.Forms app: a grid with a fixed header row above a
 * scrolling absolute layout. The layout holds name, phone, email and message fields plus Send and
 * Cancel buttons. The constructor must call InitializeComponents before defining the grid rows,
 * because the header row height is read from LBTop. Send validates the name and message,
 * serializes them with cached user data from Settings into JSON, and posts it to the web service.
 * On a "true" reply it shows an alert and navigates back. ResetUserData refills the three entry
 * fields from the cached user.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Net.Http;
using FFImageLoading.Forms;
using FFImageLoading;

namespace norroRex
{
    public class ContactUs
    {
        /// <summary>
        /// Page width and height in layout units, used to size the controls and to center the form
        /// vertically.
        /// </summary>
        int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;
        Entry EUserName, EPhone, EEmail;
        CustomLabel LBMessage;
        Editor EMessage;
        Button BTSave, BTCancel;
        Point BTSaveLocation,BTCancelLocation;
        public ScrollView Scroll = new ScrollView();
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        /// <summary>
        /// False while a send is in progress; BTSave_Clicked starts no new request until it is true
        /// again.
        /// </summary>
        bool IsReady = true;
        public ContactUs(int w,int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;

            this.home = home;
            this.w = w;
            this.h = h;

            // The width is fixed to w so children placed at absolute points line up with the
            // screen width.
            Container = new AbsoluteLayout() {WidthRequest = w,BackgroundColor = MainColor};
            InitializeComponents();
            Scroll.Content = Container;

            MainLayout = new Grid()
            {
                BackgroundColor = Settings.MainColor,
                RowSpacing = 0
            };

            // The header row takes LBTop's height (menuheight + 20 = 43), and the second row gets
            // the remaining space for the scroll view.
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            // LBTop sits in MenuBar, not Container, so its font family is set separately here.
            Settings.SetFont(ref Container);
            LBTop.FontFamily = Settings.EnglishFontFamily;

        }

        void InitializeComponents()
        {
            var FontSize = Settings.FontSize;
            // cheight is the height of the entries and buttons, and cwidth leaves a 10-unit margin
            // on each side.
            int cheight = 45,cwidth = w - 20,menuheight = 23;

            MenuBar = new AbsoluteLayout() { WidthRequest = w,HeightRequest = menuheight + 20};
            LBTop = new CustomLabel() { WidthRequest = w,HeightRequest = menuheight+20, TextColor = Color.White, FontSize = FontSize + 2, Text = "Contact Us",FontAttributes = FontAttributes.Bold,BackgroundColor = Settings.AppColor,HorizontalTextAlignment =  TextAlignment.Center,VerticalTextAlignment = TextAlignment.Center };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new CachedImage { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));


            // Centers the form below the header, using 7 * cheight + 5 as its estimated height.
            // For example, with h = 640: (640 - 43 - 320) / 2 = 138.5. On short screens the value
            // is clamped to at least 20.
            double cTop = (h - LBTop.HeightRequest - (7 * cheight + 5))/2;
            cTop = cTop > 20 ? cTop : 20;

            EUserName = new Entry() { WidthRequest = cwidth, HeightRequest = cheight, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "Your Name", BackgroundColor = Color.White };
            Point EUserNameLocation = new Point(10, cTop);
            Container.Children.Add(EUserName, EUserNameLocation);


            EPhone = new Entry() { WidthRequest = cwidth, HeightRequest = cheight, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "Your mobile number", Keyboard = Keyboard.Telephone, BackgroundColor = Color.White };
            cTop += cheight;
            Point EPhoneLocation = new Point(10, cTop);
            Container.Children.Add(EPhone, EPhoneLocation);


            EEmail = new Entry() { WidthRequest = cwidth, HeightRequest = cheight, TextColor = CustomLabelColor, FontSize = FontSize, Text = "",Placeholder = "Your email address", Keyboard = Keyboard.Email,BackgroundColor =  Color.White };
            cTop += cheight;
            Point EEmailLocation = new Point(10, cTop);
            Container.Children.Add(EEmail, EEmailLocation);

            LBMessage = new CustomLabel() { WidthRequest = cwidth,HeightRequest = Settings.CustomLabelheight, TextColor = Settings.UnFocusColor, FontSize = Settings.FontSize,Text = " Your message" };
            // Steps past the email entry using Settings.ButtonHeight + 5 rather than cheight.
            cTop += Settings.ButtonHeight + 5;
            Point LBMessageLocation = new Point(10, cTop);
            Container.Children.Add(LBMessage, LBMessageLocation);

            EMessage = new Editor() {WidthRequest = cwidth,HeightRequest = Settings.ButtonHeight * 3, TextColor = Color.Black, FontSize = Settings.FontSize, Text = "", BackgroundColor = Color.White };
            cTop += Settings.CustomLabelheight;
            Point EMessageLocation = new Point(10, cTop);
            Container.Children.Add(EMessage, EMessageLocation);

            // Each button is half of cwidth minus 1, leaving a 2-unit gap. For example, with w =
            // 360: cwidth = 340, each button is 169 wide, and Cancel starts at 10 + 169 + 2 = 181,
            // ending at 350 = w - 10.
            BTSave = new Button() { WidthRequest = cwidth / 2.0 - 1, HeightRequest = cheight, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Settings.AppColor, FontSize = FontSize, Text = "Send" };
            cTop += (EMessage.HeightRequest + 5);
            BTSaveLocation = new Point(10, cTop);
            Container.Children.Add(BTSave, BTSaveLocation);

            BTCancel = new Button() { WidthRequest = cwidth / 2.0 - 1, HeightRequest = cheight, TextColor = Color.White, BackgroundColor = Settings.DarkColor, FontAttributes = FontAttributes.Bold, FontSize = FontSize, Text = "Cancel" };
            BTCancelLocation = new Point(10 + BTCancel.WidthRequest + 2, cTop);
            Container.Children.Add(BTCancel, BTCancelLocation);

            Scroll.Scrolled += Scroll_Scrolled;

            AILoading = new ActivityIndicator() { Color = Color.Blue, IsRunning = false, WidthRequest = w };
            // Placed relative to the screen height; Scroll_Scrolled shifts it by ScrollY so it
            // stays at the same screen position while the form scrolls.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);

            BTSave.Clicked += BTSave_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
     
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { ImgBackClick(); }) });
            LBMessage.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { LBMessageClick(); }) });
        }

        /// <summary>
        /// Tapping the message label moves focus to the editor beneath it.
        /// </summary>
        void LBMessageClick()
        {
            EMessage.Focus();
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
        }

        void RedrawAILoading()
        {
            // Removes and re-adds the indicator only if it is already in Container, resetting it
            // to AILoadingLocation.
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }
        /// <summary>
        /// The back image goes through the home page's back handling, which BTSave_Clicked also
        /// calls after a successful send.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        private void BTCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel pops the page stack and asks home to redraw, instead of going through
            // SendBackButtonPressed.
            Settings.PageStack.Pop();
            home.RefreshContent();
        }

        private async void BTSave_Clicked(object sender, EventArgs e)
        {
            bool allowed = false;
            Settings.Message = "";
            // Only the name and the message are checked; the message must contain non-whitespace
            // text, and phone and email may be empty. Errors are reported through
            // Settings.Message, not shown directly.
            if (string.IsNullOrEmpty(EUserName.Text))
            {
                Settings.Message = "Please enter your name.";
            }
            else if(String.IsNullOrEmpty(EMessage.Text) || EMessage.Text.Trim() == "")
            {
                Settings.Message = "Please enter your message.";
            }
            else
            {
                allowed = true;
            }

            if(allowed && IsReady)
            {
                // Cleared before the first await so repeated taps during the request are ignored.
                // It is restored after the try/catch on both success and failure.
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    Settings.Message = "";
                    
                    // Reads Settings.cash.user inside the try, so any exception here is also
                    // reported as a connection problem.
                    var jsonObj = Newtonsoft.Json.JsonConvert.SerializeObject(new SendContactUs()
                    {
                        AppKey = Settings.AppKey,
                        RecordId = Settings.cash.user.RecordId,
                        UserName = EUserName.Text,
                        ContactNo = EPhone.Text,
                        Email = EEmail.Text,
                        Message = EMessage.Text,
                        UserId = Settings.cash.user.UserId,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName,
                        UserType = Settings.cash.user.UserType
                    });

                    // The whole JSON string is sent as a single form field named "Content".
                    var content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("Content", jsonObj) });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/SendContactUs"), content);
                    // A non-success status throws here, and the catch below turns it into the
                    // connection message.
                    response.EnsureSuccessStatusCode();

                    var jsonStr = await response.Content.ReadAsStringAsync();
                    // The reply is passed through Settings.GetJson before being compared with the
                    // literal "true". Any other reply leaves the page open with no message set.
                    jsonStr = Settings.GetJson(jsonStr);
                    if (jsonStr == "true")
                    {
                        await home.DisplayAlert("Potential", "Your message was sent successfully", "Ok");
                        home.SendBackButtonPressed();
                    }
                }
                catch
                {
                    Settings.Message = "Please check your internet connection";
                }
                IsReady = true;
                AILoading.IsRunning = false;
            }


        }

        public void ResetUserData()
        {
            // Overwrites whatever the user has typed with the cached user's values.
            EUserName.Text = Settings.cash.user.UserName;
            EPhone.Text = Settings.cash.user.ContactNo;
            EEmail.Text = Settings.cash.user.Email;
        }
    }
}
