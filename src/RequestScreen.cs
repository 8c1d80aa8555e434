/*
 * Shows a paged list of service requests for one status tab (Pending, InProcess, Completed or
 * Cancelled), with an optional week scheduler or search panel (date range, document number,
 * property, unit, task category) that narrows the fetch. InitializeComponents builds every control
 * once and the constructor stacks them into a seven-row Grid; rows 1, 3, 5 and 6 are collapsed to
 * zero or expanded as state changes, and SetImgBackgroundHeight shrinks the background by whatever
 * those rows take. LoadRequests fetches through Settings.GetLastRequestsAsync and assigns
 * RequestList on Settings.requestScreen, whose setter runs StartSearch to rebuild the ListView for
 * the current page. With the scheduler hidden, paging is server-side, driven by per-status stacks
 * of timestamp cursors; with it shown, the whole result is paged locally in blocks of 20 through
 * PageIndex. The IsReady flag makes most actions do nothing while a fetch is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;

namespace norroRex
{
	/// <summary>
	/// Callers place MainLayout on a page and drive the screen through IsScheduleShown, TaskFilter
	/// (after MoreFilters and TaskCategoryFilter), the four status-click methods and LoadRequests.
	/// </summary>
	public class RequestScreen
	{
        /// <summary>
        /// Screen width and height passed to the constructor; every size and position below is
        /// derived from them.
        /// </summary>
        int w;
        int h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CachedImage ImgScheduler;
        CustomLabel LBShowAll;
        HomePage home;
        public CustomLabel LBTop;
        StackLayout SLSchedule;
        AbsoluteLayout ALSchedule;
        Frame FSchedule;
        CachedImage ImgPrevious;
        CustomDatePicker DBDate;
        CachedImage ImgNext;
        StackLayout SLSearch;
        AbsoluteLayout ALProperty;
        CustomLabel LBProperty;
        CachedImage ImgProperty;
        AbsoluteLayout ALUnitNo;
        CustomLabel LBUnitNo;
        CachedImage ImgUnitNo;
        AbsoluteLayout ALTaskCategory;
        CustomLabel LBTaskCategory;
        CachedImage ImgTaskCategory;

        AbsoluteLayout ALSearch;
        CustomLabel LBFrom;
        CustomDatePicker DPFrom;
        CustomLabel LBTo;
        CustomDatePicker DPTo;
        Entry EDocNum;
        Button BTSearch;
        /// <summary>
        /// Zero-based page within RequestList used only in scheduler mode, 20 requests per page;
        /// LoadRequests and ResetScreen set it back to 0.
        /// </summary>
        int PageIndex;

        bool isScheduleShown;
        AbsoluteLayout StatusButtons;
        public ScrollView Scroll = new ScrollView();
        CustomLabel BTInProcess;
        Point BTInProcessLocation;
        CustomLabel BTCompleted;
        Point BTCompletedLocation;
        CustomLabel BTCancelled;
        Point BTCancelledLocation;
        CustomLabel BTPending;
        Point BTPendingLocation;
        ListView LVRequests;
        ActivityIndicator AILoading;
        /// <summary>
        /// Stored so RedrawAILoading and StartSearch can put the indicator back at the same spot
        /// after removing it.
        /// </summary>
        Point AILoadingLocation;
        int ButtonHeight;
        int CustomLabelheight;
        int width;
        CustomLabel LBLoadMore;
        CustomLabel LBNoStrories;
        CustomLabel LBPrevious;
        CustomLabel LBRoutePlanner;
        /// <summary>
        /// Background height when every optional Grid row is collapsed; SetImgBackgroundHeight
        /// subtracts the rows currently open from it.
        /// </summary>
        private double ImgBackgroundHeight;

        private Xamarin.Forms.Color MainColor = Settings.MainColor;
        private Color CustomLabelColor = Color.Black;
        private Color ButtonColor = Settings.DarkColor;

        private CustomerUnit SelectedUnit = new CustomerUnit();
        private CustomerProperty SelectedProperty = new CustomerProperty();

        /// <summary>
        /// While false, SelectDay and the date-picker handlers update the controls without calling
        /// LoadRequests; code that changes dates programmatically clears it for the duration.
        /// </summary>
        private bool selectData = true;
        ImageSource ImgSourceShowScheduler = ImageSource.FromResource("norroRex.Images.ShowScheduler.png");
        ImageSource ImgSourceHideScheduler = ImageSource.FromResource("norroRex.Images.HideScheduler.png");
        ImageSource ImgSearch = ImageSource.FromResource("norroRex.Images.Search.png");
        /// <summary>
        /// Seven day cells, index 0 for Saturday through 6 for Friday; SelectDay finds the
        /// weekday's cell by its first span and rewrites the second span with the day of month.
        /// </summary>
        CustomLabel[] LBDaysList = new CustomLabel[7];

        CachedImage ImgBackground;

        /// <summary>
        /// One cursor stack per status tab. A tab click clears it and pushes the click time; each
        /// non-empty load pushes the timestamp of the last request it got, so Peek gives the cursor
        /// for the next LOAD MORE. Example: click at T0 gives [T0]; first page ends at T1 gives
        /// [T0,T1]; LOAD MORE peeks T1 and a page ending at T2 gives [T0,T1,T2]; PREVIOUS pops T2
        /// and T1, loads from T0 and pushes T1 again.
        /// </summary>
        public Stack<DateTime> PendingTimeStack = new Stack<DateTime>();
        public Stack<DateTime> InProcessTimeStack = new Stack<DateTime>();
        public Stack<DateTime> CompletedTimeStack = new Stack<DateTime>();
        public Stack<DateTime> CancelledTimeStack = new Stack<DateTime>();
        /// <summary>
        /// False while LoadRequests or an item tap is fetching; most handlers check it and do
        /// nothing when false, so fetches never overlap.
        /// </summary>
        bool IsReady = true;

        /// <summary>
        /// One of the four tab names; it picks the cursor stack, goes to the server as the status,
        /// and appears in the empty-list message.
        /// </summary>
        public string CurrentType = "Pending";
        /// <summary>
        /// First (Saturday) and last (Friday) day of the week the strip shows; ImgPreviousClick,
        /// ImgNextClick and LBDaysListClick step from them.
        /// </summary>
        private DateTime StartDate = DateTime.Now;
        /// <summary>
        /// Starts at a fixed past day so the first SelectDay call always sees a different day and
        /// goes ahead; ImgSchedulerClick resets it to the same value for the same reason.
        /// </summary>
        private DateTime SelectedDate = new DateTime(1993, 10, 1);
        private DateTime EndDate = DateTime.Now;
        public List<RequestViewItem> RequestViewItemList { get; set; }
        /// <summary>
        /// Switching the scheduler on resets filters, shows the frame, opens row 1 to the search
        /// panel's height when TaskFilter is NotExist or to the schedule's height otherwise, and
        /// loads Pending; switching it off collapses row 1 and loads nothing here.
        /// </summary>
        public bool IsScheduleShown
        {
            get { return isScheduleShown; }
            set
            {
                
                // Clears page, document number and property/unit/category choices before the mode
                // changes, so the next load starts from defaults.
                ResetScreen();
                isScheduleShown = value;
                FSchedule.IsVisible = value;
                ImgScheduler.Source = TaskFilter == ReturnStatus.NotExist ? ImgSearch : ImgSourceShowScheduler;
                if (value)
                {
                    // SelectDay runs with loading suppressed so only the strip moves to today;
                    // BTPendingClick then does the single load for the new mode.
                    selectData = false;
                    SelectDay(DateTime.Now);
                    selectData = true;
                    BTPendingClick();

                    if (TaskFilter == ReturnStatus.NotExist)
                    {
                        MainLayout.RowDefinitions[1].Height = SLSearch.HeightRequest;
                    }
                    else
                    {
                        MainLayout.RowDefinitions[1].Height = SLSchedule.HeightRequest;
                    }
                }
                else
                {
                    MainLayout.RowDefinitions[1].Height = 0;
                }
                
                // Row 1 just changed height, so the background height is recomputed from the new
                // row sizes.
                SetImgBackgroundHeight();
            }
        }
        public bool IsPPM;
        List<Request> requestList;
        /// <summary>
        /// Assigning always runs StartSearch, so the setter doubles as a redraw: RequestList =
        /// RequestList after a PageIndex change re-renders the new page.
        /// </summary>
        public List<Request> RequestList
        {
            get
            {
                return requestList;
            }
            set
            {
                requestList = value;
                StartSearch();
            }
        }
        ReturnStatus taskFilter;
        /// <summary>
        /// Setting it resets the document number and the From/To range to the last 30 days without
        /// triggering a load, picks the header icon, and puts either the search panel (NotExist) or
        /// the schedule frame into Grid row 1. MoreFilters and TaskCategoryFilter are only read
        /// here, so they must be set before this property.
        /// </summary>
        public ReturnStatus TaskFilter
        {
            get
            {
                return taskFilter;
            }
            set
            {
                 taskFilter= value;
                EDocNum.Text = "";
                selectData = false;
                DPFrom.Date = DateTime.Now.AddDays(-30);
                DPTo.Date = DateTime.Now;
                selectData = true;

                ImgScheduler.Source = value == ReturnStatus.NotExist ?  ImgSearch: ImgSourceShowScheduler;

                if (value== ReturnStatus.NotExist)
                {
                    if (MoreFilters == ReturnStatus.NotExist)
                    {
                        // Height is three button rows plus 10, plus one label row and 10 per
                        // visible picker. For example, with ButtonHeight 45 and CustomLabelheight
                        // 23 it is 135 + 10 + 66 = 211 for property and unit, 244 when the
                        // category row is added, and 145 with no pickers.
                        SLSearch.HeightRequest = Settings.ButtonHeight * 3 + 10 +(Settings.CustomLabelheight+10)* 2;
                        ALUnitNo.IsVisible = true;
                        ALProperty.IsVisible = true;
                        if(TaskCategoryFilter == ReturnStatus.NotExist)
                        {
                            SLSearch.HeightRequest = Settings.ButtonHeight * 3 + 10 + (Settings.CustomLabelheight + 10) * 3;
                            ALTaskCategory.IsVisible = true;
                        }
                        else
                        {
                            ALTaskCategory.IsVisible = false;
                        }
                    }
                    else
                    {
                        ALUnitNo.IsVisible = false;
                        ALProperty.IsVisible = false;
                        SLSearch.HeightRequest = Settings.ButtonHeight * 3 + 10 ;
                    }
                    // Grid.Children.Add(view, column, row) places the panel in column 0, row 1;
                    // that row's height is set by IsScheduleShown, not here.
                    MainLayout.Children.Add(SLSearch, 0, 1);
                }
                else
                {
                    MainLayout.Children.Add(SLSchedule, 0, 1);
                }
                
            }
        }
        /// <summary>
        /// When NotExist the search panel shows the property and unit pickers; any other value
        /// hides them.
        /// </summary>
        public ReturnStatus MoreFilters
        {
            get;set;
        }
        /// <summary>
        /// When NotExist the task-category picker is also shown, but only if MoreFilters is
        /// NotExist too.
        /// </summary>
        public ReturnStatus TaskCategoryFilter
        {
            get; set;
        }
        /// <summary>
        /// Controls must exist before the Grid rows are defined, because row heights are taken from
        /// LBTop and BTInProcess.
        /// </summary>
        public RequestScreen(int w,int h,HomePage home)
        {
            this.home = home;
            home.BackgroundColor = CustomLabelColor;
            this.w = w; this.h = h;
            Container = new AbsoluteLayout
            {
                WidthRequest = w,
                BackgroundColor = MainColor
            };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 0,
                BackgroundColor=Settings.MainColor
            };
            // Rows: 0 menu bar, 1 schedule or search panel (collapsed until shown), 2 status tabs,
            // 3 PREVIOUS, 4 the scrolling list taking the remaining space, 5 LOAD MORE, 6 route
            // planner. The code refers to rows 1, 3, 5 and 6 by index, so their order must not
            // change.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = BTInProcess.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0});
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0});

            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 4);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SLSchedule, 0, 1);
            MainLayout.Children.Add(StatusButtons, 0, 2);
            MainLayout.Children.Add(LBPrevious, 0, 3);
            MainLayout.Children.Add(LBLoadMore, 0, 5);
            MainLayout.Children.Add(LBRoutePlanner, 0, 6);
            // LBPrevious and LBLoadMore sit straight in the Grid, outside the four containers
            // passed to SetFont, so their font family is set on its own.
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            Settings.SetFont(ref StatusButtons);
            Settings.SetFont(ref SLSearch);
            LBPrevious.FontFamily = LBLoadMore.FontFamily = Settings.EnglishFontFamily;
        }

        /// <summary>
        /// Builds and positions every control using fixed sizes derived from w and h, then wires
        /// all gestures and events at the end; width is the content width, w minus 20.
        /// </summary>
        void InitializeComponents()
        {
            double font = Settings.FontSize;
            ButtonHeight = 45;
            width = w - 20;
            CustomLabelheight = 23;
            MenuBar = new AbsoluteLayout
            {
                BackgroundColor = Settings.MainColor,
                WidthRequest = w,
            };
            
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = font + 2,
                Text = "Your Requests",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")                
            };
            // The icon is 10 smaller than the bar and placed 5 down, which centres it vertically
            // in the bar.
            ImgBack.WidthRequest= ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            ImgScheduler = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImgSourceShowScheduler,  
                IsVisible=false
            };
            ImgScheduler.WidthRequest = ImgScheduler.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgScheduler, new Point(w - (ImgScheduler.WidthRequest + 5), 5));

            LBShowAll = new CustomLabel
            {
                WidthRequest = 80,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = font + 2,
                Text = "Show All",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBShowAll, new Point(w-(LBShowAll.WidthRequest+20), 0));
            // Two button rows (date picker row and day strip) plus 20; ALSchedule is 20 smaller
            // and the Frame 10 larger than ALSchedule.
            SLSchedule = new StackLayout
            {
                WidthRequest = w,
                HeightRequest = Settings.ButtonHeight * 2 + 20              
            };

            ALSchedule = new AbsoluteLayout
            {
                WidthRequest = w - 20,
                HeightRequest = SLSchedule.HeightRequest - 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            ImgPrevious = new CachedImage
            {
                WidthRequest = Settings.ButtonHeight,
                HeightRequest = Settings.ButtonHeight,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Previous.png")
            };
            ALSchedule.Children.Add(ImgPrevious, new Point(0, 0));

            DBDate = new CustomDatePicker
            {
                TextColor = Color.Blue,
                WidthRequest = ALSchedule.WidthRequest - 2 * ImgPrevious.WidthRequest,
                HeightRequest = Settings.ButtonHeight,
                Format = "d-MMM-yyyy",
                HorizontalOptions= LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            ALSchedule.Children.Add(DBDate, new Point(ImgPrevious.WidthRequest, 0));

            ImgNext = new CachedImage
            {
                WidthRequest = Settings.ButtonHeight,
                HeightRequest = Settings.ButtonHeight,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Next.png")                
            };
            ALSchedule.Children.Add(ImgNext, new Point(ALSchedule.WidthRequest - ImgNext.WidthRequest, 0));

            ALSchedule.Children.Add(ImgPrevious, new Point(0, 0));
            // Creates the seven day cells. The initial numbers 1 to 7 in the second span are
            // replaced by SelectDay with real days of month.
            for(int i=0;i<7;i++)
            {
                string day = "";
                switch(i)
                {
                    case 0: day = "Sa"; break;
                    case 1: day = "Su"; break;
                    case 2: day = "Mo"; break;
                    case 3: day = "Tu"; break;
                    case 4: day = "We"; break;
                    case 5: day = "Th"; break;
                    case 6: day = "Fr"; break;
                }
                LBDaysList[i] = new CustomLabel
                {
                    Text = day,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Settings.FontSize+1,                    
                    TextColor = Color.Blue,
                    BackgroundColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HeightRequest = Settings.ButtonHeight,
                    WidthRequest = ALSchedule.WidthRequest / 7
                };
                LBDaysList[i].FormattedText = Settings.SetFormattedText(day, "\n" + (i + 1).ToString(), Color.Blue, Color.Black);
                // The loop variable is copied so each lambda captures its own position; capturing
                // i directly would hand every cell the final value 7.
                int index = i;
                LBDaysList[i].GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(()=>LBDaysListClick(index)) });
                // Cells sit side by side under the date row, x = i times a seventh of the strip
                // width.
                ALSchedule.Children.Add(LBDaysList[i], new Point(i* LBDaysList[i].WidthRequest, Settings.ButtonHeight));
            }
            FSchedule = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                WidthRequest = ALSchedule.WidthRequest + 10,
                HeightRequest = ALSchedule.HeightRequest + 10,
                OutlineColor = Color.Blue,
                HasShadow = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = ALSchedule                
            };
            SLSchedule.Children.Add(FSchedule);


            
            // Running top offset inside ALSearch, advanced one button height per row: From at 0,
            // To at one button height, document number and Search at two, filling the panel's
            // three-button height.
            double y = 0;
            SLSearch = new StackLayout
            {
                WidthRequest = w,
                HeightRequest= Settings.ButtonHeight * 3 + 10 + (Settings.CustomLabelheight + 10) * 3,
                VerticalOptions= LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Spacing = 5,
                Padding = new Thickness(5)
                
            };

            ALProperty = new AbsoluteLayout
            {
                WidthRequest = w - 30,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,                
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            LBProperty = new CustomLabel
            {
                WidthRequest = ALProperty.WidthRequest,
                HeightRequest = ALProperty.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = font,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center,
            };
            ALProperty.Children.Add(LBProperty, new Point(0, 0));

            ImgProperty = new CachedImage
            {
                HeightRequest = ALProperty.HeightRequest,
                WidthRequest = ALProperty.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = true
            };
            // The picker icon is a square as tall as the row and sits flush against its right
            // edge; tapping label or icon opens the same popup.
            ALProperty.Children.Add(ImgProperty, new Point(ALProperty.WidthRequest-ImgProperty.WidthRequest,0));
            SLSearch.Children.Add(ALProperty);

            ALUnitNo = new AbsoluteLayout
            {
                WidthRequest = w - 30,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            LBUnitNo = new CustomLabel
            {
                WidthRequest = ALUnitNo.WidthRequest,
                HeightRequest = ALUnitNo.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = font,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center,
            };
            ALUnitNo.Children.Add(LBUnitNo, new Point(0, 0));

            ImgUnitNo = new CachedImage
            {
                HeightRequest = ALUnitNo.HeightRequest,
                WidthRequest = ALUnitNo.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = true
            };
            ALUnitNo.Children.Add(ImgUnitNo, new Point(ALUnitNo.WidthRequest - ImgUnitNo.WidthRequest, 0));
            SLSearch.Children.Add(ALUnitNo);


            // Hidden until the TaskFilter setter decides the category picker is wanted.
            ALTaskCategory = new AbsoluteLayout
            {
                WidthRequest = w - 30,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible=false
            };
            LBTaskCategory = new CustomLabel
            {
                WidthRequest = ALTaskCategory.WidthRequest,
                HeightRequest = ALTaskCategory.HeightRequest,
                Text = "Select Task Category",
                TextColor = Color.Black,
                FontSize = font,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center,
            };
            ALTaskCategory.Children.Add(LBTaskCategory, new Point(0, 0));

            ImgTaskCategory = new CachedImage
            {
                HeightRequest = ALTaskCategory.HeightRequest,
                WidthRequest = ALTaskCategory.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = true
            };
            ALTaskCategory.Children.Add(ImgTaskCategory, new Point(ALTaskCategory.WidthRequest - ImgTaskCategory.WidthRequest, 0));
            SLSearch.Children.Add(ALTaskCategory);


            ALSearch = new AbsoluteLayout
            {
                WidthRequest = w - 20,
                HeightRequest = Settings.ButtonHeight*3,
                IsClippedToBounds = true,
                HorizontalOptions=LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };


            LBFrom = new CustomLabel
            {
                WidthRequest = 40,
                HeightRequest = Settings.ButtonHeight,
                Text = "From",
                TextColor = Color.Black,
                FontSize = font,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment=TextAlignment.Start
            };

            ALSearch.Children.Add(LBFrom, new Point(5, y));

            // A 40-wide label at x 5 plus a 5 gap puts the picker at x 50, and width - 55 ends it
            // 5 short of the content width.
            DPFrom = new CustomDatePicker
            {
                WidthRequest = width - 55,
                HeightRequest = Settings.ButtonHeight,
                Format = "dd-MM-yyy",
                TextColor = Settings.AppColor,
                BackgroundColor = Color.White,  
            };
            ALSearch.Children.Add(DPFrom, new Point(5 + LBFrom.WidthRequest + 5, y));

            LBTo = new CustomLabel
            {
                WidthRequest = 40,
                HeightRequest = Settings.ButtonHeight,
                Text = "To",
                TextColor = Color.Black,
                FontSize = font,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            y += Settings.ButtonHeight;
            ALSearch.Children.Add(LBTo, new Point(5, y));

            DPTo = new CustomDatePicker
            {
                WidthRequest = width - 55,
                HeightRequest = Settings.ButtonHeight,
                Format = "dd-MM-yyy",
                TextColor = Settings.AppColor,
                BackgroundColor = Color.White,                
            };
            ALSearch.Children.Add(DPTo, new Point(5 + LBFrom.WidthRequest + 5, y));
            
            EDocNum = new Entry
            {
                WidthRequest = (width-10) / 3 *2-2.5,
                HeightRequest = Settings.ButtonHeight,
                Text = "",
                TextColor = Color.Black,
                FontSize = font,
                BackgroundColor = Color.White,
                Placeholder="Task Code or Job No or Request",
            };
            y += Settings.ButtonHeight;
            ALSearch.Children.Add(EDocNum, new Point(5, y));

            BTSearch = new Button
            {
                WidthRequest = (width - 10)/3 - 2.5,
                HeightRequest = Settings.ButtonHeight,
                Text = "Search",
                TextColor = Color.White,
                FontSize = font,
                BackgroundColor = Settings.AppColor                                
            };
            ALSearch.Children.Add(BTSearch, new Point(5 + EDocNum.WidthRequest + 5, y));
            SLSearch.Children.Add(ALSearch);
            SLSearch.IsClippedToBounds= true;
            
            StatusButtons = new AbsoluteLayout
            {
                WidthRequest = w
            };

            // Each tab is a quarter of width + 10, so four tabs starting at x 5 leave 5 on each
            // side; w 360 gives 87.5 per tab at x 5, 92.5, 180 and 267.5. Pending starts
            // highlighted to match CurrentType's starting value.
            BTPending = new CustomLabel
            {
                WidthRequest = (width + 10) / 4d,
                HeightRequest = ButtonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                Text = "Pending",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            BTPendingLocation = new Point(5, 0);
            StatusButtons.Children.Add(BTPending, BTPendingLocation);

            BTInProcess = new CustomLabel
            {
                WidthRequest = (width + 10) / 4d,
                HeightRequest = ButtonHeight,
                TextColor = Settings.UnFocusColor,
                BackgroundColor = Color.White,
                FontSize = font,
                Text = "InProcess",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            BTInProcessLocation = new Point(5 + BTPending.WidthRequest, 0);
            StatusButtons.Children.Add(BTInProcess, BTInProcessLocation);

            BTCompleted = new CustomLabel
            {
                WidthRequest = (width + 10) / 4d,
                HeightRequest = ButtonHeight,
                TextColor = Settings.UnFocusColor,
                BackgroundColor = Color.White,
                FontSize = font,
                Text = "Completed",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            BTCompletedLocation = new Point(5 + BTPending.WidthRequest+BTInProcess.WidthRequest, 0);
            StatusButtons.Children.Add(BTCompleted, BTCompletedLocation);

            BTCancelled = new CustomLabel
            {
                WidthRequest = (width + 10) / 4d,
                HeightRequest = ButtonHeight,
                TextColor = Settings.UnFocusColor,
                BackgroundColor = Color.White,
                FontSize = font,
                Text = "Cancelled",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            BTCancelledLocation = new Point(5 + BTPending.WidthRequest + BTInProcess.WidthRequest + BTCompleted.WidthRequest, 0);
            StatusButtons.Children.Add(BTCancelled, BTCancelledLocation);

            // PREVIOUS, LOAD MORE and route planner bars live in Grid rows 3, 5 and 6, which stay
            // collapsed until LoadRequests or the paging handlers open them.
            LBPrevious = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = ButtonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                Text = "PREVIOUS",
                TextColor= Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            LBLoadMore = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = ButtonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                Text = "LOAD MORE",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            LBRoutePlanner = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = ButtonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                Text = "Find My Route",
                TextColor = Color.White,
                FontFamily= Settings.EnglishFontFamily,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            y = 0;


            LBNoStrories = new CustomLabel
            {
                WidthRequest = width + 10,
                FontSize = font,
                Text = "There is no Requests yet.",
                TextColor=Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                FontAttributes = FontAttributes.Bold
            };
            Container.Children.Add(LBNoStrories, new Point(5, 5));

            y = 0;
            // Height left under the top bar and the status tabs, less 30; for h 640 with a 43 top
            // bar and 45 tabs it is 552.
            ImgBackgroundHeight = h - ( LBTop.HeightRequest + BTInProcess.HeightRequest + 30);
            ImgBackground = new CachedImage
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png"),
                Aspect = Aspect.Fill,
                WidthRequest = w,
                HeightRequest = ImgBackgroundHeight,
                Opacity=0.8
            };
            Container.Children.Add(ImgBackground, new Point(0, 0));

            // Row height is five label lines plus 10 (125 with 23-high lines); the same width and
            // row height are also stored on Settings next to the RequestView template.
            LVRequests = new ListView
            {
                IsVisible = false,
                WidthRequest = width + 10,
                RowHeight=(5*CustomLabelheight)+10,
                BackgroundColor = Color.Transparent,
            };
            Settings.RequestViewWidth = width + 10;
            Settings.RequestViewHeight = LVRequests.RowHeight;
            LVRequests.Margin = new Thickness(0, 0, 0, 0);
            LVRequests.ItemTemplate = new DataTemplate(typeof(RequestView));
            

            Container.Children.Add(LVRequests, new Point(5, y));
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgBackClick()) });
            ImgScheduler.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgSchedulerClick()) });
            // "Show All" and the scheduler icon share ImgSchedulerClick, which swaps which of the
            // two is visible.
            LBShowAll.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgSchedulerClick()) });
            ImgPrevious.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgPreviousClick()) });
            ImgNext.GestureRecognizers.Add(new TapGestureRecognizer { Command=new Command(()=>ImgNextClick()) });

            LBPrevious.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => LBPreviousClick()) });
            LBLoadMore.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => LBLoadMoreClick()) });
            LBRoutePlanner.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => LBRoutePlannerClickAsync()) });
            BTPending.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => BTPendingClick()) });
            BTInProcess.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => BTInProcessClick()) });
            BTCompleted.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => BTCompletedClick()) });
            BTCancelled.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => BTCancelledClick()) });
            // Keeps the loading indicator and background pinned in view while the list scrolls.
            Scroll.Scrolled += Scroll_Scrolled;

            DBDate.DateSelected += DBDate_DateSelected;

            LBProperty.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(()=>LBPropertyClickAsync()) });
            ImgProperty.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => LBPropertyClickAsync()) });

            LBUnitNo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(()=>LBUnitNoClickAsync()) });
            ImgUnitNo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => LBUnitNoClickAsync()) });

            LBTaskCategory.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(()=>LBTaskCategoryClickAsync()) });
            ImgTaskCategory.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => LBTaskCategoryClickAsync()) });

            // Search reloads with the current panel values; LoadRequests resets PageIndex and uses
            // the top of the current cursor stack.
            BTSearch.Clicked += BTSearch_Clicked;


            AILoading = new ActivityIndicator()
            {
                Color = Color.Blue,
                WidthRequest = w,
                IsRunning = false
            };                                  
            // Roughly the vertical middle of the screen, moved up by the top bar height and 60.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }

        /// <summary>
        /// Opens the shared selection popup with every task category description (null shown as
        /// empty) only when AppData holds a non-empty list; otherwise the tap does nothing. The Tag
        /// tells SelectionPopup_DisappearingAsync which label to update.
        /// </summary>
        private async void LBTaskCategoryClickAsync()
        {
            if (Settings.AppData != null)
            {
                if (Settings.AppData.TaskCategoryList != null)
                {
                    if (Settings.AppData.TaskCategoryList.Length > 0)
                    {
                        var selectionPopup = new SelectionPopup(w, h, home) { Tag = "TaskCategory" };
                        string[] s = new string[Settings.AppData.TaskCategoryList.Length];
                        for (int i = 0; i < s.Length; i++)
                        {
                            s[i] = Settings.AppData.TaskCategoryList[i].Description ?? "";
                        }
                        selectionPopup.SelectionList = s;
                        await home.Navigation.PushPopupAsync(selectionPopup);
                        selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
                    }
                }
            }
        }
        /// <summary>
        /// The popup opens only with more than one property; with exactly one, ResetScreen has
        /// already preselected it. Names keep list order so the popup's SelectedIndex maps back to
        /// CustomerPropertyList.
        /// </summary>
        private async Task LBPropertyClickAsync()
        {
            if (Settings.CustomerData.CustomerPropertyList.Count > 1)
            {
                var selectionPopup = new SelectionPopup(w, h, home) { Tag = "Property" };
                string[] s = new string[Settings.CustomerData.CustomerPropertyList.Count];
                for (int i = 0; i < s.Length; i++)
                {
                    s[i] = Settings.CustomerData.CustomerPropertyList[i].PropertyName ?? "";
                }
                selectionPopup.SelectionList = s;
                await home.Navigation.PushPopupAsync(selectionPopup);
                selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
            }
        }
        /// <summary>
        /// Needs a property chosen first (ResetScreen and property selection set SelectedProperty),
        /// and opens only when that property has more than one unit.
        /// </summary>
        private async Task LBUnitNoClickAsync()
        {
            if (SelectedProperty != null)
            {
                if (SelectedProperty.CustomerUnitList.Count > 1)
                {
                    var selectionPopup = new SelectionPopup(w, h, home) { Tag = "UnitNo" };
                    string[] s = new string[SelectedProperty.CustomerUnitList.Count];
                    for (int i = 0; i < s.Length; i++)
                    {
                        s[i] = SelectedProperty.CustomerUnitList[i].UnitNo ?? "";
                    }
                    selectionPopup.SelectionList = s;
                    await home.Navigation.PushPopupAsync(selectionPopup);
                    selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
                }
            }else
            {
                Settings.Message = "Please select property before Unit No";
            }
        }
        /// <summary>
        /// Shared close handler for all three pickers; an empty SelectedItem means nothing was
        /// chosen and changes nothing. Property choice also auto-selects the unit when the property
        /// has exactly one, and clears the unit otherwise. The category case only writes the label;
        /// LoadRequests later reads the chosen text back from its second span.
        /// </summary>
        private async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
        {
            SelectionPopup popup = ((SelectionPopup)sender);
            if (popup.SelectedItem != "")
            {
                switch (popup.Tag)
                {
                    case "Property":
                        LBProperty.FormattedText = Settings.SetFormattedText("Property: ", popup.SelectedItem, Color.Blue, Color.Black);
                        int j = popup.SelectedIndex;
                        SelectedProperty = Settings.CustomerData.CustomerPropertyList[j];
                        if(Settings.CustomerData.CustomerPropertyList[j].CustomerUnitList.Count == 1)
                        {
                            LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", SelectedProperty.CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                            SelectedUnit = SelectedProperty.CustomerUnitList[0];
                        }else
                        {
                            SelectedUnit = null;
                            LBUnitNo.TextColor = Color.Black;
                            LBUnitNo.Text = "Select Unit No";
                        }
                        break;
                    case "UnitNo":
                        LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", popup.SelectedItem, Color.Blue, Color.Black);
                        SelectedUnit = SelectedProperty.CustomerUnitList[popup.SelectedIndex];
                        break;
                    case "TaskCategory":
                        LBTaskCategory.FormattedText = Settings.SetFormattedText("Task Category: ", popup.SelectedItem, Color.Blue, Color.Black);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs a fresh load with the current filters and tab.
        /// </summary>
        private void BTSearch_Clicked(object sender, EventArgs e)
        {
            LoadRequests();
        }

        /// <summary>
        /// Reloads when the To date changes, unless a programmatic change has cleared selectData.
        /// </summary>
        private void DPTo_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (selectData)
            {

                LoadRequests();
            }
        }

        /// <summary>
        /// Same as the To handler, for the From date.
        /// </summary>
        private void DPFrom_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (selectData)
            {
  
                LoadRequests();
            }
        }
        /// <summary>
        /// Builds a directions query from the current position through every distinct request
        /// location, in list order; a location equal to an earlier one is skipped. Example:
        /// requests at A, B, A give daddr=A+to:B. Does nothing while a fetch is running or the list
        /// is empty.
        /// </summary>
        async Task LBRoutePlannerClickAsync()
        {
            if (RequestList.Count > 0 &&  IsReady)
            {
                string query = "saddr=Your location&daddr=";

                // On iOS the space in the start label is written as a plus.
                Device.OnPlatform(iOS: () =>
                {
                    query = query.Replace("Your ","Your+");
                });

                for (int i = 0; i < RequestList.Count; i++)
                {
                    if (i == 0)
                    {
                        query += RequestList[i].Latitude + "," + RequestList[i].Longitude;
                    }
                    else
                    {
                        if(!Found(RequestList[i],i))
                        {
                            query += "+to:" + RequestList[i].Latitude + "," + RequestList[i].Longitude;
                        }
                    }
                }

                query += "&directionsmode=transit";
                string url = "";

                Device.OnPlatform(
                    iOS: () => url = $"http://maps.google.com/maps?{query}",
                    Android: () => url = $"http://maps.google.com/maps?{query}");
                // Any exception from building or opening the URI is swallowed, so on failure the
                // tap silently does nothing.
                try
                {
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// True when some request before position index has exactly the same latitude and
        /// longitude; the route builder calls it once per entry, so the total work grows with the
        /// square of the list length.
        /// </summary>
        bool Found(Request request,int index)
        {
            bool found = false;
            for(int i=0; i<index;i++)
            {
                if(request.Longitude == RequestList[i].Longitude && request.Latitude == RequestList[i].Latitude)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        /// <summary>
        /// After SelectDay, the picker is forced back to SelectedDate, so when SelectDay declines
        /// (same day or busy) the picker reverts to the day the strip still shows.
        /// </summary>
        private void DBDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            SelectDay(DBDate.Date);
            DBDate.Date = SelectedDate;
        }

        /// <summary>
        /// Next arrow selects the Saturday after the shown week; the previous arrow selects the
        /// Friday before it. Either way SelectDay moves the whole strip one week and highlights
        /// that day.
        /// </summary>
        private void ImgNextClick()
        {
            DateTime newStartDate = EndDate.AddDays(1);
            SelectDay(newStartDate);
        }
        private void ImgPreviousClick()
        {
            DateTime newStartDate = StartDate.AddDays(-1);
            SelectDay(newStartDate);
        }

        /// <summary>
        /// The cell at position index is StartDate plus index days, so Saturday's cell is StartDate
        /// itself.
        /// </summary>
        private void LBDaysListClick(int index)
        {
            DateTime newStartDate = StartDate.AddDays(index);
            SelectDay(newStartDate);
        }
        /// <summary>
        /// Swaps "Show All" and the scheduler icon, resets SelectedDate so the setter's SelectDay
        /// is not skipped, then flips the mode. Only the on switch loads inside the setter, so
        /// switching off loads the Pending tab here.
        /// </summary>
        private void ImgSchedulerClick()
        {
            LBShowAll.IsVisible = !LBShowAll.IsVisible;
            ImgScheduler.IsVisible = !ImgScheduler.IsVisible;
            SelectedDate = new DateTime(1993, 10, 1);
            IsScheduleShown = !IsScheduleShown;
            if (!IsScheduleShown)
            {
                BTPendingClick();
            }
        }

        /// <summary>
        /// A null argument resets both to the top; otherwise they follow ScrollY so they stay fixed
        /// in the viewport while the content moves.
        /// </summary>
        public void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (e == null)
            {
                AILoading.TranslationY = 0;
                ImgBackground.TranslationY = 0;
            }
            else
            {
                AILoading.TranslationY = e.ScrollY;
                ImgBackground.TranslationY = e.ScrollY;
            }
        }
        /// <summary>
        /// Removes and re-adds the indicator and background at their stored positions; nothing
        /// happens when the indicator is not currently in the container.
        /// </summary>
        public void RedrawAILoading()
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
        /// Scheduler mode pages locally: LOAD MORE hides once the new page reaches the end, e.g.
        /// with 45 requests page 1 checks 40 &gt;= 45 (keep) and page 2 checks 60 &gt;= 45 (hide).
        /// Otherwise it asks the server for the page after the cursor on top of the stack, and
        /// shows PREVIOUS only if that fetch succeeded.
        /// </summary>
        private async void LBLoadMoreClick()
        {
            if(isScheduleShown)
            {
                PageIndex++;
                if((PageIndex * 20)+20 >= RequestList.Count)
                {
                    MainLayout.RowDefinitions[5].Height = 0;
                }                
                MainLayout.RowDefinitions[3].Height = LBPrevious.HeightRequest;
                RequestList = RequestList;
            }else
            {
                bool isloaded = await LoadRequests();
                try
                {
                    if (isloaded)
                    {
                        MainLayout.RowDefinitions[3].Height = LBPrevious.HeightRequest;
                        SetImgBackgroundHeight();
                    }
                }catch
                {

                }
            }
        }

        /// <summary>
        /// In scheduler mode steps back one local page and hides PREVIOUS on page 0. Otherwise it
        /// pops two cursors so the next load starts from the one before the current page; the outer
        /// catch absorbs any exception, including Pop on a stack with too few entries.
        /// </summary>
        private async void LBPreviousClick()
        {
            try
            {
                if (isScheduleShown)
                {
                    PageIndex--;
                    if (PageIndex == 0)
                    {
                        MainLayout.RowDefinitions[3].Height = 0;
                    }

                    RequestList = RequestList;
                }
                else
                {
                    if (IsReady)
                    {
                        Stack<DateTime> TimeStack = new Stack<DateTime>();
                        if (CurrentType == "Pending")
                        {
                            TimeStack = PendingTimeStack;
                        }
                        else if (CurrentType == "InProcess")
                        {
                            TimeStack = InProcessTimeStack;
                        }
                        else if (CurrentType == "Completed")
                        {
                            TimeStack = CompletedTimeStack;
                        }
                        else if (CurrentType == "Cancelled")
                        {
                            TimeStack = CancelledTimeStack;
                        }
                        // Top is the cursor pushed after the shown page, the next one produced the
                        // shown page. Example: [T0,T1,T2] showing the page loaded from T1 pops T2
                        // and T1, and loading from T0 pushes T1 again.
                        DateTime temp1 = TimeStack.Pop();
                        DateTime temp2 = TimeStack.Pop();
                        int shownCount = RequestList.Count;
                        // An empty page pushed no cursor, so the top was already the one that
                        // produced the empty page; pushing temp2 back makes the load repeat the
                        // previous non-empty page.
                        if (RequestList.Count == 0)
                        {
                            TimeStack.Push(temp2);
                        }

                        bool isloaded = await LoadRequests();
                        if (RequestList.Count != 0 && isloaded)
                        {
                            // Two entries left means the tab's start time plus the cursor just
                            // pushed, that is the first page, so PREVIOUS is hidden.
                            if (TimeStack.Count <= 2)
                            {
                                MainLayout.RowDefinitions[3].Height = 0;
                            }
                        }
                        else
                        {
                            // On a failed or empty load the popped cursors are restored, skipping
                            // temp2 when it was already pushed back, so the stack is as it was
                            // before the tap.
                            if (shownCount != 0)
                            {
                                TimeStack.Push(temp2);
                            }
                            TimeStack.Push(temp1);
                        }                        
                    }
                    SetImgBackgroundHeight();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Subtracts rows 1, 3, 5 and 6 from the base height; e.g. 552 - (211 + 35 + 35 + 0) = 271.
        /// Rows set to 0 contribute nothing, so this must run after any of those heights change.
        /// </summary>
        public void SetImgBackgroundHeight()
        {
            double newHeightRequest = ImgBackgroundHeight- (MainLayout.RowDefinitions[1].Height.Value+
                MainLayout.RowDefinitions[3].Height.Value+ MainLayout.RowDefinitions[5].Height.Value+
                MainLayout.RowDefinitions[6].Height.Value);
            ImgBackground.HeightRequest = newHeightRequest;
        }

        /// <summary>
        /// Each tab click highlights its tab, greys the others, collapses PREVIOUS and LOAD MORE,
        /// restarts its cursor stack at the current time, empties the list (redrawn through the
        /// RequestList setter) and loads the first page.
        /// </summary>
        public void BTCancelledClick()
        {
            if (IsReady)
            {
                CurrentType = "Cancelled";
                BTCancelled.TextColor = Color.White;
                BTCancelled.BackgroundColor = Settings.AppColor;
                BTPending.TextColor = BTInProcess.TextColor = BTCompleted.TextColor = Settings.UnFocusColor;
                BTInProcess.BackgroundColor = BTPending.BackgroundColor = BTCompleted.BackgroundColor = Color.White;
                MainLayout.RowDefinitions[3].Height = 0;
                MainLayout.RowDefinitions[5].Height = 0;
                CancelledTimeStack.Clear();
                // A cursor less than two minutes old makes LoadRequests ask for the newest
                // requests instead of a time-based page.
                CancelledTimeStack.Push(DateTime.Now);
                RequestList = new List<Request>();
                LoadRequests();
            }
        }
        public void BTCompletedClick()
        {
            if (IsReady)
            {
                CurrentType = "Completed";
                BTCompleted.TextColor = Color.White;
                BTCompleted.BackgroundColor = Settings.AppColor;
                BTPending.TextColor = BTInProcess.TextColor = BTCancelled.TextColor = Settings.UnFocusColor;
                BTInProcess.BackgroundColor = BTPending.BackgroundColor = BTCancelled.BackgroundColor = Color.White;
                MainLayout.RowDefinitions[3].Height = 0;
                MainLayout.RowDefinitions[5].Height = 0;
                CompletedTimeStack.Clear();
                CompletedTimeStack.Push(DateTime.Now);
                RequestList = new List<Request>();
                LoadRequests();
            }
        }
        public void BTInProcessClick()
        {
            if (IsReady)
            {
                CurrentType = "InProcess";
                BTInProcess.TextColor = Color.White;
                BTInProcess.BackgroundColor = Settings.AppColor;
                BTPending.TextColor = BTCompleted.TextColor = BTCancelled.TextColor = Settings.UnFocusColor;
                BTCompleted.BackgroundColor = BTPending.BackgroundColor = BTCancelled.BackgroundColor = Color.White;
                MainLayout.RowDefinitions[3].Height = 0;
                MainLayout.RowDefinitions[5].Height = 0;
                InProcessTimeStack.Clear();
                InProcessTimeStack.Push(DateTime.Now);
                RequestList = new List<Request>();
                LoadRequests();

            }
        }
        /// <summary>
        /// Also called when the scheduler is switched on or off, so Pending is the tab shown after
        /// every mode change.
        /// </summary>
        public void BTPendingClick()
        {
            if (IsReady)
            {
                CurrentType = "Pending";
                BTPending.TextColor = Color.White;
                BTPending.BackgroundColor = Settings.AppColor;
                BTInProcess.TextColor = BTCompleted.TextColor = BTCancelled.TextColor = Settings.UnFocusColor;
                BTInProcess.BackgroundColor = BTCompleted.BackgroundColor = BTCancelled.BackgroundColor = Color.White;
                MainLayout.RowDefinitions[3].Height = 0;
                MainLayout.RowDefinitions[5].Height = 0;
                PendingTimeStack.Clear();
                PendingTimeStack.Push(DateTime.Now);
                RequestList = new List<Request>();
                LoadRequests();
            }
        }
        /// <summary>
        /// Turns the current page of RequestList into view items and replaces the ListView with a
        /// new one bound to them. In scheduler mode on page 0 it first sorts by status: other
        /// statuses rank 0, Cancelled 1, Completed 2; technicians get ascending order, everyone
        /// else descending. List.Sort is not stable, so requests with the same rank may change
        /// relative order.
        /// </summary>
        private void StartSearch()
        {
            RequestViewItemList = new List<RequestViewItem>();
            if (IsScheduleShown && PageIndex == 0)
            {
                for (int i = 0; i < RequestList.Count; i++)
                {
                    if (RequestList[i].TechnicianStatus == "Cancelled")
                    {
                        RequestList[i].Order = 1;
                    }
                    else if (RequestList[i].TechnicianStatus == "Completed")
                    {
                        RequestList[i].Order = 2;
                    }
                    else
                    {
                        RequestList[i].Order = 0;
                    }
                }
                
                if (Settings.cash.user.UserRole== "Technician")
                {
                    RequestList.Sort((Request x, Request y) => x.Order.CompareTo(y.Order));
                }
                else
                {
                    RequestList.Sort((Request x, Request y) => y.Order.CompareTo(x.Order));
                }
            }
            
            // Page window is [PageIndex * 20, PageIndex * 20 + 20) clipped to the list; page 2 of
            // 45 requests covers indices 40 to 44.
            for (int i = PageIndex * 20; i < RequestList.Count && i < (PageIndex * 20) + 20; i++)
            {
                // The absolute position in RequestList is stored on the item so a tap can find the
                // request again after paging.
                int index = i;
                Color RequestColor= Color.Transparent;
                // Cancelled and Completed rows get their own tint; every other status stays
                // transparent.
                if(RequestList[i].TechnicianStatus == "Cancelled")
                {
                    RequestColor = Color.FromRgba(255, 191, 191, 255);
                }
                if (RequestList[i].TechnicianStatus == "Completed")
                {
                    RequestColor = Color.FromRgba(171, 250, 166, 255);
                }
                // A value of "0" for job number, property or unit is shown as blank.
                FormattedString RequestNoFS = Settings.SetFormattedText("Job No: ", RequestList[i].RequestNo == "0" ? "": RequestList[i].RequestNo, Color.Blue, Color.Black);
                FormattedString TaskCodeFS = Settings.SetFormattedText(string.IsNullOrEmpty(RequestList[i].TaskCode)?  "" : "Task Code: ",
                    string.IsNullOrEmpty(RequestList[i].TaskCode)? "" : RequestList[i].TaskCode, Color.Blue, Color.Black);
                FormattedString PropertyFS = Settings.SetFormattedText("Property: ", RequestList[i].PropertyName == "0" ? "" : RequestList[i].PropertyName, Color.Blue, Color.Black);
                FormattedString UnitNoFS = Settings.SetFormattedText("Unit No: ", RequestList[i].UnitNo == "0" ? "" : RequestList[i].UnitNo, Color.Blue, Color.Black);
                FormattedString DateFS = null;
                // Dates arrive as strings of DateTime.ToBinary values and are parsed back with
                // FromBinary. Customers see the Date field, every other user type sees
                // AssignedDate.
                if (Settings.cash.user.UserType == "Customer")
                {
                    DateFS = Settings.SetFormattedText("ModifiedOn: ", DateTime.FromBinary(long.Parse(RequestList[i].Date)).ToString("d-MMM-yyyy"), Color.Blue, Color.Black);
                }
                else
                {
                    DateFS = Settings.SetFormattedText("AssignedOn: ", DateTime.FromBinary(long.Parse(RequestList[i].AssignedDate)).ToString("d-MMM-yyyy"), Color.Blue, Color.Black);
                }
                FormattedString ProblemTypeFS = Settings.SetFormattedText("Request: ", RequestList[i].ProblemType, Color.Blue, Color.Black);
                FormattedString CreatedOnFS =null ;
                // CreatedOn is optional; when it is empty the item's CreatedOn stays null.
                if (!String.IsNullOrEmpty(RequestList[i].CreatedOn))
                {
                    CreatedOnFS = Settings.SetFormattedText("Job Date: " , DateTime.FromBinary(long.Parse(RequestList[i].CreatedOn)).ToString("d-MMM-yyyy"), Color.Blue, Color.Black);
                }
                RequestViewItemList.Add(new RequestViewItem
                {
                    RequestNo = RequestNoFS,
                    TaskCode= TaskCodeFS,
                    Property = PropertyFS,
                    UnitNo = UnitNoFS,
                    Date = DateFS,
                    ProblemType = ProblemTypeFS,
                    CreatedOn = CreatedOnFS,
                    Map = Settings.cash.user.UserType == "Employee"? ImageSource.FromResource("norroRex.Images.map.png"): null,
                    Tag = RequestList[i].Latitude + "," + RequestList[i].Longitude,
                    RequestColor=RequestColor,
                    Index=index
                });
            }

            // A new ListView replaces the old one each time; assigning it to LVRequests keeps
            // LoadRequests' visibility changes pointing at the list currently shown.
            Container.Children.Remove(LVRequests);
            double y = 0;
            LVRequests = new ListView
            {
                WidthRequest = width + 10,
                RowHeight = (5 * CustomLabelheight) + 10,
                SeparatorColor = Color.Black,
                BackgroundColor = Color.Transparent,
            };
            Settings.RequestViewWidth = width + 10;
            Settings.RequestViewHeight = LVRequests.RowHeight;
            LVRequests.Margin = new Thickness(0, 0, 0, 0);
            LVRequests.ItemTemplate = new DataTemplate(typeof(RequestView));
            Container.Children.Add(LVRequests, new Point(5, y));
            LVRequests.ItemTapped += LVRequests_ItemTappedAsync;
            LVRequests.ItemSelected += LVRequests_ItemSelected;
            RedrawAILoading();
            LVRequests.ItemsSource = RequestViewItemList;
            AILoading.TranslationY = 0;
            // Jumps back to the top without animation; the returned task is not awaited.
            Scroll.ScrollToAsync(0, 0, false);
            // Rebuilds the container children in fixed order: background first, then the empty
            // message, the list and the loading indicator.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVRequests, new Point(5, 0));
            Container.Children.Add(AILoading, AILoadingLocation);
        }

        /// <summary>
        /// Clearing the selection right away keeps no row highlighted.
        /// </summary>
        private void LVRequests_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }



        /// <summary>
        /// Maps the tapped item back to its request and, unless busy, fetches several feature
        /// settings, the task details and any missing app or customer data with the indicator
        /// running. When everything arrived, it configures the shared sendRequest screen and
        /// replaces the host page's content with it; otherwise it reports a connection problem.
        /// </summary>
        private async void LVRequests_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            int index = ((RequestViewItem)(e.Item)).Index;
            Request request = RequestList[index];
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                ReturnStatus TaskReopenStatus = await Settings.CheckSettingAsync("TaskReopen");
                ReturnStatus ScanQRStatus = await Settings.CheckSettingAsync("ScanQR");
                TaskDetails TaskDetails = await Settings.GetTaskDetailsAsync(request.TaskRecordId);
                ReturnStatus AddAssetsSetting = await Settings.CheckSettingAsync("AddAssets");
                if (Settings.AppData == null)
                {
                    await Settings.LoadAppDataAsync();
                }
                if (Settings.CustomerData == null)
                {
                    await Settings.LoadCustomerDataAsync();
                }
                AILoading.IsRunning = false;
                // IsReady is restored before the remaining settings fetched below, so those calls
                // are not covered by the busy flag.
                IsReady = true;
                if (TaskDetails != null && Settings.AppData != null && Settings.CustomerData != null)
                {
                    Settings.sendRequest.TaskDetails = TaskDetails;
                    Settings.sendRequest.OutOfScope = await Settings.CheckSettingAsync("OutOfScope");
                    Settings.sendRequest.WorkingHours = await Settings.CheckSettingAsync("WorkingHours");
                    Settings.sendRequest.MaterialRequest = await Settings.CheckSettingAsync("MaterialRequest");
                    Settings.sendRequest.AvailabilityNoteSetting = await Settings.CheckSettingAsync("AvailabilityNote");
                    Settings.sendRequest.AddAssetsSetting = AddAssetsSetting;
                    Settings.sendRequest.ScanQRSetting = ScanQRStatus;
                    Settings.sendRequest.TaskReopenSetting = TaskReopenStatus;
                    Settings.sendRequest.TaskDetails = TaskDetails;
                    Settings.sendRequest.Request = request;
                    Settings.sendRequest.CurrentType = CurrentType;
                    home.Content = Settings.sendRequest.MainLayout;                        
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                }
            }
        }

        /// <summary>
        /// Back navigation is handed to the host page.
        /// </summary>
        private void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        /// <summary>
        /// Fetches one page for the current tab and filters. The cursor is the top of the tab's
        /// stack; a cursor under two minutes old, or IsCurrent passed as true, sends "Current"
        /// instead. Returns true when the server answered (even with no rows), false on a failed
        /// fetch or when already busy. On success with rows it pushes the last row's timestamp as
        /// the next cursor.
        /// </summary>
        public async Task<bool> LoadRequests(bool IsCurrent=false)
        {
            if (IsReady)
            {
                PageIndex = 0;
                Stack<DateTime> TimeStack = new Stack<DateTime>();
                switch (CurrentType)
                {
                    case "Pending": TimeStack = PendingTimeStack; break;
                    case "InProcess": TimeStack = InProcessTimeStack; break;
                    case "Completed": TimeStack = CompletedTimeStack; break;
                    case "Cancelled": TimeStack = CancelledTimeStack; break;
                }
                DateTime ModifiedDate = TimeStack.Peek();

                Settings.Message = "";
                IsReady = false;
                AILoading.IsRunning = true;
                LBNoStrories.IsVisible = false;
                List<Request> list = new List<Request>();
                if (ModifiedDate.AddMinutes(2)>DateTime.Now)
                {
                    IsCurrent = true;
                }
                // In scheduler mode the cursor is moved far into the future, which only matters
                // when it is sent rather than "Current"; there the date range is used instead.
                if (isScheduleShown)
                {
                    ModifiedDate = DateTime.Now.AddYears(500);
                }
                string TaskCategory = "";
                // After a category is picked its label's second span holds the chosen description,
                // which is sent trimmed.
                if (LBTaskCategory.FormattedText != null)
                {
                    TaskCategory = LBTaskCategory.FormattedText.Spans[1].Text.Trim();
                }
                // Dates: the search panel's From/To when TaskFilter is NotExist, otherwise
                // SelectedDate for both ends; outside scheduler mode a fixed past date fills both.
                list = await Settings.GetLastRequestsAsync(
                    IsCurrent ? "Current" : ModifiedDate.ToBinary().ToString(),
                    isScheduleShown? (TaskFilter == ReturnStatus.NotExist? DPFrom.Date:SelectedDate) : new DateTime(1993, 10, 1, 1, 1, 1),
                    isScheduleShown ? (TaskFilter == ReturnStatus.NotExist ? DPTo.Date: SelectedDate) : new DateTime(1993, 10, 1, 1, 1, 1),
                    IsPPM,
                    EDocNum.Text,SelectedProperty,SelectedUnit, TaskCategory, CurrentType);
                if (list != null)
                {
                    // Assigned through the screen kept on Settings, whose RequestList setter runs
                    // StartSearch to redraw.
                    Settings.requestScreen.RequestList = list;
                    if (list.Count == 0)
                    {
                        LBNoStrories.IsVisible = true;
                        LVRequests.IsVisible = false;
                        if (Container.Children.Contains(LVRequests))
                        {
                            Container.Children.Remove(LVRequests);
                        }
                        // A stack holding only the tab's start time means this was the first page,
                        // so "no … yet"; after paging it says "no more".
                        if (TimeStack.Count==1 || isScheduleShown)
                        {
                            LBNoStrories.Text = "There is no " + CurrentType + " Requests yet.";
                        }else
                        {
                            LBNoStrories.Text = "There is no more "+ CurrentType + " Requests.";
                        }
                        MainLayout.RowDefinitions[5].Height = MainLayout.RowDefinitions[6].Height  = 0;
                    }
                    else
                    {
                        if(!Container.Children.Contains(LVRequests))
                        {
                            Container.Children.Add(LVRequests,new Point(5,0));
                        }
                        LVRequests.IsVisible = true;
                        LBNoStrories.IsVisible = false;
                        if (isScheduleShown)
                        {
                            // Scheduler mode gets the whole result at once and pages it locally,
                            // so LOAD MORE appears only above 20 requests and the route planner is
                            // offered. Server paging always offers LOAD MORE after a non-empty
                            // page and hides the route planner.
                            if (list.Count <= 20)
                            {
                                MainLayout.RowDefinitions[5].Height = MainLayout.RowDefinitions[3].Height = 0;
                            }
                            else
                            {
                                MainLayout.RowDefinitions[5].Height = LBLoadMore.HeightRequest;
                                MainLayout.RowDefinitions[3].Height = 0;
                            }
                            MainLayout.RowDefinitions[6].Height = LBRoutePlanner.HeightRequest;
                        }
                        else
                        {
                            MainLayout.RowDefinitions[5].Height = LBLoadMore.HeightRequest;
                            MainLayout.RowDefinitions[6].Height = 0;
                        }
                        // The next cursor is the last request's CreatedOn, or its Date when
                        // CreatedOn is empty.
                        if(!String.IsNullOrEmpty(list[list.Count - 1].CreatedOn))
                        {
                            TimeStack.Push(DateTime.FromBinary(long.Parse(list[list.Count - 1].CreatedOn)));
                        }else
                        {
                            TimeStack.Push(DateTime.FromBinary(long.Parse(list[list.Count - 1].Date)));
                        }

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
            // Returns false without fetching while another fetch is running.
            return false;
        }
        /// <summary>
        /// Skips when the day equals SelectedDate (compared as formatted dates) or a fetch is
        /// running. It finds the weekday's column by testing whether the English day name contains
        /// each cell's abbreviation; Saturday is tested first, so the "TU" inside "SATURDAY" never
        /// wins. The strip then starts that many days earlier: a Wednesday gives j 4 and StartDate
        /// the Saturday before it.
        /// </summary>
        public void SelectDay(DateTime selectedDate)
        {
            if (SelectedDate.ToString("d-MMM-yyyy") != selectedDate.ToString("d-MMM-yyyy") && IsReady)
            {
                SelectedDate = selectedDate;
                DBDate.Date = selectedDate;
                DateTime datetime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day);
                String day = datetime.DayOfWeek.ToString();
                int j = 0;
                for (int i = 0; i < LBDaysList.Length; i++)
                {
                    if (day.ToUpper().Contains(LBDaysList[i].FormattedText.Spans[0].Text.ToUpper()))
                    {
                        j = i;
                        break;
                    }
                }
                datetime = datetime.AddDays(-1 * j);
                StartDate = new DateTime(datetime.Year, datetime.Month, datetime.Day);
                for (int i = 0; i < LBDaysList.Length; i++)
                {
                    // Today's cell gets its own highlight colour, and the selected cell's colour
                    // takes priority when both fall on the same cell.
                    if (datetime.ToString("d-MMM-yyyy") == DateTime.Now.Date.ToString("d-MMM-yyyy"))
                    {
                        LBDaysList[i].BackgroundColor = new Color(1, 1, 0.2);
                        if (i == j)
                        {
                            LBDaysList[i].BackgroundColor = Color.FromRgb(230, 255, 255);
                        }
                    }
                    else
                    {
                        LBDaysList[i].BackgroundColor = i == j ? Color.FromRgb(230, 255, 255) : Color.White;
                    }
                    // Only the day-of-month span is rewritten; the abbreviation span that the
                    // search above matches against stays unchanged.
                    LBDaysList[i].FormattedText.Spans[1].Text = "\n" + datetime.Day.ToString();
                    datetime = datetime.AddDays(1);
                }
                // The loop stepped one day past Friday, so one day is taken back for EndDate.
                datetime = datetime.AddDays(-1);
                EndDate = new DateTime(datetime.Year, datetime.Month, datetime.Day);
                if (selectData)
                {
                    LoadRequests();
                }
            }
        }

        /// <summary>
        /// Restores filter defaults: page 0, empty document number, category prompt, and property
        /// and unit cleared. A customer with exactly one property preselects it, and also its unit
        /// when there is only one unit. Settings.CustomerData and its property list are
        /// dereferenced, so they must be loaded before this runs.
        /// </summary>
        public void ResetScreen()
        {
            PageIndex = 0;
            EDocNum.Text = "";
            SelectedProperty = null;
            SelectedUnit = null;
            FormattedString s;
            LBTaskCategory.Text = "Select Task Category";
            LBTaskCategory.TextColor = Color.Black;
            if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count == 1)
            {
                s = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                LBProperty.FormattedText = s;
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.FormattedText = Settings.SetFormattedText("Unit No: ", Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                SelectedUnit = Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0];
            }else if(Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count > 1)
            {
                s = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                LBProperty.FormattedText = s;
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Color.Black;
            }else
            {

                LBProperty.Text = "Select Property";
                LBProperty.TextColor = Color.Black;
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Color.Black;
            }
        }
    }
}
