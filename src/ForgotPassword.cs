/*
 * Builds a password-recovery screen from absolutely positioned controls inside a scroll view, and
 * posts the user's search to the chosen company's web service. The constructor calls
 * InitializeComponents and then wraps the form in a two-row Grid: the title bar goes in the top
 * row and the scrolling form in the bottom row. The host page shows MainLayout. On Search, the
 * company id is looked up through Settings and the company's details are saved into Settings.cash.
 * A JSON-serialized Search is then posted; a matched user goes to the send-code screen, and any
 * failure sets Settings.Message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using AsNum.XFControls;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace norroRex
{
    public class ForgotPassword
    {
        /// <summary>
        /// Screen width and height passed in by the caller; every size and position on this screen
        /// is computed from them.
        /// </summary>
        int w, h;
        /// <summary>
        /// Root view that a page assigns to its Content to show this screen.
        /// </summary>
        public Grid MainLayout;
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        private HomePage home;
        public ScrollView Scroll = new ScrollView();

        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        CustomLabel LBTop;
        Entry EPhone;
        Button BTSearch;
        Button BTCancel;
        public String SelectedCompanyId = "";
        public String SelectedWebServiceUrl = "";
        Entry ECompany;
        Radio RCustomer;
        Radio REmployee;
        /// <summary>
        /// Cleared while a search request is in flight, so repeated Search taps are ignored until
        /// the request finishes.
        /// </summary>
        private bool IsReady = true;
        private ActivityIndicator AILoading;
        /// <summary>
        /// Kept so the loading indicator can be placed again at the same point.
        /// </summary>
        private Point AILoadingLocation;
        private CachedImage ImgBack;

        /// <summary>
        /// Row 0 of the Grid takes its height from LBTop, so InitializeComponents must run before
        /// the row definitions are added.
        /// </summary>
        public ForgotPassword(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing = 0 };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            // Assigned after the SetFont calls, so this is the last font set on the title in the
            // constructor.
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }

        /// <summary>
        /// top is the height of each entry and button, topMenu the radio height and the base of the
        /// title height, and left the content width with a 10-unit margin on each side. For w =
        /// 360, left = 340, each radio is 170 wide and each button 169 wide.
        /// </summary>
        private void InitializeComponents()
        {
            var FontSize = Settings.FontSize;
            var top = 45;
            var left = w - 20;
            var topMenu = 23;
            MenuBar = new AbsoluteLayout
            {
                BackgroundColor = Settings.DarkColor,
                WidthRequest = w,
                HeightRequest = topMenu + 20 + top
            };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = topMenu + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "FORGOT PASSWORD",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The title is 23 + 20 = 43 high, so the back icon is 33 square; placed at (5, 5), it
            // leaves 5 units above and below.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            // Clears any message left over from another screen.
            Settings.Message = "";
            // Centers the block of controls vertically: for h = 600, a 43-high title bar and top =
            // 45, y = (600 - 43 - 180) / 2 = 188.5; clamped to 0 on short screens.
            var y = (h - LBTop.HeightRequest - top * 4) / 2;
            y = y > 0 ? y : 0;

            RCustomer = new Radio
            {
                Text = "Customer",
                IsSelected = true,
                TextAlignment = Xamarin.Forms.TextAlignment.Start,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                WidthRequest = left / 2,
                HeightRequest = topMenu
            };

            // The two radios share one row starting at x = 15; Employee begins half the content
            // width to the right.
            var RCustomerLocation = new Point(15, y);
            Container.Children.Add(RCustomer, RCustomerLocation);

            REmployee = new Radio { Text = "Employee", IsSelected = false, TextAlignment = Xamarin.Forms.TextAlignment.Start, VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                WidthRequest = left / 2 , HeightRequest = topMenu
            };

            var REmployeeLocation = new Point(15 + REmployee.WidthRequest, y);
            Container.Children.Add(REmployee, REmployeeLocation);
            // Called only once both radios exist, because it sets images on each.
            SetImagesForRadio();

            ECompany = new Entry
            {
                WidthRequest = left,
                HeightRequest = top,
                TextColor = CustomLabelColor,
                FontSize = FontSize,
                Placeholder = "Company Id",
                Text = "Potential",
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.White,
            };
            // The company entry is hidden but prefilled with "Potential", so the company-id check
            // in BTSearch_Clicked passes with that value. Its row still takes space: with y =
            // 188.5 it sits at 211.5, the phone entry at 256.5 and the buttons at 301.5.
            ECompany.IsVisible = false;
            y = y + topMenu;
            var ECompanyLocation = new Point(10, y);
            Container.Children.Add(ECompany, ECompanyLocation);

            EPhone = new Entry
            {
                WidthRequest = left,
                HeightRequest = top,
                TextColor = CustomLabelColor,
                FontSize = FontSize,
                Placeholder = "Search with your Email or phone number for your Account",
                Text = "",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.White,
            };
            y = y + top;
            var EPhoneLocation = new Point(10, y);
            Container.Children.Add(EPhone, EPhoneLocation);

            BTSearch = new Button
            {
                WidthRequest = left / 2.0 - 1,
                HeightRequest = top,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Search",
                FontAttributes = FontAttributes.Bold,
            };

            y = y + top;
            var BTSearchLocation = new Point(10, y);
            Container.Children.Add(BTSearch, BTSearchLocation);

            BTCancel = new Button
            {
                WidthRequest = left / 2.0 - 1,
                HeightRequest = top,
                TextColor = Color.White,
                BackgroundColor = CustomLabelColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Cancel",
                FontAttributes = FontAttributes.Bold,
            };
            // Cancel sits 2 units right of Search; for w = 360 that is x = 10 + 169 + 2 = 181.
            var BTCancelLocation = new Point(10 + BTCancel.WidthRequest + 2, y);
            Container.Children.Add(BTCancel, BTCancelLocation);
            BTSearch.Clicked += BTSearch_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
            // Lets the loading indicator follow the scroll offset.
            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator
            {
                Color = Color.Blue,
                IsRunning = true,
                IsVisible = false,
                WidthRequest = w,
            };
            // For h = 600 the indicator's y is 300 - (43 + 60) = 197.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
            // Taps on the back icon and the two radios are handled by gesture recognizers rather
            // than by the controls' own events.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ImgBackClick(); }) });
            REmployee.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { REmployeeClick(); }) });
            RCustomer.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { RCustomerClick(); }) });
        }


        private void SetImagesForRadio()
        {
            RCustomer.OnImg = ImageSource.FromResource("norroRex.Images.On.png");
            RCustomer.OffImg = ImageSource.FromResource("norroRex.Images.Off.png");
            REmployee.OnImg = ImageSource.FromResource("norroRex.Images.On.png");
            REmployee.OffImg = ImageSource.FromResource("norroRex.Images.Off.png");

        }
        /// <summary>
        /// The two radios are kept mutually exclusive here by hand; tapping the radio that is
        /// already selected changes nothing.
        /// </summary>
        private void RCustomerClick()
        {
            if (!RCustomer.IsSelected)
            {
                RCustomer.IsSelected = true;
                REmployee.IsSelected = false;
            }
        }
        private void REmployeeClick()
        {
            if (!REmployee.IsSelected)
            {
                REmployee.IsSelected = true;
                RCustomer.IsSelected = false;
            }
        }
        private void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
        /// <summary>
        /// Moving the indicator down by the scroll offset keeps it at the same visible spot while
        /// the content scrolls under it.
        /// </summary>
        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
        }
        private void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }
        /// <summary>
        /// Swaps the home page back to the login layout; fields on this screen keep their current
        /// values.
        /// </summary>
        private void BTCancel_Clicked(object sender, EventArgs e)
        {
            home.Content = Settings.logIn.MainLayout;
        }
        /// <summary>
        /// Checks run in order: company id present, search text present, then at least two
        /// characters. The first check that fails sets its message and stops the search before any
        /// network call. There is no email or phone format check.
        /// </summary>
        private async void BTSearch_Clicked(object sender, EventArgs e)
        {
            bool Valid = false;
            if (ECompany.Text.Length < 1)
            {
                Settings.Message = "Please Enter Company Id";
            }
            else if (EPhone.Text.Length < 1)
            {
                Settings.Message = "Please Enter your search";
            }
            else
            {
                if (EPhone.Text.Length < 2)
                { Settings.Message = "Please Enter Correct Email Or Phone Number"; }
                else Valid = true;
            }
            // Validation messages stay in Settings.Message for display; IsReady and the spinner
            // are not touched on this path.
            if (!Valid) {return;}
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsVisible= true;
                // The lookup result is written to the cache even when null, so a failed lookup
                // replaces any earlier selection before the cache is saved.
                var SelectedCompany = await Settings.SelectCompanyAsync(ECompany.Text);
                Settings.cash.SelectedCompany = SelectedCompany;
                if (SelectedCompany != null)
                {
                    Settings.cash.WebServiceUrl = SelectedCompany.WebServiceUrl;
                    Settings.cash.CompanyLogo = SelectedCompany.CompanyLogo;
                    Settings.cash.DBName = SelectedCompany.DBName;
                    Settings.cash.BaseDBName = SelectedCompany.BaseDBName;
                }
                Settings.SaveCash();
                // This branch resets IsReady and the spinner itself, because the shared reset at
                // the end sits only in the else branch.
                if (SelectedCompany == null)
                {
                    Settings.Message = "Company Id is not correct please contact your support for more information about Company Id";
                    IsReady = true; AILoading.IsVisible = false;
                }
                else
                {
                    try
                    {
                        // The Search object is serialized to JSON and sent as the value of a
                        // single form field named "Content" in a URL-encoded body.
                        var content = JsonConvert.SerializeObject(new Search
                        {
                            UserType = RCustomer.IsSelected ? "Customer" : "Employee",
                            CompanyId = SelectedCompany.CompanyId,
                            Text = EPhone.Text,
                            AppKey = Settings.AppKey,
                            BaseDBName = Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName,
                        });
                        var httpContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("Content", content)
                        });
                        // The post goes to the cached web service URL plus "/Search", so the cache
                        // must hold this company's URL first.
                        Settings.cash.WebServiceUrl = SelectedCompany.WebServiceUrl;
                        Settings.SaveCash();
                        HttpResponseMessage response =
                               await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/Search"), httpContent);
                        // A non-success status throws here and falls to the outer catch, so server
                        // errors also show the internet-connection message.
                        response.EnsureSuccessStatusCode();

                        // The response body passes through Settings.GetJson before it is
                        // deserialized.
                        var json = Settings.GetJson(await response.Content.ReadAsStringAsync());

                        User user;
                        try
                        {
                            // A null result is turned into an exception, so it takes the same "no
                            // results" path as malformed JSON. Exceptions from the following
                            // steps, such as SaveCash, also land in that catch.
                            user = JsonConvert.DeserializeObject<User>(json) ?? throw new JsonSerializationException("no user found");
                            Settings.cash.user = user;
                            Settings.Message = "";
                            // Only for customers, the cached database name is reset to the
                            // selected company's DBName before saving.
                            if (RCustomer.IsSelected)
                            {
                                Settings.cash.DBName = Settings.cash.SelectedCompany.DBName;
                                Settings.cash.SelectedCompany.CompanyName = Settings.cash.SelectedCompany.CompanyName;
                            }
                            Settings.SaveCash();
                            // The send-code layout is shown first, and its User is assigned right
                            // after.
                            home.Content = Settings.sendCode.MainLayout;
                            Settings.sendCode.User = user;
                        }
                        catch
                        {
                            Settings.Message = "Your search did not return any results please try again with other information.";
                        }
                    }
                    catch
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    // Reached after success and after either catch, so another search can start
                    // and the spinner hides.
                    IsReady = true;
                    AILoading.IsVisible = false;
                }
            }
        }
    }
}
