/*
 * Builds a paged notifications list for a Xamarin.Forms page: a four-row Grid holding a title bar
 * with a back image, a PREVIOUS bar, a scrolling list and a LOAD MORE bar. The two bars stay
 * hidden through zero row heights until they are needed. Paging runs on TimeStack, a stack of
 * timestamps: LoadNotifications queries with the top entry and pushes the time of the last
 * returned item as the next cursor, and LBPreviousClick pops entries to step back. Assigning
 * Notifications rebuilds the list views. IsReady is a busy flag shared by loads and item taps, and
 * TimeStack must hold a starting date before the first load.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Reflection;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;
using FFImageLoading.Forms;


namespace norroRex
{
    public class NotificationScreen
    {
        /// <summary>
        /// Screen size passed to the constructor; width (w - 20) is the list width derived from it.
        /// </summary>
        int w;
        int h;
        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        HomePage home;
        CustomLabel LBTop,LBPrevious, LBLoadMore, LBNoStrories;
        StackLayout LVnotifications;
        Notification[] notifications;
        int width;
        /// <summary>
        /// Busy flag: cleared while a load or a tap request runs, so a second request started
        /// meanwhile is ignored instead of overlapping.
        /// </summary>
        bool IsReady=true;
        /// <summary>
        /// Location used when the list is first added; StartSearch places later lists at its own
        /// coordinates.
        /// </summary>
        Point LVnotificationsLocation;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        CachedImage ImgBackground;
        /// <summary>
        /// Background height with neither bottom bar showing; SetImgBackgroundHeight subtracts the
        /// visible bars from it.
        /// </summary>
        double ImgBackgroundHeight;
        /// <summary>
        /// Paging cursors, oldest at the bottom. After the first load of a stack seeded with S it
        /// holds [S, d1], where d1 is the creation time of the last item shown; each LOAD MORE adds
        /// one more cursor.
        /// </summary>
        public Stack<DateTime> TimeStack = new Stack<DateTime>();
        public Notification[] Notifications
        {
            get
            {
                return notifications;
            }
            set
            {
                // Setting the array rebuilds every list row at once, so assigning an array
                // replaces the whole visible page.
                notifications = value;
                GetSearchItems();
            }
        }
        public NotificationScreen(int w, int h,HomePage home)
        {
            // The host page background is set to CustomLabelColor, which is black.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            // Container must exist before InitializeComponents runs, because that method adds its
            // children to it.
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            // Creates MenuBar, LBTop and the two bar labels, so it must run before the row
            // definitions and Children.Add calls below read them.
            InitializeComponents();
            Scroll.Content = Container;
            // Rows: 0 is the title bar at LBTop's height (43), 1 is PREVIOUS, 2 is the scroll area
            // filling the rest, 3 is LOAD MORE. Rows 1 and 3 start at height 0, so both bars stay
            // hidden until a load sets their heights.
            MainLayout = new Grid { RowSpacing = 2 };
            MainLayout.BackgroundColor = Settings.MainColor;
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest});
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.RowDefinitions.Add(new RowDefinition {Height = 0 });
            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(LBPrevious, 0, 1);
            MainLayout.Children.Add(LBLoadMore, 0, 3);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            // The two bar labels sit directly in the grid, outside Container and MenuBar, so their
            // font is set here by hand.
            LBPrevious.FontFamily= Settings.EnglishFontFamily;
            LBLoadMore.FontFamily = Settings.EnglishFontFamily;

        }
        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
            int buttonHeight = 45;
            // Ten pixels of margin on each side: for w = 400 the list is 380 wide.
            width = w - 20;
            int labelHeight = 23;
            // Title bar height is 23 + 20 = 43; the three bar labels are 45 - 10 = 35 high.
            MenuBar = new AbsoluteLayout { WidthRequest = w, HeightRequest = labelHeight + 20 };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = labelHeight + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "NOTIFICATIONS",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
                
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
             // The back icon is square at 43 - 10 = 33 and is placed 5 in from the top and left,
             // so it sits inside the title bar.
             ImgBack = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png", typeof(HomePage).GetTypeInfo().Assembly),
                WidthRequest = LBTop.HeightRequest - 10,
                HeightRequest = LBTop.HeightRequest - 10
            };
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            LBPrevious = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = buttonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "PREVIOUS",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            LBLoadMore = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = buttonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "LOAD MORE",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            double y = 0;
            LBNoStrories = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = buttonHeight - 10,
                FontSize = fontSize,
                Text = "There is no notifications yet.",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                FontAttributes = FontAttributes.Bold
            };
            // Hidden until a load returns an empty page; LoadNotifications chooses its text.
            Container.Children.Add(LBNoStrories, new Point(0, 10));
            // For h = 700 this is 700 - (43 + 8) = 649.
            ImgBackgroundHeight = (h - (LBTop.HeightRequest + 8));
            ImgBackground = new CachedImage()
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png", typeof(HomePage).GetTypeInfo().Assembly),
                WidthRequest = w,
                HeightRequest = ImgBackgroundHeight,
                Aspect = Aspect.AspectFill,
                Opacity = 0.8
            };
            Container.Children.Add(ImgBackground, new Point(0, 0));
            LVnotifications = new StackLayout
            {
                WidthRequest = width,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,

            };
            Settings.NotificationViewWidth = width;
            LVnotifications.Margin = new Thickness(0, 0, 0, 0);
            LVnotificationsLocation = new Point(10, y);
            Container.Children.Add(LVnotifications, LVnotificationsLocation);

            #region TabGestures
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { ImgBackClick(); })
            });
            LBPrevious.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { LBPreviousClick(); })
            });
            LBLoadMore.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { LBLoadMoreClick(); })
            });
            Scroll.Scrolled += Scroll_Scrolled;

            AILoading = new ActivityIndicator() { WidthRequest = w, Color = Color.Blue, IsRunning = false };
            // h / 2 uses integer division before LBTop's height is subtracted: for h = 700 the
            // spinner sits at 350 - 103 = 247.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
            #endregion
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Moves the spinner and background down by the scroll offset, so both stay fixed in
            // the viewport while the list scrolls under them.
            AILoading.TranslationY = e.ScrollY;
            ImgBackground.TranslationY = e.ScrollY;
        }

        /// <summary>
        /// Moves the spinner and then the background to the end of Container's children; in a
        /// Xamarin.Forms layout, children added later draw over earlier ones. It does nothing when
        /// the spinner is not in the container.
        /// </summary>
        void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
                Container.Children.Remove(ImgBackground);
                Container.Children.Add(ImgBackground, new Point(0, 0));
            }
        }
        async void LBLoadMoreClick()
        {
            try
            {
                // Loads the page after the top cursor. Once any later page has loaded, there is a
                // page to go back to, so the PREVIOUS row is given its height.
                bool IsSucess = await LoadNotifications();
                if (IsSucess)
                {
                    MainLayout.RowDefinitions[1].Height = LBPrevious.HeightRequest;
                    SetImgBackgroundHeight();
                }
            }
            catch { }
        }
        async void LBPreviousClick()
        {
            try
            {
                if (IsReady)
                {
                    // With stack [S, d1, d2] while page 2 is shown, popping d2 and d1 leaves S on
                    // top, so the next load fetches page 1 again and pushes d1 back. Stack.Pop
                    // throws on an empty stack, so fewer than two entries ends in the empty catch
                    // below.
                    DateTime PoppedDate1 = TimeStack.Pop();
                    DateTime PoppedDate2 = TimeStack.Pop();
                    // An empty current page pushed no cursor of its own. Its top entry is
                    // therefore already the cursor of the page before it, so the older date is put
                    // back: [S, d1] becomes [S] and page 1 reloads.
                    if (notifications.Length == 0)
                    {
                        TimeStack.Push(PoppedDate2);
                    }
                    bool IsSucess = await LoadNotifications();
                    if (notifications.Length != 0 & IsSucess)
                    {
                        // Two entries or fewer means the first page is showing again, so the
                        // PREVIOUS row collapses.
                        if (TimeStack.Count <= 2)
                        {
                            MainLayout.RowDefinitions[1].Height = 0;
                        }
                    }
                    else
                    {
                        // If the load failed or returned no items, the popped dates are pushed
                        // back in reverse order. The older date goes back only when the list still
                        // holds items.
                        if (notifications.Length != 0)
                        {
                            TimeStack.Push(PoppedDate2);
                        }
                        TimeStack.Push(PoppedDate1);
                    }
                    SetImgBackgroundHeight();
                }
            }
            catch { }
        }
        public void SetImgBackgroundHeight()
        {
            // Subtracts the visible bar rows from the base height: with both bars at 35 and a base
            // of 649, the background becomes 579.
            double height = ImgBackgroundHeight - (this.MainLayout.RowDefinitions[1].Height.Value + this.MainLayout.RowDefinitions[3].Height.Value);
            ImgBackground.HeightRequest = height;
        }
        void GetSearchItems()
        {
            StartSearch();
        }
        void StartSearch()
        {
            // The old list is removed and a fresh StackLayout is built, so rows from an earlier
            // page never stay behind.
            Container.Children.Remove(LVnotifications);
            double y = 0;
            LVnotifications = new StackLayout
            {
                WidthRequest = width + 10,
                BackgroundColor = Color.Transparent
            };
            Settings.RequestViewWidth = width + 10;
            LVnotifications.Margin = new Thickness(0, 0, 0, 0);
            Container.Children.Add(LVnotifications, new Point(5, y));
            RedrawAILoading();
            for (int i = 0; i < notifications.Length; i++)
            {
                // CreatedOn is text holding a DateTime.ToBinary value. long.Parse throws if it is
                // not a valid integer, and the row is shown in a format such as "5-Mar-2021
                // 14:07".
                string CreatedOnString = DateTime.FromBinary(long.Parse(notifications[i].CreatedOn)).ToString("d-MMM-yyyy HH:mm");
                string Content = notifications[i].Content;
                NotificationView NV = new NotificationView();
                NV.LBTime.Text = CreatedOnString;
                NV.LBContent.Text = Content;
                LVnotifications.Children.Add(NV);
                // A copy of the loop counter is taken because a for loop shares one i across
                // iterations; without the copy, every tap handler would read the final value.
                var index = i;
                NV.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => { NotificationViewClickAsync(index); })
                });
            }
            AILoading.TranslationY = 0;
            // Scrolls back to the top without waiting for the scroll to finish.
            Scroll.ScrollToAsync(0, 0, false);
            // Container is refilled from scratch in draw order: background first, then the
            // empty-list label, the list, and the spinner on top.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVnotifications, new Point(5, 0));
            Container.Children.Add(AILoading, AILoadingLocation);
            ImgBackground.TranslationY = AILoading.TranslationY = 0;
        }
       public void ResetImageLocation()
        {
            ImgBackground.TranslationY = AILoading.TranslationY = 0;
        }
        async Task NotificationViewClickAsync(int index)
        {
            // Rows without a TaskRecordId ignore taps, as do all taps while another request is
            // busy.
            if ((!string.IsNullOrEmpty(Notifications[index].TaskRecordId)) && IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                ReturnStatus TaskReopenStatus = await Settings.CheckSettingAsync("TaskReopen");
                ReturnStatus ScanQRStatus = await Settings.CheckSettingAsync("ScanQR");
                ReturnStatus AddAssetsSetting = await Settings.CheckSettingAsync("AddAssets");
                // The three setting checks and the detail request run one after another; the
                // spinner runs until the app and customer data are loaded.
                DetailedRequest detailedRequest = await Settings.GetDetailedRequestAsync(Notifications[index].TaskRecordId);
                if (Settings.AppData == null)
                {
                    await Settings.LoadAppDataAsync();
                }
                if (Settings.CustomerData == null)
                {
                    await Settings.LoadCustomerDataAsync();
                }
                AILoading.IsRunning = false;
                IsReady = true;
                // Navigation happens only when the task details and both data sets are present. If
                // any is missing, only a message is set.
                if (detailedRequest != null && Settings.AppData != null && Settings.CustomerData != null)
                {
                    Settings.sendRequest.OutOfScope = await Settings.CheckSettingAsync("OutOfScope");
                    Settings.sendRequest.TaskDetails = detailedRequest.TaskDetails;
                    Settings.sendRequest.WorkingHours = await Settings.CheckSettingAsync("WorkingHours");
                    Settings.sendRequest.MaterialRequest = await Settings.CheckSettingAsync("MaterialRequest");
                    Settings.sendRequest.AvailabilityNoteSetting = await Settings.CheckSettingAsync("AvailabilityNote");
                    Settings.sendRequest.ScanQRSetting = ScanQRStatus;
                    Settings.sendRequest.AddAssetsSetting = AddAssetsSetting;
                    Settings.sendRequest.TaskReopenSetting = TaskReopenStatus;
                    Settings.sendRequest.TaskDetails = detailedRequest.TaskDetails;
                    Settings.sendRequest.Request = detailedRequest.Request;
                    Settings.sendRequest.CurrentType = detailedRequest.CurrentStatus;
                    // Replaces the whole host page content with the request screen's layout.
                    home.Content = Settings.sendRequest.MainLayout;
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                }
            }
        }
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
        public async Task<bool> LoadNotifications(bool IsCurrent=false)
        {
            if (IsReady)
            {
                // Peek throws on an empty stack, so callers must push a starting date before the
                // first load.
                DateTime date = TimeStack.Peek();
                Settings.Message = "";
                IsReady = false;
                AILoading.IsRunning = true;
                LBNoStrories.IsVisible = false;
                Notification[] notifications = new Notification[0];
                // A cursor less than a minute old, or in the future, asks for "Current" instead of
                // a timestamp: a cursor of 10:00:30 checked at 10:01:00 gives 10:01:30 > now, so
                // "Current" is sent.
                if (date.AddMinutes(1)> DateTime.Now)
                {
                    IsCurrent = true;
                }
                notifications = await Settings.GetLastNotificationsAsync(IsCurrent ? "Current" : date.ToBinary().ToString());
                // A null result counts as a failed request: the stack is left unchanged and false
                // is returned.
                if (notifications != null)
                {
                    // The results are assigned through Settings.notificationScreen's Notifications
                    // property, whose setter rebuilds the rows.
                    Settings.notificationScreen.Notifications = notifications;
                    if (notifications.Length == 0)
                    {
                        LBNoStrories.IsVisible = true;
                        // A stack with one entry means this was the first page, so the empty
                        // message says "yet"; deeper pages say "no more".
                        if (TimeStack.Count == 1)
                        {
                            LBNoStrories.Text = "There is no notifications yet.";
                        }
                        else
                        {
                            LBNoStrories.Text = "There is no more notifications.";
                        }
                        MainLayout.RowDefinitions[3].Height = 0;
                    }
                    else
                    {
                        MainLayout.RowDefinitions[3].Height = LBLoadMore.HeightRequest;
                        // The last item's creation time becomes the cursor for the next LOAD MORE,
                        // and the LOAD MORE row is shown since more items may follow.
                        TimeStack.Push(DateTime.FromBinary(long.Parse( notifications[notifications.Length -1].CreatedOn)));
                    }
                    IsReady = true;
                    AILoading.IsRunning = false;
                    SetImgBackgroundHeight();
                    return true;
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                    IsReady = true;
                    AILoading.IsRunning = false;
                    return false;
                }
                
            }
            // Returns false without doing anything while another request is busy.
            return false;
        }
    }
}
