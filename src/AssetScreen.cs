/*
 * Builds a Xamarin.Forms asset-management page: a title bar with a back image, a search bar with
 * an add button, a scrolling list of assets, and PREVIOUS / LOAD MORE rows that page through
 * results. LoadAssets fetches a page through Settings, using the top of RecordIdStack as the
 * cursor, and assigns AssetList. The AssetList setter rebuilds the filtered AssetViewItemList and
 * a new ListView. A timer then waits for Settings.AssetViewItems to fill before wiring edit and
 * delete taps to each row. The IsReady flag is shared by loading, paging, adding, editing and
 * deleting, so only one network operation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Xamarin.Forms;
namespace norroRex
{
    public class AssetScreen
    {
        int w;
        int h;
        /// <summary>
        /// Assigning the array always re-runs the filter through GetSearchItems, so the on-screen
        /// list follows every change, including the removal done after a delete.
        /// </summary>
        public AssetDetails[] AssetList
        {
            get { return assetList; }
            set {
                assetList = value;
                GetSearchItems();
            }
        }
        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        HomePage home;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        CustomLabel LBTop;
        ListView LVAssets;
        ImageSource ImgSourceEdit = ImageSource.FromResource("norroRex.Images.edit.png");
        ImageSource ImgSourceDelete = ImageSource.FromResource("norroRex.Images.delete.png");
        /// <summary>
        /// Paging cursors: the top holds the RecordId that the next LoadAssets sends, and each
        /// non-empty page pushes its last RecordId. LoadAssets peeks this stack, so it must hold at
        /// least one id before the first load.
        /// </summary>
        public Stack<string> RecordIdStack = new Stack<string>();
        /// <summary>
        /// Busy flag: while false, LoadAssets returns false at once, and add, edit, delete and
        /// PREVIOUS do nothing.
        /// </summary>
        bool IsReady = true;
        /// <summary>
        /// Set to false while the main-thread work queued by TimerTick is pending, so later ticks
        /// cannot queue it again.
        /// </summary>
        bool finished = true;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        AssetDetails[] assetList;
        public List<AssetViewItem> AssetViewItemList { get; set; }
        AbsoluteLayout ALSearch;
        SearchBar SBSearch;
        CustomLabel BTAddAsset;
        int ButtonHeight;
        int CustomLabelheight;
        int width;
        /// <summary>
        /// Polling timer created by each StartSearch; the previous one is disposed first so only
        /// the newest list is watched.
        /// </summary>
        System.Threading.Timer t;
        CustomLabel LBLoadMore;
        CustomLabel LBNoStrories;
        CustomLabel LBPrevious;
        CachedImage ImgBackground;
        Point BTAddServiceLocation;
        /// <summary>
        /// InitializeComponents must run before the grid rows are defined, because row 0 and row 1
        /// take their heights from LBTop and SBSearch.
        /// </summary>
        public AssetScreen(int w , int h,HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor
            };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid() { RowSpacing = 5, ColumnSpacing = 0, BackgroundColor=Settings.MainColor };
            // Rows: 0 title bar (43), 1 search and add (45), 2 PREVIOUS (hidden at 0), 3 scroll
            // area (takes the rest), 4 LOAD MORE (hidden at 0). The paging code shows or hides
            // rows 2 and 4 by changing their heights.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = SBSearch.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 3);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ALSearch, 0, 1);
            MainLayout.Children.Add(LBPrevious, 0, 2);
            MainLayout.Children.Add(LBLoadMore, 0, 4);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            LBPrevious.FontFamily = LBLoadMore.FontFamily = SBSearch.FontFamily = Settings.EnglishFontFamily;
        }
        /// <summary>
        /// Sizes controls from the page width: width = w − 20, so with w = 400 the inner width is
        /// 380 and the list and the no-assets label are 390 wide.
        /// </summary>
        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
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
                FontSize = fontSize + 2,
                Text = "Asset Management",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage()
            {
                Aspect = Aspect.Fill, 
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The back image is a square 10 smaller than the 43-high title label (23 + 20), so it
            // is 33 at offset (5,5).
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            double y = 0;
            ALSearch = new AbsoluteLayout()
            {
                HeightRequest = ButtonHeight,
                WidthRequest = w
            };
            // Integer arithmetic (w − 15) / 2 splits the row between search bar and button; for w
            // = 400 this gives 385 / 2 = 192.
            SBSearch = new SearchBar()
            {
                WidthRequest = (width + 10 - 5) / 2,
                HeightRequest = ButtonHeight,
                Text = "",
                Placeholder = "Search",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = fontSize - 1,
                FontFamily = Settings.EnglishFontFamily,
                BackgroundColor = Color.White
            };
            ALSearch.Children.Add(SBSearch, new Point(5, 0));
            BTAddAsset = new CustomLabel()
            {
                WidthRequest = SBSearch.WidthRequest,
                HeightRequest = ButtonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                FontFamily = Settings.EnglishFontFamily,
                Text = "ADD Asset",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Right-aligns the add button with a 5 margin: for w = 400 and width 192, x = 400 −
            // 197 = 203.
            BTAddServiceLocation = new Point(w - (BTAddAsset.WidthRequest + 5), 0);
            ALSearch.Children.Add(BTAddAsset, BTAddServiceLocation);
            LBPrevious = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = ButtonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "PREVIOUS",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            LBLoadMore = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = ButtonHeight - 10,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "LOAD MORE",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            y = 0;
            LBNoStrories = new CustomLabel()
            {
                WidthRequest = width + 10,
                FontSize = fontSize,
                Text = "There is no assets yet.",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            y = 0;
            // Height leaves room for the title, the search row and 20 spacing: h − (43 + 45 + 20)
            // = h − 108.
            ImgBackground = new CachedImage()
            {
                Source = ImageSource.FromResource("norroRex.Images.Controlbackground.png"),
                WidthRequest = w,
                HeightRequest = h-(LBTop.HeightRequest+BTAddAsset.HeightRequest+20),
                Aspect = Aspect.Fill,
                Opacity = 0.8
            };
            Container.Children.Add(ImgBackground,new Point(0,0));
            // Initial hidden list with rows 4 × 23 + 10 = 102 high; StartSearch replaces it with a
            // 56-high-row list on the first filter.
            LVAssets = new ListView()
            {
                IsVisible = false,
                WidthRequest = width + 10,
                RowHeight = 4 * CustomLabelheight + 10,
                BackgroundColor = Color.Transparent
            };
            // The list's width and row height are copied into Settings; StartSearch repeats this
            // with its own row height whenever it rebuilds the list.
            Settings.AssetViewWidth = width + 10;
            Settings.AssetViewHeight = LVAssets.RowHeight;
            LVAssets.Margin = new Thickness(0, 0, 0, 0);
            LVAssets.ItemTemplate = new DataTemplate(typeof(AssetView));
            Container.Children.Add(LVAssets, new Point(5, y));
            SBSearch.TextChanged += SBSearch_TextChanged;
            SBSearch.SearchButtonPressed += SBSearch_SearchButtonPressed;
            // Each tap handler runs inside a Command; the async add handler's Task is not awaited
            // here.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { ImgBackClick(); }) });
            BTAddAsset.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { BTAddAssetClickAsync(); }) });
            LBPrevious.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { LBPreviousClick(); }) });
            LBLoadMore.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { LBLoadMoreClick(); }) });
            // Scrolling shifts the spinner and background image (see Scroll_Scrolled).
            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator()
            {
                Color = Color.Blue,
                WidthRequest = w,
                IsRunning = false
            };
            // h is an int, so h / 2 truncates; with h = 700 the spinner sits at y = 350 − 103 =
            // 247.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }
        /// <summary>
        /// Opens the shared update screen in "Add" mode. If Settings.AppData is not loaded yet, it
        /// loads it once under the busy flag, and it shows a connection message if AppData is still
        /// null afterwards.
        /// </summary>
        async Task BTAddAssetClickAsync()
        {
            if (Settings.AppData != null)
            {
                Settings.updateAsset.Operation = "Add";
                home.Content = Settings.updateAsset.MainLayout;
            }
            else if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                await Settings.LoadAppDataAsync();
                AILoading.IsRunning = false;
                IsReady = true;
                if(Settings.AppData!=null)
                {
                    Settings.updateAsset.Operation = "Add";
                    home.Content = Settings.updateAsset.MainLayout;
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                }
            }
        }
        /// <summary>
        /// Offsetting by the scroll distance keeps the spinner and background fixed in view while
        /// the list scrolls beneath them.
        /// </summary>
        void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
            ImgBackground.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Removing and re-adding moves the spinner, then the background image, to the end of the
        /// container's children. It runs only when the spinner is already present.
        /// </summary>
        void RedrawAILoading()
        {
            if(Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
                Container.Children.Remove(ImgBackground);
                Container.Children.Add(ImgBackground,new Point(0,0));
            }
        }
        /// <summary>
        /// Shows the PREVIOUS row whenever a page was fetched, even an empty one, because
        /// LoadAssets returns true for any non-null result.
        /// </summary>
        async void LBLoadMoreClick()
        {
            var loaded = await LoadAssets();
            try
            {
                if (loaded)
                {
                    MainLayout.RowDefinitions[2].Height = LBPrevious.HeightRequest;
                }
            }
            catch { }
        }
        /// <summary>
        /// Steps back one page. Two pops drop the next-page cursor and the current page's cursor,
        /// which leaves the previous page's cursor on top. Trace: [c0,c1,c2] becomes [c0], then
        /// loading c0 pushes c1 again. With fewer than two ids, Pop throws and the empty catch ends
        /// the click.
        /// </summary>
        async void LBPreviousClick()
        {
            try
            {
                if (IsReady)
                {
                    var temp1 = RecordIdStack.Pop();
                    var temp2 = RecordIdStack.Pop();
                    // An empty current page pushed no cursor of its own, so the second id popped
                    // is this page's cursor and goes back on. For example [c0,c1] after an empty
                    // page becomes [c0].
                    if (AssetList.Length == 0)
                    {
                        RecordIdStack.Push(temp2);
                    }
                    var loaded = await LoadAssets();
                    if (AssetList.Length != 0 && loaded)
                    {
                        // Back on the first page the stack holds only the start cursor and the
                        // first page's last id, so PREVIOUS is hidden.
                        if (RecordIdStack.Count <= 2)
                        {
                            MainLayout.RowDefinitions[2].Height = 0;
                        }
                    }
                    else
                    {
                        // When the load failed, the popped ids are pushed back in reverse order,
                        // which restores the stack as it was before the click.
                        if (AssetList.Length != 0)
                        {
                            RecordIdStack.Push(temp2);
                        }
                        RecordIdStack.Push(temp1);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Clearing a non-empty search box raises TextChanged, which runs StartSearch. Either
        /// branch therefore rebuilds the list once with an empty filter.
        /// </summary>
        void GetSearchItems()
        {
            if (SBSearch.Text == "" || SBSearch.Text == null)
            {
                StartSearch();
            }
            else
            {
                SBSearch.Text = "";
            }
        }
        void SBSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            StartSearch();
        }
        void SBSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartSearch();
        }
        /// <summary>
        /// Filters AssetList, rebuilds the ListView, then rebuilds the container's children.
        /// Matching is a case-insensitive substring test on AssetNo or AssetName. An empty search
        /// text is contained in every string, so every asset matches. The loop calls ToUpper
        /// directly on the text and on both fields, so it expects none of them to be null.
        /// </summary>
        void StartSearch()
        {
            AssetViewItemList = new List<AssetViewItem>();
            for (int i = 0; i < AssetList.Length; i++)
            {
                var searchText = SBSearch.Text.ToUpper();
                var assetName = AssetList[i].AssetName.ToUpper();
                if ((AssetList[i].AssetNo.ToUpper().Contains(searchText) || assetName.Contains(searchText)))
                {
                    // Index keeps the asset's position in the unfiltered AssetList, which edit and
                    // delete use; a filtered row's own position would point at the wrong asset.
                    int index = i;
                    AssetViewItemList.Add(
                        new AssetViewItem() {
                            ImgEdit = ImgSourceEdit,
                            ImgDelete = ImgSourceDelete,
                            AssetNo = Settings.SetFormattedText("Asset No: ", AssetList[i].AssetNo, Color.Blue, Color.Black),
                            AssetName = Settings.SetFormattedText("Asset Name: ", AssetList[i].AssetName, Color.Blue, Color.Black),
                            Index = index
                        });
                }
            }
            // Starts an empty Settings.AssetViewItems, which TimerTick compares with the new
            // filtered list.
            Settings.AssetViewItems = new List<AssetView>();
            Container.Children.Remove(LVAssets);
            double y = 0;
            // Rows here are 2 × 23 + 10 = 56 high.
            LVAssets = new ListView()
            {
                WidthRequest = width + 10,
                RowHeight = 2 * CustomLabelheight + 10,
                SeparatorColor = Color.Black,
                BackgroundColor = Color.Transparent
            };
            Settings.AssetViewWidth = width + 10;
            Settings.AssetViewHeight = LVAssets.RowHeight;
            LVAssets.Margin = new Thickness(0, 0, 0, 0);
            LVAssets.ItemTemplate = new DataTemplate(typeof(AssetView));
            Container.Children.Add(LVAssets, new Point(5, y));
            RedrawAILoading();
            LVAssets.ItemsSource = AssetViewItemList;
            AILoading.TranslationY = 0;
            Scroll.ScrollToAsync(0, 0, false);
            t?.Dispose();
            // Polls every 100 ms, starting after 100 ms, until the row views are ready.
            t = new System.Threading.Timer(TimerTick, new object(), 100, 100);
            // Re-adds the children in a fixed order: the background first, then the label, the
            // list and the spinner.
            Container.Children.Clear();
            Container.Children.Add(ImgBackground, new Point(0, 0));
            Container.Children.Add(LBNoStrories, new Point(5, 5));
            Container.Children.Add(LVAssets, new Point(5, 0));
            Container.Children.Add(AILoading, AILoadingLocation);
        }
        /// <summary>
        /// Runs on a timer thread. It acts only once Settings.AssetViewItems has as many entries as
        /// the filtered list, and only when no earlier pass is still pending.
        /// </summary>
        void TimerTick(object state)
        {
            if (AssetViewItemList.Count == Settings.AssetViewItems.Count && finished)
            {
                finished = false;
                // The view item and its tap handlers are changed on the UI thread. Each handler
                // captures the unfiltered index copied into a local, so every row edits or deletes
                // its own asset.
                Device.BeginInvokeOnMainThread(() => /* the code that updates the UI */ {
                    for (int i = 0; i < Settings.AssetViewItems.Count; i++)
                    {
                        int index = AssetViewItemList[i].Index;
                        AssetViewItemList[i].Item = Settings.AssetViewItems[i];
                        AssetViewItemList[i].Item.ImgEdit.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { ImgEditClickAsync(index); }) });
                        AssetViewItemList[i].Item.ImgDelete.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { ImgDeleteClick(index); }) });
                    }
                    // Clearing the list after wiring means a later tick sees the counts differ and
                    // does no second pass.
                    Settings.AssetViewItems = new List<AssetView>();
                    finished = true;
                });
                // Disposes the timer right after queuing the work, so this tick is the last one
                // for the current list.
                t.Dispose();
            }
        }
        /// <summary>
        /// Asks for confirmation, then posts the asset's RecordId together with the company and
        /// database values from Settings.cash to the DeleteAsset endpoint. The message is cleared
        /// on any reply and is set again only when the reply is not "true".
        /// </summary>
        async void ImgDeleteClick(int index)
        {
            if (await home.DisplayAlert("Potential", "Are you sure you want to delete this Asset?", "Yes", "No"))
            {
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    try
                    {
                        var content = JsonConvert.SerializeObject(new DeleteAsset
                        {
                            RecordId = AssetList[index].RecordId,
                            AppKey = Settings.AppKey,
                            CompanyId = Settings.cash.user.CompanyId,
                            BaseDBName = Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName
                        });
                        // The serialized JSON is sent as the single form field "Content".
                        var formContent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("Content", content)
                        });
                        var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/DeleteAsset"), formContent);
                        // A non-success HTTP status throws here and lands in the catch, which
                        // shows the connection message.
                        response.EnsureSuccessStatusCode();
                        var deleteJson = Settings.GetJson(await response.Content.ReadAsStringAsync());
                        // The body goes through Settings.GetJson and is read as a JSON string.
                        // Only the exact value "true" counts as a successful delete.
                        var reply = JsonConvert.DeserializeObject<string>(deleteJson);
                        Settings.Message = "";
                        if (reply == "true")
                        {
                            // Removes by the unfiltered index. Assigning AssetList re-runs the
                            // filter, which renumbers every row's Index for the shorter array.
                            List<AssetDetails> res = new List<AssetDetails>(AssetList);
                            res.RemoveAt(index);
                            AssetList = res.ToArray();
                        }
                        else
                        {
                            Settings.Message = "An error occured please try again later";
                        }
                    }
                    catch
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    // The busy flag and spinner are reset on the success, error and exception
                    // paths alike.
                    IsReady = true;
                    AILoading.IsRunning = false;
                }
            }
        }
        /// <summary>
        /// Same flow as adding, but in "Update" mode with the chosen asset from AssetList handed to
        /// the update screen before it is shown.
        /// </summary>
        async Task ImgEditClickAsync(int index)
        {
            if (Settings.AppData != null)
            {
                Settings.updateAsset.Operation = "Update";
                Settings.updateAsset.Asset = AssetList[index];
                home.Content = Settings.updateAsset.MainLayout;
            }
            else if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                await Settings.LoadAppDataAsync();
                AILoading.IsRunning = false;
                IsReady = true;
                if (Settings.AppData != null)
                {
                    Settings.updateAsset.Operation = "Update";
                    Settings.updateAsset.Asset = AssetList[index];
                    home.Content = Settings.updateAsset.MainLayout;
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
        /// <summary>
        /// Fetches one page through Settings.GetLastAssetsAsync. It returns true for any non-null
        /// result, including an empty page, and false on a null result or when another operation
        /// holds IsReady. IsCurrent sends "Current" in place of the stack cursor.
        /// </summary>
        public async Task<bool> LoadAssets(bool IsCurrent = false)
        {
            if (IsReady)
            {
            // Peek leaves the cursor on the stack; a successful non-empty page pushes a new one
            // above it.
            var cursor = RecordIdStack.Peek();
            Settings.Message = "";
            IsReady = false;
            AILoading.IsRunning = true;
            LBNoStrories.IsVisible = false;
            AssetDetails[] result = new AssetDetails[0];
            result = await Settings.GetLastAssetsAsync(IsCurrent ? "Current" : cursor);
            if (result != null)
            {
                // The list is assigned through Settings.assetScreen rather than this instance's
                // own property.
                Settings.assetScreen.AssetList = result;
                if (result.Length == 0)
                {
                    LBNoStrories.IsVisible = true;
                    LVAssets.IsVisible = false;
                    if (Container.Children.Contains(LVAssets))
                    {
                        Container.Children.Remove(LVAssets);
                    }
                    // A count of 1 means only the start cursor is stacked, so the very first page
                    // is empty. Otherwise paging ran past the last asset.
                    if (RecordIdStack.Count == 1)
                    {
                        LBNoStrories.Text = "There is no assets yet.";
                    }
                    else
                    {
                        LBNoStrories.Text = "There is no more assets.";
                    }
                    // Hides LOAD MORE, because an empty page pushes no cursor to continue from.
                    MainLayout.RowDefinitions[4].Height = 0;
                    
                }
                else
                {
                    if(!Container.Children.Contains(LVAssets))
                    {
                        Container.Children.Add(LVAssets, new Point(5, 0));
                    }
                    LVAssets.IsVisible = true;
                    LBNoStrories.IsVisible = false;
                    MainLayout.RowDefinitions[4].Height = LBLoadMore.HeightRequest;
                    // The last asset's RecordId becomes the cursor for the next LOAD MORE. For
                    // example, a page ending in r20 makes [c0] into [c0,r20].
                    RecordIdStack.Push(result[result.Length - 1].RecordId);
                }
                    IsReady = true;
                    AILoading.IsRunning = false;
                    return true;
            }
            else
            {
                Settings.Message = "Please check your internet connection";
            }
            IsReady = true;
                AILoading.IsRunning = false;
                return false;
            }
            // Reached when another operation is in progress; nothing is fetched and the state is
            // unchanged.
            return false;

        }
    }
}
