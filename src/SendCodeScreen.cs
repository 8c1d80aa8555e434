/*
 * Builds the password-reset screen that asks whether a reset code should go to the user's email or
 * phone, and sends the request. The screen is a three-row Grid: header bar, error label, and a
 * scrolled absolute layout holding the user card, the two masked contact options with radio
 * buttons, and the Continue / Not my account buttons. Setting User fills in the masked contacts
 * and picks the default option, and it must happen before Continue, which reads User.RecordId.
 * Continue posts to the web service's SendCode endpoint. On a "true" reply it hands the record id
 * and masked contact to Settings.receiveCode and swaps the home page content to that screen; Not
 * my account swaps back to Settings.forgotPassword.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace norroRex
{
    public class SendCodeScreen
    {
        int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container,MenuBar;
        public ScrollView Scroll = new ScrollView();
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        HomePage home;

        CustomLabel LBTop, LBUserName, LBePMSUser, LBInstructions, LBLine, LBMailCode, LBMail, LBMobileCode, LBMobile;
        AsNum.XFControls.Radio CRBMail, CRBMobile;
        Button BTContinue, BTCancel;
        CustomLabel LBError;
        FFImageLoading.Forms.CachedImage ImgUser, ImgBack;

        ActivityIndicator AILoading;
        Point AILoadingLocation;

        /// <summary>
        /// Guards Continue so that a second tap during a pending request does nothing; it is reset
        /// once the request finishes or fails.
        /// </summary>
        bool IsReady = true;

        User user;

        /// <summary>
        /// The setter reads ContactNo.Length and Email.IndexOf directly, so both must be non-null
        /// when a user is assigned.
        /// </summary>
        public User User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
                LBUserName.Text = user.UserName;
                if (user.ImagePath != null && user.ImagePath.Length > 4)
                {
                    // The source is cleared first, so the property changes even when the same path
                    // or image is assigned again.
                    ImgUser.Source = null;
                    ImgUser.Source = user.ImagePath;
                }
                else
                {
                    ImgUser.Source = null;
                    ImgUser.Source = ImageSource.FromResource("norroRex.Images.male.png");
                }
                // Keeps the first two digits and the last one and inserts stars in between, so the
                // length stays the same: "0123456789" becomes "019" and then "01*******9". Numbers
                // of three or fewer characters are shown as they are.
                string m = user.ContactNo; int l = m.Length;
                if (l > 3)
                {
                    m = m[0].ToString() + m[1].ToString() + m[l - 1].ToString();
                    for (int i = 0; i < l - 3; i++)
                    {
                        m = m.Insert(2, "*");
                    }
                }
                LBMobile.Text = m;
                LBMobileCode.IsVisible = LBMobile.IsVisible = CRBMobile.IsVisible = true;

                string mail = user.Email;
                int x = mail.IndexOf('@') + 1;
                if (x > 3)
                {
                    mail = mail[0].ToString() + mail[1].ToString() + mail[x - 1].ToString() + mail.Substring(x);
                    for (int i = 0; i < x - 3; i++)
                    {
                        mail = mail.Insert(2, "*");
                    }
                }
                LBMail.Text = mail;
                // The email option is offered and preselected only for a valid address; otherwise
                // it is hidden and disabled, and SMS is selected, so exactly one option is
                // selected either way.
                if (Settings.IsValidEmail(user.Email))
                {
                    CRBMobile.IsSelected = false;
                    CRBMail.IsSelected = true;
                    CRBMail.IsEnabled = true;
                    CRBMail.IsVisible = true;
                    LBMail.IsVisible = true;
                    LBMailCode.IsVisible = true;
                }
                else
                {
                    CRBMobile.IsSelected = true;
                    CRBMail.IsSelected = false;
                    CRBMail.IsEnabled = false;
                    CRBMail.IsVisible = false;
                    LBMail.IsVisible = false;
                    LBMailCode.IsVisible = false;
                }
            }
        }

        public SendCodeScreen(int w, int h, HomePage home)
        {
            // Sets the background of the home page, not of this screen's grid.
            home.BackgroundColor = CustomLabelColor;

            this.home = home; this.w = w; this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid();
            MainLayout.BackgroundColor = Settings.MainColor;
            // The row heights are read from LBTop and LBError, so InitializeComponents must run
            // before these lines.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBError.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            // Row 2 takes the remaining height, so only the scrolled content moves while the
            // header and error label stay fixed.
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(LBError, 0, 1);
            LBError.Margin = new Thickness(10, 0, 10, 0);
            LBError.BackgroundColor = Settings.MainColor;

            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            LBError.FontFamily = LBTop.FontFamily = Settings.EnglishFontFamily;
        }

        void InitializeComponents()
        {
            double font = Settings.FontSize;
            int entryHeight = 45, entryWidth = w - 20, labelHeight = 23;



            MenuBar = new AbsoluteLayout();
            MenuBar.BackgroundColor = Settings.DarkColor;
            MenuBar.WidthRequest = w;
            MenuBar.HeightRequest = labelHeight + 20 + entryHeight;

            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = labelHeight + 20,
                TextColor = Color.White,
                FontSize = font + 2,
                Text = "RESET YOUR PASSWORD",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));



            ImgBack = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The back image is a square 10 smaller than the title bar, so with labelHeight 23 it
            // is 33 by 33 at (5, 5), which centres it vertically.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            LBError = new CustomLabel() { WidthRequest = entryWidth, HeightRequest = labelHeight * 2, FontSize = font };
            // The shared message is cleared when the screen is built.
            Settings.Message = "";
            LBError.VerticalTextAlignment = TextAlignment.Center;





            // Vertically centres content of about 4 entries and 8 labels, then lifts it by the
            // header, error row and one label. With h = 800: 4*45 + 8*23 + 15 = 379, (800 - 379) /
            // 2 = 210 (integer division), minus 43 + 46 + 23 gives 98. Small screens are clamped
            // to 0.
            double currentY = (h - (4 * entryHeight + 8 * labelHeight + 15)) / 2;
            currentY -= LBTop.HeightRequest + LBError.HeightRequest + labelHeight;
            currentY = currentY > 0 ? currentY : 0;


            ImgUser = new FFImageLoading.Forms.CachedImage
            {
                WidthRequest = 2 * entryHeight,
                HeightRequest = 2 * entryHeight,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.male.png"),
            };
            Container.Children.Add(ImgUser, new Point(10, currentY));

            LBUserName = new CustomLabel
            {
                WidthRequest = entryWidth,
                HeightRequest = labelHeight + 6,
                TextColor = CustomLabelColor,
                FontSize = font + 3,
                Text = "User Name",
                FontAttributes = FontAttributes.Bold,
            };
            // The name sits to the right of the 90-wide user image: 10 + 90 + 5 = 105.
            double x = 10 + ImgUser.WidthRequest + 5;
            double y = currentY + 15;
            Container.Children.Add(LBUserName, new Point(x, y));

            LBePMSUser = new CustomLabel
            {
                WidthRequest = entryWidth,
                HeightRequest = labelHeight,
                TextColor = Color.Gray,
                FontSize = font,
                Text = "ePMS user",
            };
            x = 10 + ImgUser.WidthRequest + 5;
            y = currentY + 15;
            Container.Children.Add(LBePMSUser, new Point(x, y + LBUserName.HeightRequest + 5));





            LBInstructions = new CustomLabel()
            {
                WidthRequest = entryWidth,
                HeightRequest = labelHeight * 2,
                TextColor = CustomLabelColor,
                FontSize = font,
                Text = "How do you want to get the code to reset your password?",
            };
            // Moves below the user image, which is 2 * entryHeight = 90 high, plus a 10 gap.
            currentY += 2 * entryHeight + 10;
            Container.Children.Add(LBInstructions, new Point(10, currentY));





            LBLine = new CustomLabel
            {
                WidthRequest = entryWidth,
                MinimumHeightRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Black
            };
            // The one-unit line sits just under the two-line instruction label, 48 below its top.
            Container.Children.Add(LBLine, new Point(10, currentY + 2 * labelHeight + 2));






            LBMailCode = new CustomLabel()
            {
                WidthRequest = entryWidth,
                HeightRequest = labelHeight,
                TextColor = CustomLabelColor,
                FontSize = font,
                Text = "Send Code via Email",
                FontAttributes = FontAttributes.Bold,
            };
            currentY += 2 * labelHeight + 15;
            Container.Children.Add(LBMailCode, new Point(10, currentY));



            LBMail = new CustomLabel()
            {
                WidthRequest = entryWidth - 50,
                HeightRequest = labelHeight,
                TextColor = CustomLabelColor,
                FontSize = font,
                Text = "u*******1@mail.example"
            };
            currentY += labelHeight + 5;
            Container.Children.Add(LBMail, new Point(10, currentY));

            CRBMail = new AsNum.XFControls.Radio();
            CRBMail.IsSelected = false;
            // The radio goes in the 50-unit space at the right of the row; the value label is
            // entryWidth - 50 wide, leaving that space free.
            Container.Children.Add(CRBMail, new Point(w - 50, currentY));




            LBMobileCode = new CustomLabel()
            {
                WidthRequest = entryWidth,
                HeightRequest = labelHeight,
                TextColor = CustomLabelColor,
                FontSize = font,
                Text = "Send Code via SMS",
                FontAttributes = FontAttributes.Bold,
                IsVisible = false,
            };
            currentY += labelHeight + 5;
            Container.Children.Add(LBMobileCode, new Point(10, currentY));


            LBMobile = new CustomLabel()
            {
                WidthRequest = entryWidth - 50,
                HeightRequest = labelHeight,
                TextColor = CustomLabelColor,
                FontSize = font,
                Text = "000*********0",
                IsVisible = false,
            };
            currentY += labelHeight + 5;
            Container.Children.Add(LBMobile, new Point(10, currentY));

            // SMS starts selected but hidden, and the User setter makes it visible and picks the
            // final selection.
            CRBMobile = new AsNum.XFControls.Radio { IsSelected = true, IsVisible = false };
            Container.Children.Add(CRBMobile, new Point(w - 50, currentY));





            // Both buttons split the row with a 2-unit gap: with w = 360, entryWidth is 340, each
            // button is 169 wide, and Cancel starts at x = 181.
            BTContinue = new Button()
            {
                WidthRequest = entryWidth / 2.0 - 1,
                HeightRequest = entryHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                Text = "Continue",
                FontAttributes = FontAttributes.Bold
            };
            currentY += 5 + entryHeight;
            Container.Children.Add(BTContinue, new Point(10, currentY));





            BTCancel = new Button()
            {
                WidthRequest = entryWidth / 2.0 - 1,
                HeightRequest = entryHeight,
                TextColor = Color.White,
                BackgroundColor = CustomLabelColor,
                FontSize = font,
                Text = "Not my account",
                FontAttributes = FontAttributes.Bold
            };
            Container.Children.Add(BTCancel, new Point(10 + BTCancel.WidthRequest + 2, currentY));








            BTContinue.Clicked += BTContinue_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
            // Scrolling moves the loading indicator with the scroll offset.
            Scroll.Scrolled += Scroll_Scrolled;





            AILoading = new ActivityIndicator() { Color = Color.Blue, IsRunning = false, WidthRequest = w };
            // With h = 800 the indicator is placed at y = 400 - 103 = 297 inside the scrolled
            // layout.
            AILoadingLocation = new Point(0, (h / 2 - (LBTop.HeightRequest + 60)));
            Container.Children.Add(AILoading, AILoadingLocation);





            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgBackClick()) });
            CRBMail.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CRBMailClick()) });
            CRBMobile.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CRBMobileClick()) });



            SetImagesForRadio();
        }

        /// <summary>
        /// Both radios get the same on and off images; the click handlers call this again after
        /// every selection change.
        /// </summary>
        void SetImagesForRadio()
        {
            CRBMail.OnImg = ImageSource.FromResource("norroRex.Images.On.png");
            CRBMail.OffImg = ImageSource.FromResource("norroRex.Images.Off.png");
            CRBMobile.OnImg = ImageSource.FromResource("norroRex.Images.On.png");
            CRBMobile.OffImg = ImageSource.FromResource("norroRex.Images.Off.png");
        }

        /// <summary>
        /// Tapping the option that is already selected does nothing, so one option always stays
        /// selected; choosing this one clears the other.
        /// </summary>
        void CRBMobileClick()
        {
            if (!CRBMobile.IsSelected)
            {
                CRBMobile.IsSelected = true;
                CRBMail.IsSelected = false;
                SetImagesForRadio();
            }
        }

        void CRBMailClick()
        {
            if (!CRBMail.IsSelected)
            {
                CRBMail.IsSelected = true;
                CRBMobile.IsSelected = false;
                SetImagesForRadio();
            }
        }

        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Shifting by the scroll offset cancels the scroll, so the indicator stays at the same
            // place on screen while the content moves under it.
            AILoading.TranslationY = e.ScrollY;
        }

        /// <summary>
        /// Moves the indicator back to its stored location, and only when it is already in the
        /// container.
        /// </summary>
        void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }

        void BTCancel_Clicked(object sender, EventArgs e)
        {
            // Swaps the whole home page content back to the forgot-password layout rather than
            // pushing a page.
            home.Content = Settings.forgotPassword.MainLayout;
        }

        async void BTContinue_Clicked(object sender, EventArgs e)
        {
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    // Text carries the raw email or phone number, chosen by whichever radio is
                    // selected, not the masked text shown on screen.
                    string content = JsonConvert.SerializeObject(new SendCode()
                    {
                        AppKey = Settings.AppKey,
                        RecordId = User.RecordId,
                        Text = CRBMail.IsSelected ? (user.Email) : (user.ContactNo),
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName
                    });
                    // The JSON is sent as the single form field "Content" in a URL-encoded body.
                    var formContent = new System.Net.Http.FormUrlEncodedContent(new[]
                    {
                    new System.Collections.Generic.KeyValuePair<string, string>("Content", content)
                    });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/SendCode"), formContent);

                    // A non-success status throws here, and the catch below turns it into the
                    // connection message.
                    response.EnsureSuccessStatusCode();

                    // The body is passed through Settings.GetJson and then read as a JSON string;
                    // only the exact value "true" counts as sent, and anything else shows the
                    // retry message.
                    string reply = JsonConvert.DeserializeObject<string>(Settings.GetJson(await response.Content.ReadAsStringAsync()));
                    if (reply == "true")
                    {
                        // The next screen is given the masked contact, so the full address or
                        // number is not shown there.
                        if (CRBMail.IsSelected)
                            Settings.receiveCode.EmailText = LBMail.Text;
                        else
                            Settings.receiveCode.EmailText = LBMobile.Text;
                        Settings.receiveCode.RecordId = User.RecordId;
                        home.Content = Settings.receiveCode.MainLayout;
                        // The code box is cleared after the layout swap, so any code left from an
                        // earlier attempt is not shown.
                        Settings.receiveCode.ECode.Text = "";
                    }
                    else
                        Settings.Message = "Please try again later";
                }
                catch
                {
                    // Every failure lands here, from network errors and bad status to JSON
                    // parsing, and each gives the same message.
                    Settings.Message = "Please check your internet connection";
                }
                // Runs after success or failure alike, so the button becomes usable again and the
                // spinner stops.
                IsReady = true;
                AILoading.IsRunning = false;
            }
        }
    }
}
