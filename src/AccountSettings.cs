/*
 * Builds an account settings screen in code: a fixed top bar with a back image sits above a
 * scrolling absolute layout that holds five entry fields, Save and Cancel buttons, an
 * update-request button and a loading indicator. The fields start empty until ResetUserData copies
 * them from Settings.cash.user and decides which of them a "Customer" may edit. Save checks the
 * input in order, then posts the account as JSON to the web service's ModifyAccount endpoint. When
 * the reply is "true" it copies the values into the cached user and saves the cache. Outcomes are
 * reported through Settings.Message, and IsReady blocks overlapping saves.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace norroRex
{
    public class AccountSettings
    {
        /// <summary>
        /// Width and height given to the constructor: w sizes the bar, container and fields, and h
        /// centres the form vertically.
        /// </summary>
        int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;

        Entry EUserName, EPhone, EEmail, EPassword, ERepeatPassword;

        Button BTSave, BTCancel, BTUpdateRequest;

        public ScrollView Scroll = new ScrollView();

        Point BTSaveLocation, BTCancelLocation;

        ActivityIndicator AILoading;
        /// <summary>
        /// Kept so that RedrawAILoading can put the indicator back at the same point.
        /// </summary>
        Point AILoadingLocation;

        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;

        /// <summary>
        /// Cleared while a save request is in flight, so a second Save click during that time
        /// passes validation but sends nothing.
        /// </summary>
        bool IsReady = true;

        public AccountSettings(int w, int h, HomePage home)
        {
            // Changes the background of the shared HomePage to black as a side effect of building
            // this screen.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w; this.h = h;
            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor
            };
            // Must run before the grid is built, because LBTop and MenuBar are created here and
            // the first row's height reads LBTop.HeightRequest.
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid() { BackgroundColor = Settings.MainColor, RowSpacing = 0 };
            // Row 0 is fixed at the bar height (23 + 20 = 43) and row 1 takes the rest, so the
            // menu bar stays put while the form scrolls.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            // LBTop lives in MenuBar rather than Container, so it gets its font family directly.
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }
        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
            int rowHeight = 45;
            // Fields sit at x = 10 with width w - 20, which leaves a 10 unit margin on each side.
            int fieldWidth = w - 20;
            int labelHeight = 23;
            MenuBar = new AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = labelHeight + 20
            };

            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = labelHeight + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "ACCOUNT SETTINGS",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The back image is a square 10 smaller than the bar (43 - 10 = 33). Placed at (5, 5),
            // it is centred vertically.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // Centres the form block below the bar, using 7 rows of 45 plus a 5 gap (320). For
            // example, h = 800 gives (800 - 43 - 320) / 2 = 218.5. Short screens clamp to 20 and
            // rely on scrolling.
            double TextTop = (h - LBTop.HeightRequest - (7 * rowHeight + 5)) / 2;
            TextTop = TextTop > 20 ? TextTop : 20;

            // First name can never be edited here, yet Save still rejects it if it is empty.
            EUserName = new Entry()
            {
                WidthRequest = fieldWidth,
                HeightRequest = rowHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                Text = "",
                IsEnabled = false,
                Placeholder = "First Name",
                BackgroundColor = Color.White
            };

            Container.Children.Add(EUserName, new Point(10, TextTop));
            EPhone = new Entry()
            {
                WidthRequest = fieldWidth,
                HeightRequest = rowHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                Text = "",
                Placeholder = "Mobile Number",
                Keyboard = Keyboard.Telephone,
                BackgroundColor = Color.White
            };

            TextTop = TextTop + rowHeight;
            Point pt;
            pt = new Point(10, TextTop);
            Container.Children.Add(EPhone, pt);
            EEmail = new Entry()
            {
                WidthRequest = fieldWidth,
                HeightRequest = rowHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                Text = "",
                Placeholder = "Email address",
                Keyboard = Keyboard.Email,
                BackgroundColor = Color.White
            };

            TextTop = TextTop + rowHeight;
            pt = new Point(10, TextTop);
            Container.Children.Add(EEmail, pt);
            EPassword = new Entry()
            {
                WidthRequest = fieldWidth,
                HeightRequest = rowHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                Text = "",
                IsPassword = true,
                Placeholder = "Type your password",
                BackgroundColor = Color.White
            };

            TextTop = TextTop + rowHeight;
            pt = new Point(10, TextTop);
            Container.Children.Add(EPassword, pt);
            ERepeatPassword = new Entry()
            {
                WidthRequest = fieldWidth,
                HeightRequest = rowHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                Text = "",
                IsPassword = true,
                Placeholder = "Re-type your password",
                BackgroundColor = Color.White
            };

            TextTop = TextTop + rowHeight;
            pt = new Point(10, TextTop);
            Container.Children.Add(ERepeatPassword, pt);

            // Save and cancel buttons
            BTSave = new Button()
            {
                WidthRequest = fieldWidth / 2.0 - 1,
                HeightRequest = rowHeight,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "Save",
            };
            // Leaves a 5 unit gap between the last entry and the button row.
            TextTop = TextTop + rowHeight + 5;
            BTSaveLocation = new Point(10, TextTop);
            Container.Children.Add(BTSave, BTSaveLocation);
            
            BTCancel = new Button()
            {
                WidthRequest = fieldWidth / 2.0 - 1,
                HeightRequest = rowHeight,
                TextColor = Color.White,
                BackgroundColor = CustomLabelColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize,
                Text = "Cancel",
            };
            // Each button is half the field width minus 1, and Cancel starts 2 past Save's end.
            // With w = 360, both are 169 wide and Cancel sits at x = 181, ending at 350, which is
            // flush with the fields.
            BTCancelLocation = new Point(10 + BTCancel.WidthRequest + 2, TextTop);
            Container.Children.Add(BTCancel, BTCancelLocation);

            BTUpdateRequest = new Button()
            {
                WidthRequest = fieldWidth,
                HeightRequest = rowHeight,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "Request to update my details"
            };

            TextTop = TextTop + rowHeight + 5;
            pt = new Point(10, TextTop);
            Container.Children.Add(BTUpdateRequest, pt);
            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator()
            {
                Color = Color.Blue,
                IsRunning = false,
                WidthRequest = w
            };

            // The indicator is placed in container coordinates at half the height less the bar
            // height and 60.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);

            BTSave.Clicked += BTSave_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
            BTUpdateRequest.Clicked += BTUpdateRequest_Clicked;

            var Click_ImageBack = new TapGestureRecognizer();
            Click_ImageBack.Command = new Command(() =>
            {
                ImgBackClick();
            });
            ImgBack.GestureRecognizers.Add(Click_ImageBack);
        }

        private void BTUpdateRequest_Clicked(object sender, EventArgs e)
        {
            // Refreshes the other screen's data, then swaps the page content directly without
            // pushing onto Settings.PageStack.
            Settings.updateRequestScreen.ResetUserData();
            home.Content = Settings.updateRequestScreen.MainLayout;
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Moves the indicator by the scroll offset so it keeps the same position on screen
            // while the content scrolls.
            AILoading.TranslationY = e.ScrollY;
        }
        void RedrawAILoading()
        {
            // The indicator is re-added at its stored point only if it is currently a child.
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }

        private void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        private void BTCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel pops the page stack and asks home to redraw, whereas the back image goes
            // through the back-button handling.
            Settings.PageStack.Pop();
            home.RefreshContent();
        }

        async private void BTSave_Clicked(object sender, EventArgs e)
        {
            // The checks stop at the first failure, and Message is cleared first so an old message
            // does not linger. The order is name, phone, email, password length of at least 6,
            // then repeated password match.
            bool IsValid = false;
            Settings.Message = "";
            if (EUserName.Text == "" || EUserName.Text == null)
                Settings.Message = "Please enter your first name.";
            else if (EPhone.Text == "" || EPhone.Text == null)
                Settings.Message = "Please enter your mobile number.";
            else if (!Settings.IsValidEmail(EEmail.Text))
                Settings.Message = "Please make sure that you entered your email correctly.";
            else if (EPassword.Text.Length < 6)
                Settings.Message = "Password must be at least 6 characters.";
            else if (EPassword.Text != ERepeatPassword.Text)
                Settings.Message = "Password is not matched. please check your password again.";
            else IsValid = true;

            // Invalid input only sets Message, so no request is sent.
            if (IsValid && IsReady)
            {
                // IsReady is cleared and the spinner started before the first await, so clicks
                // that arrive while the request runs are ignored.
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    Settings.Message = "";
                    // Identity fields come from the cached user, while the editable values come
                    // from the entries.
                    ModifyAccount modifyaccount = new ModifyAccount()
                    {
                        AppKey = Settings.AppKey,
                        RecordId = Settings.cash.user.RecordId,
                        UserName = EUserName.Text,
                        ContactNo = EPhone.Text,
                        Email = EEmail.Text,
                        UserType = Settings.cash.user.UserType,
                        Password = EPassword.Text,
                        CompanyId = Settings.cash.user.CompanyId,
                        UserId = Settings.cash.user.UserId,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName
                    };

                    string json = JsonConvert.SerializeObject(modifyaccount);
                    // The serialized account travels as a single form field named "Content".
                    FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("Content", json)
                    });
                    HttpResponseMessage httpResponse = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/ModifyAccount"), formContent);
                    // A non-success status throws here and lands in the catch, which reports it as
                    // a connection problem, as it does for any other exception in the block.
                    httpResponse.EnsureSuccessStatusCode();
                    string dataString = Settings.GetJson(await httpResponse.Content.ReadAsStringAsync());
                    // Any reply other than these four strings, like "false", leaves Message empty
                    // and shows nothing.
                    switch (dataString)
                    {
                        case "false": break;
                        case "email": Settings.Message = "Email address you entered belongs to another account."; break;
                        case "phone": Settings.Message = "Mobile number you entered belongs to another account."; break;
                        // The cache is updated only after the server accepts the change. The alert
                        // is awaited before navigating back.
                        case "true":
                            Settings.cash.user.Password = EPassword.Text;
                            Settings.cash.user.UserName = EUserName.Text;
                            Settings.cash.user.ContactNo = EPhone.Text;
                            Settings.cash.user.Email = EEmail.Text;
                            Settings.SaveCash();
                            await home.DisplayAlert("Potential", "Data was saved successfully", "Ok");
                            home.SendBackButtonPressed();
                            break;
                    }
                }
                catch
                {
                    Settings.Message = "Please check your internet connection";
                }
                // Reached after both the normal path and the catch, so the screen is ready for
                // another save.
                IsReady = true;
                AILoading.IsRunning = false;
            }
        }
        /// <summary>
        /// Copies the cached user into the fields, filling both password boxes with the stored
        /// password so an unchanged form passes the match check.
        /// </summary>
        public void ResetUserData()
        {
            EUserName.Text = Settings.cash.user.UserName;
            EPhone.Text = Settings.cash.user.ContactNo;
            EEmail.Text = Settings.cash.user.Email;
            EPassword.Text = ERepeatPassword.Text = Settings.cash.user.Password;
            // Customers get phone and email locked and see the update-request button, while other
            // users can edit those two fields directly and the button is hidden.
            if (Settings.cash.user.UserType == "Customer") { BTUpdateRequest.IsVisible = true; EPhone.IsEnabled = EEmail.IsEnabled = false; }
            else { BTUpdateRequest.IsVisible = false; EPhone.IsEnabled = EEmail.IsEnabled = true; }
        }

    }
}
