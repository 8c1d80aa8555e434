/*
 * Shows a paged list of letters on a Xamarin.Forms screen. A four-row grid stacks a fixed header
 * with a back image, a PREVIOUS bar, a scrolling area and a LOAD MORE bar; both bars start hidden.
 * LoadNotifications fetches a page through Settings.GetLastLettersAsync, keyed by the date on top
 * of TimeStack, and setting the Notifications property rebuilds the scrolled list. TimeStack holds
 * page boundaries: the caller must push its bottom entry before any load, each non-empty page
 * pushes its last letter's date, and PREVIOUS pops two entries to step back. IsReady blocks a
 * second load or a letter tap while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Plugin.Media;

namespace norroRex
{
    public class PRELetters
    {
        /// <summary>
        /// Screen width and height passed to the constructor; every size and position below is
        /// derived from them.
        /// </summary>
        private int w, h;
        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();

        private AbsoluteLayout Container, MenuBar;
        private Color
            MainColor = Settings.MainColor,
            CustomLabelColor = Color.Black,
            ButtonColor = Settings.DarkColor;

        private CachedImage ImgBack;
        private HomePage home;
        private CustomLabel LBTop, LBPrevious, LBLoadMore, LBNoStrories;
        private StackLayout
            LVnotifications;
        /// <summary>
        /// Backing array for the letters now on screen; LBPreviousClick reads its Length to decide
        /// how many page boundaries to restore.
        /// </summary>
        private Notification[] notifications;

        private int width;

        /// <summary>
        /// Setting this rebuilds the whole visible list at once, so assign only a complete page.
        /// </summary>
        public Notification[] Notifications
        {
            get
            {
                return notifications;
            }
            set
            {
                notifications = value;
                GetSearchItems();
            }
        }

        private Point
            LVnotificationsLocation;

        private ActivityIndicator AILoading;

        private Point
            AILoadingLocation;

        /// <summary>
        /// Page boundary dates, newest page at the bottom. Peek in LoadNotifications throws on an
        /// empty stack, so the caller must seed it first.
        /// </summary>
        public Stack<DateTime> TimeStack = new Stack<DateTime>();
        private CachedImage
            ImgBackground;

        double ImgBackgroundHeight;

        /// <summary>
        /// False while a load or a letter tap is running; LoadNotifications and LBPreviousClick do
        /// nothing while it is false.
        /// </summary>
        bool IsReady = true;

        /// <summary>
        /// Sets up the controls first, because the grid's first row height is read from
        /// LBTop.HeightRequest, which InitializeComponents creates.
        /// </summary>
        public PRELetters(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid
            {
                RowSpacing = 2,
                BackgroundColor = Settings.MainColor
            };
            // Row 0 is the header, rows 1 and 3 are the PREVIOUS and LOAD MORE bars (height 0
            // until a load shows them), and row 2 takes the remaining star height for the scroll
            // area.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(LBPrevious, 0, 1);
            MainLayout.Children.Add(LBLoadMore, 0, 3);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);

            LBPrevious.FontFamily = Settings.EnglishFontFamily;
            LBLoadMore.FontFamily = Settings.EnglishFontFamily;
        }

        private void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            int RowHeight = 45;
            // The list is 20 units narrower than the screen so it can sit inset from the edges.
            width = w - 20;

            int HeaderRowHeight = 23;

            MenuBar = new AbsoluteLayout
            {
                WidthRequest = w,
                HeightRequest = HeaderRowHeight + 20
            };

            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = HeaderRowHeight + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "LETTERS FROM PRE",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The back image is square and 10 units smaller than the 43-unit header, so at (5,5)
            // it leaves a 5-unit margin all round.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            LBPrevious = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = RowHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Text = "PREVIOUS",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            LBLoadMore = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = RowHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Text = "LOAD MORE",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            double
               OtherHeight = 0;

            LBNoStrories = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = RowHeight - 10,
                FontSize = FontSize,
                Text = "There is no letters yet.",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                FontAttributes = FontAttributes.Bold
            };
            Container.Children.Add(LBNoStrories, new Point(0, 10));

            // Background height fills the screen below the header; for example h = 800 with the
            // 43-unit header gives 800 - 51 = 749.
            ImgBackgroundHeight = h - (LBTop.HeightRequest + 8);
            ImgBackground = new CachedImage
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png"),
                Aspect = Aspect.AspectFill,
                WidthRequest = w,
                HeightRequest = ImgBackgroundHeight,
                Opacity = .8
            };
            Container.Children.Add(ImgBackground, new Point(0, 0));


            LVnotifications = new StackLayout()
            {
                WidthRequest = width,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };
            Settings.NotificationViewWidth = width;

            LVnotifications.Margin = new Thickness(0, 0, 0, 0);
            LVnotificationsLocation = new Point(10, OtherHeight);
            Container.Children.Add(LVnotifications, LVnotificationsLocation);

            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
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

            // Scrolling moves the spinner and background image along with the offset, so they stay
            // fixed on screen while the list moves.
            Scroll.Scrolled += Scroll_Scrolled;

            AILoading = new ActivityIndicator
            {
                Color = Color.Blue,
                WidthRequest = w,
                IsRunning = false
            };

            // h / 2 is integer division; with h = 800 and a 43-unit header the spinner sits at y =
            // 400 - 103 = 297.
            AILoadingLocation = new Point(0, (h / 2) - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
            ImgBackground.TranslationY = e.ScrollY;
        }

        /// <summary>
        /// Removes and re-adds the spinner and background at their original positions, but only if
        /// the spinner is already in the container.
        /// </summary>
        private void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
                Container.Children.Remove(ImgBackground);
                Container.Children.Add(ImgBackground, new Point(0, 0));
            }
        }

        /// <summary>
        /// Loads the next older page from the date on top of TimeStack; a successful load shows the
        /// PREVIOUS bar and shrinks the background to match.
        /// </summary>
        private async void LBLoadMoreClick()
        {
            var IsLoaded = await LoadNotifications();
            try
            {
                if (IsLoaded)
                {
                    MainLayout.RowDefinitions[1].Height = LBPrevious.HeightRequest;
                    SetImgBackgroundHeight();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Steps back one page. Example: the stack [T0, D1, D2] is popped to [T0]. The list is
        /// non-empty, so D1 is not restored, and loading from T0 pushes D1 again, leaving [T0, D1].
        /// Two entries means the first page is showing, so PREVIOUS is hidden.
        /// </summary>
        private async void LBPreviousClick()
        {
            try
            {
                if (IsReady)
                {
                    var IsLoaded = false;
                    // temp1 is the boundary pushed by the page on screen and temp2 the boundary
                    // that page was loaded from.
                    var temp1 = TimeStack.Pop();
                    var temp2 = TimeStack.Pop();
                    // An empty page pushed no boundary, so temp1 is really the start of the empty
                    // page and temp2 must go back for the earlier page to load. [T0, D1] becomes
                    // [T0], and loading yields [T0, D1] again.
                    if (notifications.Length == 0)
                    {
                        TimeStack.Push(temp2);
                    }
                    IsLoaded = await LoadNotifications();
                    if (notifications.Length != 0 & IsLoaded)
                    {
                        if (TimeStack.Count <= 2)
                        {
                            MainLayout.RowDefinitions[1].Height = 0;
                        }
                    }
                    else
                    {
                        // When the load failed or returned nothing, the popped entries are pushed
                        // back in their original order so the stack matches the page still on
                        // screen.
                        if (notifications.Length != 0)
                        {
                            TimeStack.Push(temp2);
                        }
                        TimeStack.Push(temp1);
                    }
                    SetImgBackgroundHeight();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Grid row heights here are absolute values; a hidden bar has height 0. With both 35-unit
        /// bars visible, 749 - 70 = 679.
        /// </summary>
        public void SetImgBackgroundHeight()
        {
            var barsHeight = MainLayout.RowDefinitions[1].Height.Value + MainLayout.RowDefinitions[3].Height.Value;
            var NewHeight = ImgBackgroundHeight - barsHeight;
            ImgBackground.HeightRequest = NewHeight;
        }

        private void GetSearchItems()
        {
            StartSearch();
        }

        /// <summary>
        /// Discards the old list and builds a new one from the notifications field, then resets the
        /// scroll and the container's child order.
        /// </summary>
        private void StartSearch()
        {
            Container.Children.Remove(LVnotifications);
            double
               OtherHeight = 0;

            LVnotifications = new StackLayout()
            {
                WidthRequest = width + 10,
                BackgroundColor = Color.Transparent,
            };
            // Publishes the list width through Settings so other views can size themselves to it.
            Settings.RequestViewWidth = width + 10;

            LVnotifications.Margin = new Thickness(0, 0, 0, 0);
            Container.Children.Add(LVnotifications, new Point(5, OtherHeight));
            RedrawAILoading();
            for (int i = 0; i < notifications.Length; i++)
            {
                // CreatedOn must hold a number produced by DateTime.ToBinary; long.Parse throws on
                // any other text.
                var createdOn = DateTime.FromBinary(long.Parse(notifications[i].CreatedOn));
                string Time = createdOn.ToString("d-MMM-yyyy HH:mm");
                string Content = notifications[i].Content;

                NotificationView MainView = new NotificationView();
                MainView.LBTime.Text = Time;
                MainView.LBContent.Text = Content;

                LVnotifications.Children.Add(MainView);
                // A copy of i is captured, because a C# for-loop variable is shared across
                // iterations and every tap would otherwise see its final value.
                int index = i;
                MainView.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => { NotificationViewClickAsync(index); })
                });
            }

            // Because the list is new, the view returns to the top and the offset-tracking
            // translations are cleared.
            AILoading.TranslationY = 0;
            Scroll.ScrollToAsync(0, 0, false);
            // Children are re-added in z-order: background at the bottom, then the empty-list
            // label and list, then the spinner drawn above them.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVnotifications, new Point(5, 0));
            Container.Children.Add(AILoading, AILoadingLocation);
            ImgBackground.TranslationY = AILoading.TranslationY = 0;
        }

        public void ResetImageLocation()
        {
            ImgBackground.TranslationY =
            AILoading.TranslationY = 0;
        }

        /// <summary>
        /// Opens the task linked to a tapped letter. Letters without a TaskRecordId do nothing, and
        /// taps are ignored while IsReady is false.
        /// </summary>
        private async Task NotificationViewClickAsync(int index)
        {
            if (!string.IsNullOrEmpty(Notifications[index].TaskRecordId) && IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                var TaskReopenStatus = await Settings.CheckSettingAsync("TaskReopen");
                var ScanQRStatus = await Settings.CheckSettingAsync("ScanQR");
                var AddAssetsSetting = await Settings.CheckSettingAsync("AddAssets");
                DetailedRequest detailedRequest = await Settings.GetDetailedRequestAsync(Notifications[index].TaskRecordId);
                // App and customer data are loaded only when missing; the detail screen is opened
                // only if both, and the detailed request, are present afterwards.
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
                if (detailedRequest != null && Settings.AppData != null && Settings.CustomerData != null)
                {
                    Settings.sendRequest.TaskDetails = detailedRequest.TaskDetails;

                    Settings.sendRequest.OutOfScope = await Settings.CheckSettingAsync("OutOfScope");
                    Settings.sendRequest.WorkingHours = await Settings.CheckSettingAsync("WorkingHours");
                    Settings.sendRequest.MaterialRequest = await Settings.CheckSettingAsync("MaterialRequest");
                    Settings.sendRequest.AvailabilityNoteSetting = await Settings.CheckSettingAsync("AvailabilityNote");

                    Settings.sendRequest.ScanQRSetting = ScanQRStatus;

                    Settings.sendRequest.AddAssetsSetting = AddAssetsSetting;

                    Settings.sendRequest.TaskReopenSetting = TaskReopenStatus;
                    Settings.sendRequest.TaskDetails = detailedRequest.TaskDetails;
                    Settings.sendRequest.Request = detailedRequest.Request;
                    Settings.sendRequest.CurrentType = detailedRequest.CurrentStatus;
                    // Replaces the home page content with the detail layout populated in
                    // Settings.sendRequest just above.
                    home.Content = Settings.sendRequest.MainLayout;
                }
                else
                {
                    // Any null among the request, app data or customer data is reported as a
                    // connection problem.
                    Settings.Message = "Please check your internet connection";
                }
            }
        }

        private void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        /// <summary>
        /// Returns true when the server answered, even with an empty page, and false when it did
        /// not answer or a load was already running.
        /// </summary>
        public async Task<bool> LoadNotifications(bool IsCurrent = false)
        {
            if (IsReady)
            {
                // The top boundary tells the server where the page starts; the stack is not
                // changed unless letters come back.
                var BaseDate = TimeStack.Peek();
                Settings.Message = "";
                IsReady = false;
                AILoading.IsRunning = true;
                LBNoStrories.IsVisible = false;
                Notification[] notifications = new Notification[] { };
                // A boundary less than a minute old is treated as the present. For example, an
                // entry pushed 30 seconds ago plus one minute is still later than now, so
                // "Current" is sent instead of the encoded date.
                if (BaseDate.AddMinutes(1) > DateTime.Now)
                {
                    IsCurrent = true;
                }
                string tempDate;
                if (!IsCurrent)
                {
                    // ToBinary keeps the DateTime kind, so FromBinary on the other side restores
                    // the same moment.
                    tempDate = BaseDate.ToBinary().ToString();
                }
                else
                {
                    tempDate = "Current";
                }
                notifications = await Settings.GetLastLettersAsync(tempDate);

                if (notifications != null)
                {
                    // The page is assigned through Settings.PRELetters rather than through this
                    // instance directly.
                    Settings.PRELetters.Notifications = notifications;
                    if (notifications.Length == 0)
                    {
                        LBNoStrories.IsVisible = true;
                        // A stack holding only its seed entry means this was the first page, so
                        // there are no letters at all rather than no more.
                        if (TimeStack.Count == 1)
                        {
                            LBNoStrories.Text = "There is no letters yet.";
                        }
                        else
                        {
                            LBNoStrories.Text = "There is no more letters.";
                        }
                        // No letters means no further page, so the LOAD MORE row is collapsed.
                        MainLayout.RowDefinitions[3].Height = 0;
                    }
                    else
                    {
                        MainLayout.RowDefinitions[3].Height = LBLoadMore.HeightRequest;
                        // The last letter's creation date becomes the boundary for the next older
                        // page. This relies on the server returning newest first.
                        TimeStack.Push(DateTime.FromBinary(long.Parse(notifications[notifications.Length - 1].CreatedOn)));
                    }
                    IsReady = true;
                    AILoading.IsRunning = false;
                    SetImgBackgroundHeight();
                    return true;
                }
                else
                {
                    // A null result leaves TimeStack and the list as they were and only reports
                    // the failure.
                    Settings.Message = "Please check your internet connection";
                    IsReady = true;
                    AILoading.IsRunning = false;
                    return false;
                }
            }
            // Reached only when another load was running.
            return false;
        }
    }
}
