/*
 * Builds a Xamarin.Forms screen that lists employees' locations, filters them by name and opens a
 * map route to a tapped entry. The constructor calls InitializeComponents, which creates a header
 * bar with a back image, a search row with a Refresh label, and a scrollable container holding a
 * background image, an empty-state label, a list and an activity indicator. The constructor then
 * stacks these in a three-row grid. Assigning EmployeesLocationList leads to StartSearch, which
 * rebuilds the list view and the container's children. LoadEmployeesLocations fetches data through
 * Settings and is guarded by IsReady, and Refresh empties the list before reloading, guarded by
 * IsReady2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace norroRex
{
    public class EmployeesLocationScreen
    {
        int w;
        int h;
        public Grid MainLayout;
        Color MainColor = Settings.MainColor;
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        FFImageLoading.Forms.CachedImage ImgBack;
        HomePage home;
        CustomLabel LBTop;
        Color CustomLabelColor = Color.Black;
        ListView LVEmployeesLocations;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        AbsoluteLayout ALSearch;
        SearchBar SBSearch;
        public CustomLabel BTReferesh;
        Color ButtonColor = Settings.DarkColor;
        int ButtonHeight;
        int CustomLabelheight;
        int width;
        public List<EmployeesLocationViewItem> EmployeesLocationViewItemList { get; set; }
        private EmployeeLocation[] employeesLocationList;
        /// <summary>
        /// Each assignment goes through GetSearchItems, so the visible list is rebuilt from the new
        /// array with an empty search filter.
        /// </summary>
        public EmployeeLocation[] EmployeesLocationList 
        {
            get { return employeesLocationList; } 
            set 
            {
                employeesLocationList = value;
                GetSearchItems();

            } 
        }
        CustomLabel LBNoStrories;
        FFImageLoading.Forms.CachedImage ImgBackground;
        public ScrollView Scroll = new ScrollView();
        

        /// <summary>
        /// Set to false while LoadEmployeesLocations is awaiting data, so a second call during that
        /// time returns false at once.
        /// </summary>
        bool IsReady = true;

        ImageSource ImgSourceEdit = ImageSource.FromResource("norroRex.Images.edit.png");
        ImageSource ImgSourceDelete = ImageSource.FromResource("norroRex.Images.delete.png");

        /// <summary>
        /// Set to false while a Refresh tap is being handled, so further taps are ignored until it
        /// completes.
        /// </summary>
        bool IsReady2 = true;
        bool finished = true;

        public EmployeesLocationScreen(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor,
            };
            // This must run before the row definitions below, because they read
            // LBTop.HeightRequest and SBSearch.HeightRequest, which InitializeComponents sets.
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid()
            {
                RowSpacing = 5,
                ColumnSpacing = 0,
                BackgroundColor = Settings.MainColor
            };
            // With the sizes set in InitializeComponents, the rows are 43 (header label 23 + 20),
            // 45 (search bar) and the remaining space for the scroll view.
            MainLayout.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = LBTop.HeightRequest
                });
            MainLayout.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = SBSearch.HeightRequest
                });
            MainLayout.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            // The scroll view goes in row 2, the header bar in row 0 and the search row in row 1,
            // so only the container content scrolls.
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ALSearch, 0, 1);        
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            SBSearch.FontFamily = Settings.EnglishFontFamily;
        }

        void InitializeComponents()
        {
            
            double font = Settings.FontSize;
            ButtonHeight = 45;
            // Inner content width leaves a 10-pixel margin on each side; for w = 360 this gives
            // width = 340.
            width = w - 20;
            CustomLabelheight = 23;
            MenuBar = new AbsoluteLayout()
            {
                BackgroundColor = Settings.MainColor,
                WidthRequest = w
            };
            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = font + 2,
                Text = "Employee Location",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
            };
            // The back image is a square 10 pixels smaller than the 43-pixel header, and placing
            // it at (5,5) centres it vertically.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            double y = 0;


            ALSearch = new AbsoluteLayout
            {
                HeightRequest = ButtonHeight,
                WidthRequest = w
            };
            SBSearch = new SearchBar()
            {
                WidthRequest = (width - 10) / 4 * 3,
                HeightRequest = ButtonHeight,
                Text = "",
                Placeholder = "Search",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = font - 1,
                FontFamily = Settings.EnglishFontFamily,
                BackgroundColor = Color.White
            };
            ALSearch.Children.Add(SBSearch, new Point(5, 0));
            BTReferesh = new CustomLabel()
            {
                WidthRequest = SBSearch.WidthRequest / 3,
                HeightRequest = ButtonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Refresh",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin=new Thickness(0,0,0,0)
            };
            // Right-aligns Refresh with a 5-pixel gap; for w = 360 and a button width of 246 / 3 =
            // 82, x = 360 - 87 = 273.
            var point = new Point(w - (BTReferesh.WidthRequest + 5), 0);
            ALSearch.Children.Add(BTReferesh, point);
            y = 0;

            LBNoStrories = new CustomLabel()
            {
                WidthRequest = width + 10,
                FontSize = font,
                Text = "There is no Employees' Locations yet.",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
            };
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            y = 0;
            ImgBackground = new FFImageLoading.Forms.CachedImage()
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png"),
                Aspect = Aspect.Fill,               
                WidthRequest = w,
                HeightRequest = h - (LBTop.HeightRequest + SBSearch.HeightRequest+20),
                Opacity = 0.8
            };
            Container.Children.Add(ImgBackground, new Point(0, 0));
            // This first list stays hidden and uses rows of 4 * 23 + 10 = 102; StartSearch
            // replaces it with a list using rows of 2 * 23 + 10 = 56.
            LVEmployeesLocations = new ListView()
            {
                IsVisible = false,
                WidthRequest = width + 10,
                RowHeight = 4 * CustomLabelheight + 10,
                BackgroundColor = Color.Transparent
            };
            // The list width and row height are stored in Settings; StartSearch stores them again
            // for each replacement list.
            Settings.EmployeesLocationViewWidth = width + 10;
            Settings.EmployeesLocationViewHeight = LVEmployeesLocations.RowHeight;
            LVEmployeesLocations.Margin = new Thickness(0, 0, 0, 0);
            LVEmployeesLocations.ItemTemplate = new DataTemplate(typeof(EmployeesLocationView));
            Container.Children.Add(LVEmployeesLocations, new Point(5, y));


            SBSearch.TextChanged += SBSearch_TextChanged;
            SBSearch.SearchButtonPressed += SBSearch_SearchButtonPressed;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { ImgBackClick(); })
            });
            BTReferesh.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { BTRefereshClickAsync(); })
            });
            // The scroll handler shifts the indicator and the background by the scroll offset, so
            // they stay in view while the list scrolls.
            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator
            {
                WidthRequest = w,
                Color = Color.Blue,
                IsRunning = false
            };

            // h / 2 uses integer division; for h = 640, y = 320 - (43 + 60) = 217.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);


        }

        async Task BTRefereshClickAsync( )
        {
            if (IsReady2)
            {
                IsReady2 = false;
                AILoading.IsRunning = true;

                // Assigning an empty array through the setter clears the visible list before the
                // reload starts.
                Settings.employeesLocationScreen.EmployeesLocationList = new EmployeeLocation[0];
                // LoadEmployeesLocations also returns false when a load is already in progress, so
                // the connection message is set in that case too.
                if (await Settings.employeesLocationScreen.LoadEmployeesLocations(true) == false)
                {
                    Settings.Message = "Please check your internet connection";

                }

                AILoading.IsRunning = false;
                IsReady2 = true;
            }
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
            ImgBackground.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Does nothing unless the indicator is currently a child; otherwise it moves the indicator
        /// and the background to the end of the child list.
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
        void GetSearchItems()
        {
            // With an empty search text, the filter runs immediately. With any other text,
            // clearing the text raises TextChanged, and that handler runs StartSearch, so both
            // paths end in one unfiltered rebuild.
            if (SBSearch.Text == "" || SBSearch.Text == null)
            {
                StartSearch();
            }
            else
            {
                SBSearch.Text = "";

            }
        }



        private void SBSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            StartSearch();
        }

        private void SBSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartSearch();
        }

        /// <summary>
        /// Matching is a case-insensitive substring test done by upper-casing both sides, and an
        /// empty search matches every entry. For example, with FullNames Ann, Bob and Anna, the
        /// search "an" becomes "AN" and keeps Ann (Index 0) and Anna (Index 2).
        /// </summary>
        void StartSearch()
        {
            EmployeesLocationViewItemList = new List<EmployeesLocationViewItem>();
            for (int i = 0; i < EmployeesLocationList.Length; i++)
            {
                string searchText = (SBSearch.Text ?? "").ToUpper();
                if (EmployeesLocationList[i].FullName.ToUpper().Contains(searchText))
                {
                    // Index records the position in the full EmployeesLocationList, so the tap
                    // handler can find the right entry after filtering.
                    int index = i;
                    EmployeesLocationViewItemList.Add(new EmployeesLocationViewItem { UpdateTime = Settings.SetFormattedText("Updated On: ", EmployeesLocationList[i].ModifiedOn, Color.Blue, Color.Black), FullName = Settings.SetFormattedText("Name: ", EmployeesLocationList[i].FullName, Color.Blue, Color.Black), Index = index });
                }
            }

            Settings.EmployeesLocationViewItems =new List<EmployeesLocationView>();


            // Each search discards the old list view and creates a new one, so the tap and select
            // handlers are attached to every new instance.
            Container.Children.Remove(LVEmployeesLocations);
            double y = 0;

            LVEmployeesLocations = new ListView()
            {
                WidthRequest = width + 10,
                RowHeight = 2 * CustomLabelheight + 10,

                SeparatorColor = Color.Black,
                BackgroundColor = Color.Transparent
            };
            Settings.EmployeesLocationViewWidth = width + 10;
            Settings.EmployeesLocationViewHeight = LVEmployeesLocations.RowHeight;
            LVEmployeesLocations.Margin = new Thickness(0, 0, 0, 0);
            LVEmployeesLocations.ItemTemplate = new DataTemplate(typeof(EmployeesLocationView));
            Container.Children.Add(LVEmployeesLocations, new Point(5, y));

            LVEmployeesLocations.ItemTapped += LVEmployeesLocations_ItemTapped;
            LVEmployeesLocations.ItemSelected += LVEmployeesLocations_ItemSelected;

            RedrawAILoading();
            LVEmployeesLocations.ItemsSource = EmployeesLocationViewItemList;
            AILoading.TranslationY = 0;
            Scroll.ScrollToAsync(0, 0, false);
            // Rebuilds the children in a fixed order: background first, then the empty-state
            // label, the list and the activity indicator last, so later items are drawn over
            // earlier ones.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVEmployeesLocations, new Point(5, 0));

            Container.Children.Add(AILoading, AILoadingLocation);

        }

        private void LVEmployeesLocations_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps tapped rows from staying highlighted. Setting it to
            // null raises ItemSelected again, and that second call just sets null once more.
            LVEmployeesLocations.SelectedItem = null;
        }
        private void LVEmployeesLocations_ItemTapped(object sender, ItemTappedEventArgs e)
        {
           
            int index = ((EmployeesLocationViewItem)(e.Item)).Index;
            // The full array is indexed with the item's stored Index, not its position in the
            // filtered list.
            EmployeeLocation item = EmployeesLocationList[index];
            string url = "", query;
            // Builds a route query from the user's location to the employee's coordinates, with X
            // written before Y.
            query = "saddr=Your location&daddr=" + item.X + "," + item.Y;

            // The single positional action is the iOS argument of Device.OnPlatform, so the space
            // becomes '+' only on iOS.
            Device.OnPlatform(
                () => { query = query.Replace("Your ", "Your+"); });
            // Both platforms use the same URL format. On any other platform url stays empty, and
            // new Uri("") throws; the catch below absorbs that exception and the exception from a
            // failed open.
            Device.OnPlatform(
                iOS: () =>
                {
                    url = string.Format("http://maps.google.com/maps?{0}", query);
                },
                Android: () =>
                {
                    url = string.Format("http://maps.google.com/maps?{0}", query);
                }
            );
            try
            {
                
                Device.OpenUri(new Uri(url));
            }
            catch (Exception)
            {
                
            }

        }
        

        void ImgBackClick()
        {
            // Back navigation is handed to the hosting HomePage.
            home.SendBackButtonPressed();

        }

        /// <summary>
        /// Returns true when the fetch yields an array, even an empty one. It returns false when
        /// the fetch yields null or when a load is already running, and in that case nothing else
        /// changes.
        /// </summary>
        public async Task<bool> LoadEmployeesLocations(bool IsCurrent = false)
        {
            if (IsReady)
            {
                Settings.Message = "";
                IsReady = false;
                AILoading.IsRunning = true;
                LBNoStrories.IsVisible = false;
                EmployeeLocation[] Locations = new EmployeeLocation[0];

                // A null result is treated as a connection failure.
                Locations = await Settings.GetEmployeesLocationsAsync();
                if (Locations != null)
                {
                    // This assignment runs StartSearch through the setter, which recreates and
                    // re-adds the list view. The branches below then remove it or keep it
                    // depending on whether any entries came back.
                    Settings.employeesLocationScreen.EmployeesLocationList = Locations;
                    if (Locations.Length == 0)
                    {
                        LBNoStrories.IsVisible = true;
                        LVEmployeesLocations.IsVisible = false;
                        // The list view was just re-added by StartSearch, so it is removed here to
                        // leave only the empty-state message visible.
                        if (Container.Children.Contains(LVEmployeesLocations))
                        {
                            Container.Children.Remove(LVEmployeesLocations);
                        }
                       
                        LBNoStrories.Text = "There is no Employees' Locations yet.";
                    }
                    else
                    {
                       
                        // A list view removed by an earlier empty load is restored before being
                        // shown.
                        if (!Container.Children.Contains(LVEmployeesLocations))
                        {
                            Container.Children.Add(LVEmployeesLocations, new Point(5, 0));
                        }
                        LVEmployeesLocations.IsVisible = true;
                        LBNoStrories.IsVisible = false;
                    }
                    // The guard flag and the spinner are reset on both the success and the failure
                    // path before returning, so a later load can run.
                    IsReady = true;
                    AILoading.IsRunning = false;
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
            else
            {
                return false;
            }

        }
    }
}
