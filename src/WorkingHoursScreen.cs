/*
 * Shows the working-hours records for one Request as a scrolling list under a fixed header and an
 * "Add Working Hours" bar. LoadWorkingHourss posts the request to the web service, deserializes
 * the reply and assigns it to Settings.workingHoursScreen.WorkingHoursResult. That setter shows
 * the add bar only for technicians, then sets WorkingHoursList, whose setter rebuilds the list
 * view. Tapping a row or the add bar sets up the shared Settings.updateWorkingHours screen with an
 * operation, the Request and the record, then swaps it into the home page's content. The IsReady
 * flag is shared by loading and the add path, so only one of them runs at a time. Request must be
 * set before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Microcharts;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;
using AsNum.XFControls;
using System.Xml.Linq;

namespace norroRex
{
    public class WorkingHoursScreen
    {
        /// <summary>
        /// Screen size from the constructor; everything in InitializeComponents is sized from
        /// these.
        /// </summary>
        private int w,h;
        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();
        Color MainColor  = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        AbsoluteLayout Container, MenuBar;
        CachedImage ImgBack;
        HomePage home;
        CustomLabel LBTop;
        ListView LVWorkingHourss;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        AbsoluteLayout ALSearch;
        CustomLabel BTAddWorkingHours;
        /// <summary>
        /// Fixed at 45 and 23 in InitializeComponents; the header, button bar and list row heights
        /// are derived from them.
        /// </summary>
        int ButtonHeight, CustomLabelheight;
        /// <summary>
        /// Content width, w - 20; the list and empty-state label use width + 10.
        /// </summary>
        int width;
        /// <summary>
        /// Set to false while a network load runs; LoadWorkingHourss and the add handler do nothing
        /// while it is false, so taps cannot start overlapping requests.
        /// </summary>
        bool IsReady = true;
        Timer t;
        CustomLabel LBNoStrories;
        bool finished = true;
        CachedImage ImgBackground;
        WorkingHoursResult workingHoursResult;
        /// <summary>
        /// Display items built from WorkingHoursList, rebuilt from scratch by every StartSearch.
        /// </summary>
        public List<WorkingHoursViewItem> WorkingHoursViewItemList { get; set; }
        Point BTAddServiceLocation;
        List<WorkingHoursItem> workingHoursList;
        public WorkingHoursResult WorkingHoursResult
        {
            get { return workingHoursResult; }
            // Row 1 of MainLayout holds the add bar. Technicians get its full height, and every
            // other role gets 0, which hides the add button. This needs the constructor to have
            // finished, since it indexes MainLayout.RowDefinitions.
            set {
                workingHoursResult = value;                
                if (Settings.cash.user.UserRole == "Technician")                
                    MainLayout.RowDefinitions[1].Height = ALSearch.HeightRequest;
                else                
                    MainLayout.RowDefinitions[1].Height = 0;
                   
                
                // Going through the WorkingHoursList property rather than the field triggers the
                // list rebuild.
                WorkingHoursList = value.WorkingHoursItems;
            }
        }
        public List<WorkingHoursItem> WorkingHoursList
        {
            get { return workingHoursList; }
            // Every assignment, even of the same list, rebuilds the whole list view.
            set {
                workingHoursList = value;
                GetSearchItems();
            }
        }
        public Request Request { get; set; }
        /// <summary>
        /// InitializeComponents must run before the grid is built, because the row heights read
        /// LBTop and ALSearch. Container gets no height request, so it grows with its content
        /// inside the ScrollView.
        /// </summary>
        public WorkingHoursScreen(int w, int h,HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;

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
                BackgroundColor = Settings.MainColor
            };

            // With CustomLabelheight = 23 and ButtonHeight = 45, the rows are 43 for the header,
            // 45 for the add bar, and the rest of the height for the scrolling list.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALSearch.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            MainLayout.Margin = new Thickness(0, 0, 0, 0);               
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);            
            MainLayout.Children.Add(ALSearch, 0, 1);

            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
        }
        void InitializeComponents()
        {
            double fontSize;
            ButtonHeight = 45;
            // With w = 360, width is 340, so the add button is 170 wide.
            width = w - 20;
            CustomLabelheight = 23;
            fontSize = Settings.FontSize;
            MenuBar = new AbsoluteLayout
            {
                BackgroundColor = Settings.MainColor,
                WidthRequest = w
            };
              
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "Working Hours",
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
            // Back icon is 43 - 10 = 33 square at (5, 5), leaving a 5-unit margin above and below
            // inside the 43-high header.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            double top = 0;            
             
            ALSearch = new AbsoluteLayout {
                HeightRequest = ButtonHeight,
                WidthRequest = w
            };

            BTAddWorkingHours = new CustomLabel
            {
                WidthRequest = width / 2,
                HeightRequest = ButtonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Add Working Hours",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Centres the button: with w = 360 and a 170-wide button, x = (360 - 170) / 2 = 95.
            BTAddServiceLocation = new Point((w - BTAddWorkingHours.WidthRequest) / 2, 0);
            ALSearch.Children.Add(BTAddWorkingHours, BTAddServiceLocation);

            top = 0;            
            LBNoStrories = new CustomLabel
            {
                WidthRequest = width + 10,
                FontSize = fontSize,
                Text = "There is no Working Hours added  yet.",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };
            Container.Children.Add(LBNoStrories, new Point(5, 5));

            top = 0;            
            ImgBackground = new CachedImage
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png"),
                WidthRequest = w,                
                HeightRequest= h - (LBTop.HeightRequest + BTAddWorkingHours.HeightRequest + 20),
                Aspect = Aspect.Fill,
                Opacity = 0.8
            };
            Container.Children.Add(ImgBackground, new Point(0, 0));

            LVWorkingHourss = new ListView {
                IsVisible = false,
                WidthRequest = width + 10,
                RowHeight = 6 * CustomLabelheight+10,
                BackgroundColor = Color.Transparent
            };             
            // Row size is recorded in shared Settings alongside the template; StartSearch repeats
            // this with the same values when it rebuilds the list.
            Settings.WorkingHoursViewWidth = width + 10;
            Settings.WorkingHoursViewHeight = LVWorkingHourss.RowHeight;
            LVWorkingHourss.Margin = new Thickness(0, 0, 0, 0);
            LVWorkingHourss.ItemTemplate = new DataTemplate(typeof(WorkingHoursView));
            Container.Children.Add(LVWorkingHourss, new Point(5 , top));

            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    ImgBackClick();
                })
            });

            BTAddWorkingHours.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    // The returned task is not awaited, so the tap handler returns at once while
                    // any data loading continues.
                    BTAddWorkingHoursClickAsync();
                })
            });

            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator
            {
                Color = Color.Blue,
                IsRunning = false,
                WidthRequest = w
            };
            // Spinner spans the full width and is placed vertically from the screen size: with h =
            // 640, y = 320 - (43 + 60) = 217.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }
        /// <summary>
        /// If app data is already loaded, it opens the update screen in Add mode at once. Otherwise
        /// it loads app data once under the IsReady guard, then opens the screen if loading
        /// succeeded, or sets a connection message.
        /// </summary>
        async Task BTAddWorkingHoursClickAsync()
        {
            if (Settings.AppData != null)
            {
                Settings.updateWorkingHours.Operation = "Add";
                Settings.updateWorkingHours.Request = Request;
                home.Content = Settings.updateWorkingHours.MainLayout;
            }
            else
            if (IsReady)
            {
                // Blocks repeat taps and LoadWorkingHourss while app data loads; only IsRunning is
                // set here, not IsVisible.
                IsReady= false;
                AILoading.IsRunning = true;
                await Settings.LoadAppDataAsync();
                AILoading.IsRunning = false;
                IsReady = true;
                // As in the branch above, the update screen gets the Request too.
                if (Settings.AppData != null)
                {
                    Settings.updateWorkingHours.Operation = "Add";
                    Settings.updateWorkingHours.Request = Request;
                    home.Content = Settings.updateWorkingHours.MainLayout;
                }
                else
                    Settings.Message = "Please check your internet connection";
            }
        }
        void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Moves the spinner and background down by the scroll offset so they stay fixed in the
            // viewport while the list scrolls; at ScrollY = 200 both shift 200 down.
            AILoading.TranslationY = e.ScrollY;
            ImgBackground.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Moves the spinner and background to the end of Container's children at their usual
        /// positions, but only if the spinner is already a child.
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
            StartSearch();
        }
        /// <summary>
        /// Builds one display item per record with its index, then replaces the ListView with a new
        /// one and rebuilds Container's children in a fixed draw order: background, empty-state
        /// label, list, spinner. The scroll position and the spinner's offset are reset because the
        /// new list starts at the top.
        /// </summary>
        void StartSearch()
        {
            WorkingHoursViewItemList = new List<WorkingHoursViewItem>();
            double top;
            for (int i = 0; i < WorkingHoursList.Count; i++)
            {
                // The position in WorkingHoursList is kept as Index so a tapped row can be mapped
                // back to its source record.
                var id = i;
                var Technician = Settings.SetFormattedText("Technician: ", WorkingHoursList[i].Technician, Color.Blue, Color.Black);
                var Date = Settings.SetFormattedText("Date: ", WorkingHoursList[i].Date, Color.Blue, Color.Black);
                var TimeIn = Settings.SetFormattedText("Time In: ", WorkingHoursList[i].TimeIn, Color.Blue, Color.Black);
                var TimeOut = Settings.SetFormattedText("Time Out: ", WorkingHoursList[i].TimeOut, Color.Blue, Color.Black);
                var WorkingHours = Settings.SetFormattedText("Working Hours: ", WorkingHoursList[i].WorkingHours, Color.Blue, Color.Black);
                // Status colour: "Rejected" red, "Approved" green, "Pending" and any other value
                // black. These are exact, case-sensitive comparisons.
                var color = Color.Black;
                if (WorkingHoursList[i].Status == "Pending") color = Color.Black;
                if (WorkingHoursList[i].Status == "Rejected") color = Color.Red;
                if (WorkingHoursList[i].Status == "Approved") color = Color.Green;
                var Status = Settings.SetFormattedText("Status: ", WorkingHoursList[i].Status, Color.Blue, color);

                 WorkingHoursViewItemList.Add(new WorkingHoursViewItem
                 {
                     Technician = Technician,
                     Date = Date,
                     TimeIn = TimeIn,
                     TimeOut = TimeOut,
                     WorkingHours = WorkingHours,
                     Status = Status,                      
                     Index= id                      
                 });
            }             
            // A fresh ListView is created on each rebuild; its tap and selection handlers are
            // attached at the end of this method, so each instance is subscribed once.
            Container.Children.Remove(LVWorkingHourss);
            top = 0;            
            LVWorkingHourss = new ListView
            {
                WidthRequest = width + 10,
                RowHeight = 6 * CustomLabelheight + 10,
                SeparatorColor = Xamarin.Forms.Color.Black,
                BackgroundColor = Color.Transparent
            };
            Settings.WorkingHoursViewWidth = width + 10;
            Settings.WorkingHoursViewHeight = LVWorkingHourss.RowHeight;
            LVWorkingHourss.Margin = new Thickness(0, 0, 0, 0);
            LVWorkingHourss.ItemTemplate = new DataTemplate(typeof(WorkingHoursView));
            Container.Children.Add(LVWorkingHourss, new Point(5 , top));
            RedrawAILoading();
            LVWorkingHourss.ItemsSource = WorkingHoursViewItemList;
            // Matches the scroll reset below: ScrollY returns to 0, so the offset added in
            // Scroll_Scrolled is cleared too. ScrollToAsync is not awaited and does not animate.
            AILoading.TranslationY = 0;
            Scroll.ScrollToAsync(0, 0,false);
            // Clearing and re-adding sets the draw order explicitly, so the spinner ends up above
            // the list and the background below everything.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            // The empty-state label shows only when there are no records; the list is added after
            // it, so it draws over the label's spot.
            LBNoStrories.IsVisible = WorkingHoursList.Count == 0;
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVWorkingHourss, new Point(5, 0));
            Container.Children.Add(AILoading, AILoadingLocation);
            LVWorkingHourss.ItemTapped += LVWorkingHourss_ItemTapped;
            LVWorkingHourss.ItemSelected += LVWorkingHourss_ItemSelected;
        }
        /// <summary>
        /// Clearing the selection stops the tapped row from staying highlighted and lets the same
        /// row be tapped again.
        /// </summary>
        void LVWorkingHourss_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;            
        }        
        /// <summary>
        /// Technicians get Edit for records whose Status starts with "Pending" and View otherwise;
        /// every other role gets Edit. For technicians Status must be non-null, since StartsWith is
        /// called on it. The screen is then shown through Settings.homePage rather than the home
        /// field.
        /// </summary>
        async void LVWorkingHourss_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            int fieldIndex = ((WorkingHoursViewItem)e.Item).Index;
            var workingHours = WorkingHoursList[fieldIndex];
            if((Settings.cash.user.UserRole == "Technician") &&(workingHours.Status.StartsWith("Pending")) )
                Settings.updateWorkingHours.Operation = "Edit";
            else
            if ((Settings.cash.user.UserRole == "Technician") && (!workingHours.Status.StartsWith("Pending")))
                Settings.updateWorkingHours.Operation = "View";
            else
            if(Settings.cash.user.UserRole != "Technician" )
                Settings.updateWorkingHours.Operation ="Edit";
            Settings.updateWorkingHours.Request = Request;
            Settings.updateWorkingHours.WorkingHours = workingHours;
            Settings.homePage.Content = Settings.updateWorkingHours.MainLayout;             
        }
        /// <summary>
        /// Returns false at once if a load or the add path is running. Otherwise it posts the
        /// GetWorkingHours parameters as JSON in a form field named "Content". Each exit path
        /// resets IsReady and hides the spinner before returning.
        /// </summary>
        public async Task<bool> LoadWorkingHourss()
        {
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = AILoading.IsVisible = true;                
                try
                { 
                    var Parameters = JsonConvert.SerializeObject(new GetWorkingHours
                    {
                        AppKey = Settings.AppKey,                         
                        TaskCode = Request.TaskCode,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName, 
                        UserName = Settings.cash.user.UserName,
                        UserType = Settings.cash.user.UserType 
                    });
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("Content", Parameters)
                    });

                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetWorkingHours"),content);
                    // A non-success HTTP status throws here and is reported through the catch as a
                    // connection problem.
                    response.EnsureSuccessStatusCode();  
                    string json = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    // The service signals failure with the literal text "false" instead of an
                    // error status.
                    if (json == "false")
                    {
                        Settings.Message = "An error occurred please try again later";
                        IsReady = true;
                        AILoading.IsRunning = AILoading.IsVisible = false;
                        return false;
                    }
                    var result = JsonConvert.DeserializeObject<WorkingHoursResult>(json);
                    // The result goes to the shared Settings.workingHoursScreen instance, whose
                    // setter rebuilds the list. A null result throws inside that setter and ends
                    // in the catch below.
                    Settings.workingHoursScreen.WorkingHoursResult = result;                    
                    IsReady = true;
                    AILoading.IsRunning = AILoading.IsVisible = false;
                    return true;
                }
                catch
                {
                    Settings.Message = "Please check your internet connection.";
                    IsReady = true;
                    AILoading.IsRunning = AILoading.IsVisible = false;
                    return false;
                }                 
            }
            return false;
        }
        /// <summary>
        /// Back navigation is delegated to the HomePage passed to the constructor.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }        
    }    
}
