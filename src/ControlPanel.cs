/*
 * Builds a side control panel for the home page. It has a fixed top bar with a back image and a
 * scrollable area that shows the user's photo, name and contact number above four menu rows.
 * Tapping a row's label or icon replaces home.Content with the MainLayout of a screen object held
 * in Settings. The constructor calls InitializeComponents before building the outer grid, because
 * the grid reads LBTop's height and places MenuBar. The User setter writes into controls that
 * InitializeComponents creates. Loading notifications is gated by the IsReady flag and shows a
 * spinner that follows scrolling.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace norroRex
{
    public class ControlPanel
    {
        public Grid MainLayout;
        AbsoluteLayout Container, MenuBar;
        int w = 0, h = 0;
        public ScrollView Scroll = new ScrollView();
        Color MainColor = Settings.MainColor, CustomLabelColor = Color.White, ButtonColor = Settings.DarkColor;
        HomePage home;
        public FFImageLoading.Forms.CachedImage ImgUser;
        Point ImgUserLocation;
        CustomLabel LBUserName, LBContactNo;
        Xamarin.Forms.ImageSource ImgUserSource = Xamarin.Forms.ImageSource.FromResource("norroRex.Images.male.png");
        /// <summary>
        /// Filled in InitializeComponents; index 0 is Home, 1 Notifications, 2 Account Settings and
        /// 3 LogOut.
        /// </summary>
        public ControlPanelView[] ControlPanelViewList = new ControlPanelView[4];

        /// <summary>
        /// Set to false while notifications load, so further taps on that row do nothing until the
        /// await finishes.
        /// </summary>
        bool IsReady = true;
        /// <summary>
        /// Cleared on logout; nothing in this class sets it to true.
        /// </summary>
        public bool IsImageSetted = false;

        Point LBUserNameLocation;
        Point LBContactNoLocation;
        public string LastLanguage;

        ActivityIndicator AILoading;
        Point AILoadingLocation;

        CustomLabel LBTop;
        FFImageLoading.Forms.CachedImage ImgBack;

        User user;
        /// <summary>
        /// The setter needs the controls to exist already, and value and its ImagePath must be
        /// non-null. An ImagePath of four characters or fewer, including an empty one, falls back
        /// to the bundled default image.
        /// </summary>
        public User User
        {
            get { return user; }
            set
            {
                user = value;

                if (value.ImagePath.Length > 4)
                    ImgUser.Source = value.ImagePath;
                else
                    ImgUser.Source = ImgUserSource;

                LBUserName.Text = value.FullName;
                LBContactNo.Text = value.ContactNo;
            }
        }

        public ControlPanel(int w, int h, HomePage home)
        {
            // Gives the page a white background, the value held in CustomLabelColor.
            home.BackgroundColor = CustomLabelColor;

            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor
            };

            // Must run before the grid below, because that code reads LBTop.HeightRequest and adds
            // MenuBar, and both are only assigned here.
            InitializeComponents();

            Scroll.Content = Container;

            MainLayout = new Grid() { RowSpacing = 0, BackgroundColor = Settings.MainColor };

            // Row 0 is fixed to the top bar's height (23 + 20 = 43 units). Row 1 has no height
            // set, so it takes the rest of the space for the scroll view.
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());

            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 1);
        }

        /// <summary>
        /// Creates every child view and positions them absolutely from a fixed base. The photo is 3
        /// * 45 = 135 units square at (10, 10). Both labels start at x = 10 + 135 + 5 = 150. The
        /// name sits at y = 25 and the contact number at y = 25 + 29 + 5 = 59.
        /// </summary>
        private void InitializeComponents()
        {
            double font = Settings.FontSize;
            int side = 45;
            int newW = w - 20;
            int height = 23;
            MenuBar = new AbsoluteLayout() { BackgroundColor = Settings.DarkColor, WidthRequest = w, HeightRequest = height + 20 };

            LBTop = new CustomLabel() { WidthRequest = w, HeightRequest = height + 20, TextColor = Color.White, FontSize = font + 2, Text = "", BackgroundColor = Settings.AppColor, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            // The back icon is 10 units smaller than the 43-unit bar and sits at (10, 5), which
            // centres it vertically.
            ImgBack = new FFImageLoading.Forms.CachedImage() { WidthRequest = LBTop.HeightRequest - 10, HeightRequest = LBTop.HeightRequest - 10, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            MenuBar.Children.Add(ImgBack, new Point(10, 5));


            Settings.Message = "";

            double Y = 10;
            ImgUser = new FFImageLoading.Forms.CachedImage
            {
                WidthRequest = 3 * side,
                HeightRequest = 3 * side,
                Aspect = Aspect.AspectFit,
            };
            ImgUser.Source = ImgUserSource;
            ImgUserLocation = new Point(10, Y);
            Container.Children.Add(ImgUser, ImgUserLocation);

            LBUserName = new CustomLabel()
            {
                WidthRequest = newW,
                HeightRequest = height + 6,
                TextColor = Color.Black,
                FontSize = font,
                FontAttributes = FontAttributes.Bold,
            };
            double x = 10 + ImgUser.WidthRequest + 5, y = Y + 15;
            LBUserNameLocation = new Point(x, y);
            Container.Children.Add(LBUserName, LBUserNameLocation);

            LBContactNo = new CustomLabel()
            {
                WidthRequest = newW,
                HeightRequest = height,
                TextColor = Color.Black,
                FontSize = font - 1,
                FontAttributes = FontAttributes.Bold,
            };
            x = 10 + ImgUser.WidthRequest + 5;
            y = Y + 15;
            LBContactNoLocation = new Point(x, y + LBUserName.HeightRequest + 5);
            Container.Children.Add(LBContactNo, LBContactNoLocation);

            // Puts the first menu row 20 units below the photo: 10 + 135 + 20 = 165.
            Y = 10 + ImgUser.HeightRequest + 20;
            CustomLabel Line = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = 2,
                BackgroundColor = Color.FromRgb(46, 117, 182)
            };
            // The 2-unit divider is drawn at 160, just above the first menu row.
            Container.Children.Add(Line, new Point(0, Y - 5));

            // Stacks the rows so that each one starts where the previous one ends. Y advances by
            // the same 1.3 * ButtonHeight that sets each row's height.
            for (int i = 0; i < ControlPanelViewList.Length; i++)
            {
                ControlPanelViewList[i] = new ControlPanelView(w - 20, Settings.ButtonHeight * 1.3);
                Container.Children.Add(ControlPanelViewList[i].View, new Point(10, Y));
                ControlPanelViewList[i].ImgBackground.Source = ImageSource.FromResource("norroRex.Images.CustomLabelBackground.png");
                Y += Settings.ButtonHeight * 1.3;
            }


            ControlPanelViewList[0].LBText.Text = "  Home";
            ControlPanelViewList[0].ImgIcon.Source = ImageSource.FromResource("norroRex.Images.Home.png");
            // The label and the icon each get their own tap recognizer, so a tap on either one
            // opens the same page.
            ControlPanelViewList[0].LBText.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    HomeClick();
                })
            });
            ControlPanelViewList[0].ImgIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    HomeClick();
                })
            });

            ControlPanelViewList[1].LBText.Text = "  Notifications";
            ControlPanelViewList[1].ImgIcon.Source = ImageSource.FromResource("norroRex.Images.Notifications.png");
            ControlPanelViewList[1].LBText.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    NotificationsClickAsync();
                })
            });
            ControlPanelViewList[1].ImgIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    NotificationsClickAsync();
                })
            });

            ControlPanelViewList[2].LBText.Text = "  Account Settings";
            ControlPanelViewList[2].ImgIcon.Source = ImageSource.FromResource("norroRex.Images.AccountSettings.png");
            ControlPanelViewList[2].LBText.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    AccountSettingsClick();
                })
            });
            ControlPanelViewList[2].ImgIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    AccountSettingsClick();
                })
            });

            ControlPanelViewList[3].LBText.Text = "  LogOut";
            ControlPanelViewList[3].ImgIcon.Source = ImageSource.FromResource("norroRex.Images.LogOut.png");
            ControlPanelViewList[3].LBText.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LogoutClick();
                })
            });
            ControlPanelViewList[3].ImgIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LogoutClick();
                })
            });

            // Lets the spinner keep its place on screen while the content scrolls; see
            // Scroll_Scrolled.
            Scroll.Scrolled += Scroll_Scrolled;

            AILoading = new ActivityIndicator()
            {
                Color = Color.FromRgb(32, 54, 67),
                WidthRequest = w,
                HeightRequest = 30,
                IsRunning = false
            };
            // Uses integer division, then lifts the spinner by 23 + 60 = 83. For example, with h =
            // 800 the spinner goes to y = 400 - 83 = 317.
            AILoadingLocation = new Point(0, h / 2 - (height + 60));
            Container.Children.Add(AILoading, AILoadingLocation);

            ImgUser.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgChangeImageClick();
                })
            });
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgBackClick();
                })
            });
        }

        /// <summary>
        /// Prepares the notification screen before loading. It collapses row 1 of that screen's
        /// grid to zero height, then resets its time stack to a single entry holding the current
        /// time. The screen is shown only if LoadNotifications(true) returns true; otherwise a
        /// connection message goes into Settings.Message. IsReady and the spinner are restored
        /// after either result.
        /// </summary>
        async void NotificationsClickAsync()
        {
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                Settings.notificationScreen.MainLayout.RowDefinitions[1].Height = 0;
                Settings.notificationScreen.TimeStack.Clear();
                Settings.notificationScreen.TimeStack.Push(DateTime.Now);

                if (await Settings.notificationScreen.LoadNotifications(true))
                {
                    home.Content = Settings.notificationScreen.MainLayout;
                    // Resets the Notifications row text on the panel instance stored in
                    // Settings.controlPanel, not necessarily this one.
                    Settings.controlPanel.ControlPanelViewList[1].LBText.Text = "  Notifications";
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                }


                IsReady = true;
                AILoading.IsRunning = false;
            }
        }
        private void AccountSettingsClick()
        {
            // Refreshes the account settings screen's user data before it is shown, so it does not
            // keep values from an earlier visit.
            Settings.accountSettings.ResetUserData();
            home.Content = Settings.accountSettings.MainLayout;
        }
        private void AboutUsClick()
        {
            home.Content = Settings.aboutUs.MainLayout;
        }
        /// <summary>
        /// Saves LoggedIn = false through Settings.SaveCash. It then drops the cached customer,
        /// technician and app data and shows the login screen.
        /// </summary>
        private void LogoutClick()
        {
            Settings.cash.LoggedIn = false;
            Settings.SaveCash();

            IsImageSetted = false;
            Settings.CustomerData = null;
            Settings.TechnicianList = null;
            Settings.AppData = null;

            home.Content = Settings.logIn.MainLayout;
            Settings.SaveCash();
        }
        private void HomeClick()
        {
            home.Content = Settings.mainPage.MainLayout;
        }
        private void ImgBackClick()
        {
            // Passes the tap to the page's own back-button handling, so the back image acts like
            // the hardware back button.
            home.SendBackButtonPressed();
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Moves the spinner down by exactly the scroll offset. This cancels the scroll
            // movement, so the spinner stays at the same point on screen.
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
        /// Lets the user pick a photo and hands it to the shared image cropper. Cancelling the
        /// picker returns without changing anything. The photo is copied into memory, and its pixel
        /// size is read through the platform IImageResource service. If the width or height is
        /// zero, the user is asked for another picture. Any exception thrown along the way ends the
        /// attempt without a message.
        /// </summary>
        async void ImgChangeImageClick()
        {
            try
            {
                await Plugin.Media.CrossMedia.Current.Initialize();
                using var File = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();
                if (File == null)
                    return;
                var Image = new System.IO.MemoryStream();
                // Copies the picked photo into a MemoryStream that the cropper keeps. The picked
                // file itself is disposed when this method ends, because it was declared with
                // using.
                using (var stream = File.GetStream()) stream.CopyTo(Image);

                var Size = DependencyService.Get<IImageResource>().GetSize(File.Path);
                MediaFile mediaFile = new MediaFile
                {
                    Height = (int)Size.Height,
                    Width = (int)Size.Width,
                    Source = Image
                };

                if (mediaFile.Width == 0 || mediaFile.Height == 0)
                {
                    Settings.Message = "Please choose another picture";
                    return;
                }


                // The cropper is given a type tag and the media before its layout replaces the
                // page content.
                Settings.imageCropper.Type = "UserImage";
                Settings.imageCropper.MediaFile = mediaFile;

                home.Content = Settings.imageCropper.MainLayout;
            }
            catch (Exception) { }
        }
    }
}
