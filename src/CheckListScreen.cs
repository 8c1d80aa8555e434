/*
 * Shows the checklist for one task, loads its items from a web service and posts the user's
 * answers back. LoadCheckList needs Request to be set; it posts the task id and assigns the parsed
 * items to Settings.checkListScreen.CheckListItems. That setter rebuilds one CheckListView per
 * item through GetSearchItems and StartSearch. BTSave_Clicked copies each view's remarks and radio
 * selections back into the items by index, serializes and posts them, then navigates back on
 * success. A shared IsReady flag keeps a load and a save from overlapping and drives the activity
 * indicator, and failures are reported through Settings.Message instead of being thrown.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace norroRex
{
    public class CheckListScreen
    {
        public Grid MainLayout;
        StackLayout Container;
        /// <summary>
        /// Holds the views in the same order as CheckListItems. Save pairs the two lists by index,
        /// so they must be rebuilt together.
        /// </summary>
        public List<CheckListView> CheckListViewList { get; set; }
        public ScrollView Scroll = new ScrollView();
        /// <summary>
        /// Assigning this list rebuilds the screen at once. Assigning null would throw when
        /// StartSearch reads Count.
        /// </summary>
        public List<CheckListItem> CheckListItems
        {
            get
            {
                return checkListItems;
            }
            set
            {
                checkListItems = value;
                GetSearchItems();
            }
        }
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        HomePage home;
        int w, h;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        CustomLabel LBTop;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        int CustomLabelheight;
        int width;
        CustomLabel LBNoStrories;
        /// <summary>
        /// Must be set before loading or saving, because both read Request.TaskRecordId.
        /// </summary>
        public Request Request { get; set; }
        List<CheckListItem> checkListItems;
        AbsoluteLayout ALButtons;

        public CheckListScreen(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            // A padding of 10 on each side matches the width = w - 20 used for child views.
            Container = new StackLayout { WidthRequest = w, BackgroundColor = MainColor, Spacing = 0, Padding = new Thickness(10) };
            this.InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 0,
                BackgroundColor = Settings.MainColor
            };
            // Three rows: a header as tall as LBTop, a flexible scroll area and a fixed-height
            // button row.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = Settings.ButtonHeight });
            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ALButtons, 0, 2);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);

        }

        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
            width = w - 20;
            // top bar
            CustomLabelheight = 23;
            // MenuBar has no height request, so its height follows LBTop: 23 + 20 = 43.
            MenuBar = new AbsoluteLayout { BackgroundColor = Settings.MainColor, WidthRequest = w };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "Check List",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));


            //back img
            ImgBack = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // With the 43 header the back icon is 33 square, and at 5 from the top it sits
            // vertically centered.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));


            // The empty-list message is shown before any items load. StartSearch later clears it
            // and re-adds it only when the list is empty.
            LBNoStrories = new CustomLabel
            {
                WidthRequest = width,
                FontSize = Settings.FontSize,
                Text = "There is no check list items for this task",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
                Margin = new Thickness(0, 20, 0, 0)
            };
            Container.Children.Add(LBNoStrories);


            ALButtons = new AbsoluteLayout { WidthRequest = w, HeightRequest = Settings.ButtonHeight };
            // The two buttons share the content width, each width / 2 - 1. With w = 400 each is
            // 189, and Cancel sits at 10 + 189 + 2 = 201, leaving a 2-unit gap.
            Button BTSave = new Button
            {
                WidthRequest = width / 2.0 - 1,
                HeightRequest = Settings.ButtonHeight,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "Save"
            };
            ALButtons.Children.Add(BTSave, new Point(10, 0));

            Button BTCancel = new Button
            {
                WidthRequest = width / 2.0 - 1,
                HeightRequest = Settings.ButtonHeight,
                TextColor = Color.White,
                BackgroundColor = CustomLabelColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize,
                Text = "Cancel"
            };
            ALButtons.Children.Add(BTCancel, new Point( 10 + BTCancel.WidthRequest + 2, 0));

            //Tap gesture
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { this.ImgBackClick(); })
            });

            // Moving the indicator by the scroll offset keeps it in view while the list scrolls.
            Scroll.Scrolled += Scroll_Scrolled;


            //list with progress bar
            AILoading = new ActivityIndicator { WidthRequest = w, IsVisible = false, Color = Color.Blue, IsRunning = false, Margin = new Thickness(0, 10, 0, 10), HorizontalOptions = LayoutOptions.CenterAndExpand };
            AILoadingLocation = new Point(0, (h / 2) - (LBTop.HeightRequest +60));
            // The indicator lives in Container, so StartSearch has to re-add it after clearing the
            // children.
            Container.Children.Add(AILoading);
            BTSave.Clicked += BTSave_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
        }

        private void BTCancel_Clicked(object sender, EventArgs e)
        {
            ImgBackClick();
        }

        /// <summary>
        /// This is an async void event handler, so every exception is caught inside to avoid
        /// escaping to the UI thread.
        /// </summary>
        async void BTSave_Clicked(object sender, EventArgs e)
        {
            // Taps are ignored while another load or save is running.
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsVisible = AILoading.IsRunning = true;
                try
                {
                    Settings.Message = "";
                    // The loop indexes CheckListViewList by the item index and relies on
                    // StartSearch having built one view per item. Answers are stored as the
                    // strings "1" or "0".
                    for (int i = 0; i < CheckListItems.Count; i++)
                    {
                        CheckListItems[i].Remarks = CheckListViewList[i].ERemarks.Text;
                        CheckListItems[i].Yes = CheckListViewList[i].RYes.IsSelected ? "1" : "0";
                        CheckListItems[i].No = CheckListViewList[i].RNo.IsSelected ? "1" : "0";
                        CheckListItems[i].NotApplicable = CheckListViewList[i].RNotApplicable.IsSelected ? "1" : "0";
                    }
                    // The JSON payload is sent as the single form field "Content".
                    string content = JsonConvert.SerializeObject(new SaveCheckList { TaskRecordId=Request.TaskRecordId, CheckListItems = CheckListItems ,AppKey=Settings.AppKey,UserName= Settings.cash.user.UserName,
                    BaseDBName=Settings.cash.BaseDBName,DBName=Settings.cash.DBName});
                    var formContent = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("Content", content),
                                   });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/SaveCheckList"), formContent);
                    // A non-success status throws here and ends in the catch, which reports it as
                    // a connection problem.
                    response.EnsureSuccessStatusCode();
                    var json = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    // Only a parsed answer of "true" counts as saved. The alert is awaited before
                    // navigating back.
                    if (json == "true")
                    {
                        await home.DisplayAlert("Potential", "Data was saved successfully", "Ok");
                        home.SendBackButtonPressed();
                    }
                    else
                        Settings.Message = "An error occured please try again later.";
                }
                catch { Settings.Message = "Please check your internet connection"; }
                // The flag and indicator are reset after both the success and failure paths,
                // because the catch swallows every exception.
                IsReady = true;
                AILoading.IsVisible = AILoading.IsRunning = false;
            }
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Offsetting the indicator by ScrollY pins it to the visible area.
            AILoading.TranslationY = e.ScrollY;
        }

        void GetSearchItems()
        {
            
            this.StartSearch();
        }
        /// <summary>
        /// Clears Container, adds the empty message only for zero items, re-adds the indicator,
        /// then appends a numbered view per item, e.g. "1) " plus the description. A stored "1"
        /// maps to a selected radio.
        /// </summary>
        void StartSearch()
        {
            CheckListViewList = new List<CheckListView>();
                Container.Children.Clear();
                if (CheckListItems.Count == 0)
                {
                    Container.Children.Add(LBNoStrories);
                }
                Container.Children.Add(AILoading);
                for (int k = 0; k < CheckListItems.Count; k++)
                {
                    CheckListView LSI = new CheckListView(w-20);
                    LSI.LBItem.Text = (k + 1) + ") " + CheckListItems[k].Description;
                    LSI.ERemarks.Text = CheckListItems[k].Remarks;
                    LSI.RYes.IsSelected = CheckListItems[k].Yes == "1" ? true : false;
                    LSI.RNo.IsSelected = CheckListItems[k].No == "1" ? true : false;
                    LSI.RNotApplicable.IsSelected = CheckListItems[k].NotApplicable == "1" ? true : false;
                    CheckListViewList.Add(LSI);
                    Container.Children.Add(LSI);
                }

        }
        /// <summary>
        /// Clears the selection after it changes, so the same row can be selected again.
        /// </summary>
        void LVMaterials_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Guard flag shared by LoadCheckList and BTSave_Clicked, so only one request runs at a
        /// time.
        /// </summary>
        bool IsReady = true;
        /// <summary>
        /// Returns true only when items were parsed and assigned. It returns false when busy, when
        /// the service answers "false", or on any exception.
        /// </summary>
        public async Task<bool> LoadCheckList()
        {
            if (IsReady )
            {
                IsReady = false;
                AILoading.IsRunning = AILoading.IsVisible = true;
                
                try
                {
                    string content = JsonConvert.SerializeObject(new GetCheckList{AppKey=Settings.AppKey,TaskRecordId=Request.TaskRecordId,
                    BaseDBName=Settings.cash.BaseDBName,DBName=Settings.cash.DBName});
                    var formContent = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("Content", content),
                                   });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetCheckList"), formContent);
                    response.EnsureSuccessStatusCode();
                    var json = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    // There is no finally block, so this early return resets the flag and
                    // indicator itself.
                    if (json == "false")
                    {
                        Settings.Message = "An error occurred please try again later";
                        IsReady = true;
                        AILoading.IsRunning = AILoading.IsVisible = false;
                        return false;
                    }
                    // Any payload other than "false" is parsed as a list, and a parse failure
                    // falls into the catch.
                    List<CheckListItem> items = JsonConvert.DeserializeObject<List<CheckListItem>>(json);
                    // The items go to Settings.checkListScreen rather than this, so the rebuild
                    // affects whichever screen that field holds.
                    Settings.checkListScreen.CheckListItems = items;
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
            // When busy, this returns false without setting any message.
            return false;
        }
        /// <summary>
        /// Both Back and Cancel leave through HomePage without saving the edits.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

    }
}
