/*
 * Builds a Xamarin.Forms screen that lists the material requests of one Request and lets the user
 * add a new one or open an existing one. The constructor calls InitializeComponents to create the
 * controls, then places them in a three-row Grid: a fixed title bar, a fixed add button and a
 * scrolling list. LoadMaterials posts the request's TaskRecordId to the web service, deserializes
 * the reply and assigns it to Settings.materialScreen.MaterialList, whose setter rebuilds the rows
 * through StartSearch. Tapping a row or the add button first reads three server settings that show
 * or hide fields on the shared Settings.updateMaterial screen, then sets its Operation and swaps
 * the page content to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace norroRex
{
    public class MaterialScreen
    {
        /// <summary>
        /// Screen width and height as passed to the constructor; every size and position below is
        /// derived from them.
        /// </summary>
        int w;
        int h;

        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();

        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;

        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        FFImageLoading.Forms.CachedImage ImgBack;
        HomePage home;
        CustomLabel LBTop;

        ListView LVMaterials;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        FFImageLoading.Forms.CachedImage ImgBackground;
        AbsoluteLayout ALSearch;
        CustomLabel BTAddMaterial;
        Point BTAddServiceLocation;
        int ButtonHeight;
        int CustomLabelheight;
        /// <summary>
        /// Set in InitializeComponents to w minus 20, so with w = 400 it is 380 and the list is 390
        /// wide.
        /// </summary>
        int width;
        System.Threading.Timer t;
        CustomLabel LBNoStrories;

        public List<MaterialViewItem> MaterialViewItemList { get; set; }
        List<RequestedItem> materialList;
        /// <summary>
        /// Assigning this property has a side effect: the setter rebuilds the view items and the
        /// ListView at once. The list must not be null, since StartSearch reads its Count.
        /// </summary>
        public List<RequestedItem> MaterialList { 
            get 
            {
                return materialList;
            }
            set 
            {
                materialList = value;
                GetSearchItems();
            }
        }
        public Request Request { get; set; }

        /// <summary>
        /// Busy flag shared by LoadMaterials and BTAddMaterialClickAsync. Each clears it before
        /// awaiting a network load and sets it again afterwards, so a call made while a load is
        /// running skips the load.
        /// </summary>
        bool IsReady = true;
        bool finished = true;
        public MaterialScreen(int w, int h, HomePage home)
        {
            home.BackgroundColor = this.CustomLabelColor;
            this.home = home;
             
            this.w = w;
            this.h = h;

            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor
            };

            // Must run before the rows are defined, because the row heights read LBTop and
            // ALSearch, which are created there.
            InitializeComponents();

            
            Scroll.Content = Container;
            

            MainLayout = new Grid()
            {
                RowSpacing = 5,
                ColumnSpacing = 0,
                BackgroundColor = Settings.MainColor
            };

            // Gives a 43-high title row (CustomLabelheight 23 + 20) and a 45-high button row; the
            // third row has no height set and takes the remaining space.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition {Height = ALSearch.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { });

            MainLayout.Margin = new Thickness(0, 0, 0, 0);

            // Only the third row scrolls, so the title bar and the add button stay in place above
            // the list.
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ALSearch, 0, 1);

            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
        }

        void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            ButtonHeight = 45;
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
                FontSize = FontSize + 2,
                Text = "Material Requests",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            MenuBar.Children.Add(LBTop, new Point(0, 0));

            // The icon is 10 smaller than the 43-high title bar, and at (5, 5) it leaves a 5
            // margin above and below (5 + 33 + 5 = 43).
            ImgBack = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
                WidthRequest = LBTop.HeightRequest - 10,
                HeightRequest = LBTop.HeightRequest - 10
            };

            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            double y = 0;

            ALSearch = new AbsoluteLayout()
            {
                HeightRequest = ButtonHeight,
                WidthRequest = w,
            };

            BTAddMaterial = new CustomLabel()
            {
                WidthRequest = width / 2,
                HeightRequest = ButtonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor, 
                FontSize = FontSize,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Add Material Request",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Centers the button horizontally: with w = 400 and width = 380 the button is 190
            // wide, so x = (400 - 190) / 2 = 105.
            BTAddServiceLocation = new Point((w - BTAddMaterial.WidthRequest) / 2, 0);
           
            ALSearch.Children.Add(BTAddMaterial, BTAddServiceLocation);
             
            #region search list

            y = 0;
            // Hidden here; StartSearch shows it only when MaterialList is empty.
            LBNoStrories = new CustomLabel()
            {
                WidthRequest = width + 10,
                FontSize = FontSize,
                Text = "There is no material requests  yet.",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };
            Container.Children.Add(LBNoStrories, new Point(5, 5));


            y = 0;
            // Sized to the space below the two fixed rows: for h = 800 that is 800 - (43 + 45 +
            // 20) = 692.
            ImgBackground = new FFImageLoading.Forms.CachedImage()
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png"),
                Aspect = Aspect.AspectFill,
                WidthRequest = w,
                HeightRequest = h - (LBTop.HeightRequest + BTAddMaterial.HeightRequest + 20),
                Opacity = 0.8
            };

            Container.Children.Add(ImgBackground, new Point(0, 0));

            // A hidden placeholder list. StartSearch removes it and adds a new ListView each time
            // the data changes.
            LVMaterials = new ListView()
            {
                IsVisible = false,
                WidthRequest = width + 10,
                RowHeight = 6 * CustomLabelheight + 10,
                BackgroundColor = Color.Transparent

            };
            // Also writes the cell size to the shared Settings, and StartSearch writes it again
            // whenever it builds a new list.
            Settings.MaterialViewWidth = width + 10;
            Settings.MaterialViewHeight = LVMaterials.RowHeight;

            LVMaterials.Margin = new Thickness(0, 0, 0, 0);
            LVMaterials.ItemTemplate = new DataTemplate(typeof(MaterialView));

            Container.Children.Add(LVMaterials, new Point(5, y));           
            #endregion

            #region Tappes


            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ImgBackClick())
            });
     
            // The command starts the async handler and does not await the returned task.
            BTAddMaterial.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { BTAddMaterialClickAsync(); })
            });

            Scroll.Scrolled += Scroll_Scrolled;
            #endregion

            AILoading = new ActivityIndicator()
            {
                WidthRequest = w,
                Color = Color.Blue,
                IsRunning = false,
            };

            // Places the spinner above the middle of the container: for h = 800, y = 400 - (43 +
            // 60) = 297.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }

        /// <summary>
        /// Shows RequestType only when the server setting is on and the user role is "Contractor";
        /// CostCenter and ItemPrice follow their settings alone. If AppData is already loaded, it
        /// opens the update screen in "Add" mode at once. Otherwise it loads AppData once under the
        /// IsReady guard and then opens the screen, or sets a connection message if AppData is
        /// still null.
        /// </summary>
        private async Task BTAddMaterialClickAsync()
        {
            ReturnStatus RSRequestType = await Settings.CheckSettingAsync("RequestType");

            Settings.updateMaterial.ALRequestType.IsVisible = (RSRequestType == ReturnStatus.True && Settings.cash.user.UserRole == "Contractor");


            ReturnStatus RSCostCenter = await Settings.CheckSettingAsync("CostCenter");
            Settings.updateMaterial.ALCostCenter4.IsVisible = Settings.updateMaterial.ALCostCenter5.IsVisible = RSCostCenter == ReturnStatus.True;


            ReturnStatus RSItemPrice = await Settings.CheckSettingAsync("ItemPrice");
            Settings.updateMaterial.LBItemPrice.IsVisible = RSItemPrice == ReturnStatus.True;

            if (Settings.AppData != null)
            {
                Settings.updateMaterial.Operation = "Add";
                Settings.updateMaterial.Request = Request;
                home.Content = Settings.updateMaterial.MainLayout;
                return;
            }

            // While another load is running, the tap does nothing beyond the visibility updates
            // above.
            if (IsReady == true)
            {
                IsReady = false;

                AILoading.IsRunning = true;
                await Settings.LoadAppDataAsync();
                AILoading.IsRunning = false;
                IsReady = true;

                if (Settings.AppData != null)
                {
                    Settings.updateMaterial.Operation = "Add";
                    Settings.updateMaterial.Request = Request;
                    home.Content = Settings.updateMaterial.MainLayout;
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                }

            }
        }

        /// <summary>
        /// Offsets the spinner and the background by the scroll distance, so they stay in place on
        /// screen while the list moves beneath them.
        /// </summary>
        void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
            ImgBackground.TranslationY = e.ScrollY;
        }

        /// <summary>
        /// Acts only if the spinner is already a child. Removing and re-adding the spinner and the
        /// background moves both to the end of the child list, at their original positions.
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
         

        #region Search

        void GetSearchItems()
        {
            StartSearch();
        }

        /// <summary>
        /// Builds one MaterialViewItem per RequestedItem and stores its list position in Index, so
        /// the tap handler can map a row back to MaterialList.
        /// </summary>
        void StartSearch()
        { 
            MaterialViewItemList = new List<MaterialViewItem>();
            for (int i = 0; i < MaterialList.Count; i++)
            {
                int index = i;

                FormattedString itemname = Settings.SetFormattedText("Item Name: ", MaterialList[i].ItemName, Color.Blue, Color.Black);
                FormattedString service = Settings.SetFormattedText("Service: ", MaterialList[i].Service, Color.Blue, Color.Black);
                FormattedString quantity = Settings.SetFormattedText("Quantity: ", MaterialList[i].Quantity, Color.Blue, Color.Black);
                FormattedString createdby = Settings.SetFormattedText("Created by: ", MaterialList[i].CreatedBy, Color.Blue, Color.Black);
                FormattedString date = Settings.SetFormattedText("Date: ", MaterialList[i].CreatedOn, Color.Blue, Color.Black);

                // Status text defaults to black; only the exact, case-sensitive values "Orange",
                // "Red" and "Green" change it, and any other value stays black.
                Color color = Color.Black;

                if (MaterialList[i].StatusColor == "Orange")
                {
                    color = Color.Orange;
                }
                if (MaterialList[i].StatusColor == "Red")
                {
                    color = Color.Red;
                }
                if (MaterialList[i].StatusColor == "Green")
                {
                    color = Color.Green;
                }
                FormattedString status = Settings.SetFormattedText("Status: ", MaterialList[i].Status, Color.Blue, color);

                this.MaterialViewItemList.Add(new MaterialViewItem()
                {
                    ItemName = itemname,
                    Service = service,
                    Quantity = quantity,
                    CreatedBy = createdby,
                    Date = date,
                    Status = status,
                    Index = index
                });
            }

            // A fresh ListView is created on every rebuild, so the tap and select handlers below
            // are attached to that new instance only.
            Container.Children.Remove(LVMaterials);
            double y = 0;
            LVMaterials = new ListView()
            {
                WidthRequest = width + 10,
                RowHeight = 6* CustomLabelheight + 10,
                SeparatorColor = Color.Black,
                BackgroundColor = Color.Transparent
            };
            Settings.MaterialViewWidth = width + 10;
            Settings.MaterialViewHeight = LVMaterials.RowHeight;

            LVMaterials.Margin = new Thickness(0, 0, 0, 0);
            LVMaterials.ItemTemplate = new DataTemplate(typeof(MaterialView));


            Container.Children.Add(LVMaterials, new Point(5, y));

            RedrawAILoading();
            LVMaterials.ItemsSource = MaterialViewItemList;

            AILoading.TranslationY = 0;
            // Returns the scroll to the top without awaiting, to match the spinner offset reset on
            // the line above.
            Scroll.ScrollToAsync(0, 0, false);

            // Clearing and re-adding sets the final drawing order: background at the bottom, then
            // the empty-list label, the list, and the spinner on top. This replaces the adds made
            // earlier in this method.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            LBNoStrories.IsVisible = MaterialList.Count == 0;
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVMaterials, new Point(5, 0));
            Container.Children.Add(AILoading, AILoadingLocation);

            this.LVMaterials.ItemTapped += LVMaterials_ItemTapped;
            this.LVMaterials.ItemSelected += LVMaterials_ItemSelected;
        }

        /// <summary>
        /// Clears the selection so the row is not left highlighted and can be tapped again. The
        /// resulting second ItemSelected event, with a null item, just sets null again.
        /// </summary>
        void LVMaterials_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Finds the tapped item through its stored Index, applies the same three field-visibility
        /// settings as the add button, then chooses the mode. "Edit" is chosen only when the status
        /// starts with "Pending for supervisor approval" and the user is a "Contractor" or is named
        /// in CreatedBy; any other status or user gets "View". For example, a pending item opened
        /// by its creator opens in Edit, while an "Approved" item always opens in View.
        /// </summary>
        async void LVMaterials_ItemTapped(object sender, ItemTappedEventArgs e)
        {
             
            int index = (e.Item as MaterialViewItem).Index;
            RequestedItem Material = this.MaterialList[index];


            ReturnStatus RSRequestType = await Settings.CheckSettingAsync("RequestType");

            Settings.updateMaterial.ALRequestType.IsVisible = (RSRequestType == ReturnStatus.True && Settings.cash.user.UserRole == "Contractor");


            ReturnStatus RSCostCenter = await Settings.CheckSettingAsync("CostCenter");
            Settings.updateMaterial.ALCostCenter4.IsVisible = Settings.updateMaterial.ALCostCenter5.IsVisible = RSCostCenter == ReturnStatus.True;


            ReturnStatus RSItemPrice = await Settings.CheckSettingAsync("ItemPrice");
            Settings.updateMaterial.LBItemPrice.IsVisible = RSItemPrice == ReturnStatus.True;


            if (Material.Status.StartsWith("Pending for supervisor approval"))
            {
                if (Settings.cash.user.UserRole == "Contractor" || Settings.cash.user.UserName==Material.CreatedBy)
                {
                    Settings.updateMaterial.Operation = "Edit";
                }
                else
                {
                    Settings.updateMaterial.Operation = "View";
                }

            }
            else
            {
                Settings.updateMaterial.Operation = "View";
            }

            // Passes both the parent request and the chosen item, then shows the update screen
            // through Settings.homePage rather than the home field.
            Settings.updateMaterial.Request = this.Request;
            Settings.updateMaterial.Material = Material;

            Settings.homePage.Content = Settings.updateMaterial.MainLayout;
        }
        #endregion


        /// <summary>
        /// Returns true only when the service answered and its reply was parsed and applied. It
        /// returns false without a message if a load is already running. It also returns false,
        /// setting a message, when the service replies "false" or when any exception is thrown.
        /// Every path that started a load resets IsReady and hides the spinner.
        /// </summary>
        public async Task<bool> LoadMaterials()
        {
            if (IsReady == true)
            {
                IsReady = false;
                AILoading.IsRunning = AILoading.IsVisible = true;
                 
                GetMaterialRequest gmr = new GetMaterialRequest()
                {
                    AppKey = Settings.AppKey,
                    TaskRecordId = Request.TaskRecordId,
                    BaseDBName=Settings.cash.BaseDBName,
                    DBName=Settings.cash.DBName 
                };

                try
                {
                     
                    // The request goes out form-urlencoded, with the serialized JSON as the value
                    // of a single field named "Content".
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(gmr);

                    var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Content", json)
                });

                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetMaterialRequest"), content);

                    // A non-success HTTP status throws here, so it ends in the catch below with
                    // the connection message.
                    response.EnsureSuccessStatusCode();

                    string result = Settings.GetJson( await response.Content.ReadAsStringAsync());

                    // The string from Settings.GetJson is compared with the literal "false", which
                    // marks a server-side failure.
                    if (result == "false")
                    {
                        Settings.Message = "An error occurred please try again later";
                        IsReady = true;
                        AILoading.IsRunning = AILoading.IsVisible = false;
                        return false;
                    }
                    

                    List<RequestedItem> List = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RequestedItem>>(result);
                    // Assigning this runs the setter, which rebuilds the ListView of the screen
                    // held in Settings.materialScreen.
                    Settings.materialScreen.MaterialList = List;
                     
                    IsReady = true;
                     AILoading.IsRunning = AILoading.IsVisible = false;
                    return true;
                }

                catch
                {
                    // Catches any exception, including network, HTTP status and deserialization
                    // errors, and reports each as a connection problem.
                    Settings.Message = "Please check your internet connection.";
                    IsReady = true;
                     AILoading.IsRunning = AILoading.IsVisible = false;
                    return false;
                }

            }

            return false;
        }

        void ImgBackClick()
        {
            // Handles the on-screen back icon the same way as the hardware back button.
            home.SendBackButtonPressed();
        }
    }

}
