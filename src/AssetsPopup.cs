/*
 * Shows a popup where the user searches a list of selectable items and ticks any number of them,
 * then saves or cancels. Assigning SelectionList builds the rows, and each keystroke in the search
 * box rebuilds them through GetSearchItems, which keeps each row's tick by list index in Ticks so
 * a tick outlasts the filter that hid it. Save gathers the ticked indexes, adds every list entry
 * sharing a ticked id to SelectedItems, and closes the popup through the HomePage navigation.
 * Cancel, the close image and the back button leave SelectedItems null, as does a save with
 * nothing ticked, which keeps the popup open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace norroRex
{
    public class AssetsPopup : PopupPage
    {
        /// <summary>
        /// Usable width: the width passed in minus 60, set in the constructor before any control is
        /// sized from it.
        /// </summary>
        int w;
        int h;
        /// <summary>
        /// Kept in step with the search entry's placeholder by ESearchPlaceHolder.
        /// </summary>
        string eSearchPlaceHolder = "Search";
        List<SelectionItem> selectionList;
        Xamarin.Forms.AbsoluteLayout Container;

        CachedImage ImgCancel;
        Entry ESearch;
        Xamarin.Forms.ListView LVSearchResult;
        List<SelectionItem> selectedItems;
        Xamarin.Forms.AbsoluteLayout ALSubmitButtons;
        Xamarin.Forms.Button BTContinue, BTCancel;
        HomePage home;
        /// <summary>
        /// Not assigned or read in the code shown.
        /// </summary>
        System.Threading.Timer t;
        /// <summary>
        /// The rows currently bound to the list view, one per item that matches the search text.
        /// </summary>
        public List<MultiSelectViewItem> AssetViewItemList = new List<MultiSelectViewItem>();
        // The tick of each SelectionList index, kept from the rows of every filter.
        Dictionary<int, ImageSource> Ticks = new Dictionary<int, ImageSource>();
        public string Tag = "";
        public List<SelectionItem> SelectionList
        {
            get => selectionList;
            // Setting the list rebuilds the rows at once, so it needs ESearch to exist; that holds
            // for any assignment made after the constructor. Ticks is keyed by position and is not
            // cleared here.
            set
            {
                selectionList = value;
                GetSearchItems();
            }
        }
        public string ESearchPlaceHolder
        {
            get => eSearchPlaceHolder;
            set
            {
                eSearchPlaceHolder = value;
                // Writes straight to the search entry, which is created in the constructor.
                ESearch.Placeholder = value;
            }
        }
        public List<SelectionItem> SelectedItems
        {
            // Null after cancel, back, the close image, or a save with nothing ticked; otherwise
            // the items gathered by the last save.
            get => selectedItems;
            set => selectedItems = value;
        }

        public AssetsPopup(int w, int h, HomePage home)
        {
            // For example, a width of 400 gives controls 340 wide.
            this.w = w - 60;
            this.h = h;
            this.home = home;
            Container = new Xamarin.Forms.AbsoluteLayout()
            {
                WidthRequest = this.w,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            // Must run before ALSubmitButtons is added below, because it creates that layout.
            InitializeComponents();
            Settings.SetFont(ref Container);
            Xamarin.Forms.StackLayout MainLayout = new Xamarin.Forms.StackLayout();
            // An empty spacer a quarter of the height tall, pushing the search box down; with h =
            // 800 it is 200 high.
            MainLayout.Children.Add(new CustomLabel
            {
                HeightRequest = h / 4,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            });
            MainLayout.Children.Add(Container);
            MainLayout.Children.Add(ALSubmitButtons);
            Content = MainLayout;

        }
        void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            int entryHeight = 45;
            int cellHeight = 23;
            double currentY = 0;
            ESearch = new Entry()
            {
                WidthRequest = w,
                HeightRequest = entryHeight,
                Placeholder = "Search",
                Text = "",
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                FontSize = FontSize,
                FontFamily = Settings.EnglishFontFamily,
                 
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Point ESearchLocation = new Point(0, currentY);
            Container.Children.Add(ESearch, ESearchLocation);

            ImgCancel = new CachedImage()
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = ImageSource.FromResource("norroRex.Images.delete.png"),
            };
            // Places the 30x30 close image over the right end of the search box; with w = 340 it
            // sits at x = 310, y = 0.
            Container.Children.Add(ImgCancel, new Point(ESearch.WidthRequest - ImgCancel.WidthRequest, currentY));
            LVSearchResult = new Xamarin.Forms.ListView()
            {
                WidthRequest = w,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White,
                RowHeight = cellHeight + 10,
                HeightRequest = 200,
            };
            // These shared Settings values are stored before any row is made from the
            // MultiSelectView template.
            Settings.width = w;
            Settings.height = cellHeight;


            Settings.TechnicianViewWidth = w;
            // RowHeight is cellHeight + 10, so 33.
            Settings.TechnicianViewHeight = LVSearchResult.RowHeight;
            LVSearchResult.ItemTemplate = new DataTemplate(typeof(MultiSelectView));

            // The list starts at y = 43, two units above the bottom of the 45-high search box, so
            // the two overlap slightly.
            currentY += entryHeight - 2;
            Point LVSearchResultLocation = new Point(0, currentY);
            Container.Children.Add(LVSearchResult, LVSearchResultLocation);

            ALSubmitButtons = new Xamarin.Forms.AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = entryHeight,
                BackgroundColor = Color.White,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };
            // Two buttons each w / 2 - 2.5 wide with a 5-unit gap; with w = 340 each is 167.5 and
            // Save starts at x = 172.5, filling exactly 340.
            BTCancel = new Xamarin.Forms.Button()
            {
                WidthRequest = w / 2 - 2.5,
                HeightRequest = entryHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.DarkColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Cancel",
                FontAttributes = FontAttributes.Bold,
            };
           Xamarin.Forms.Point BTCancelLocation = new Xamarin.Forms.Point(0,0);
            ALSubmitButtons.Children.Add(BTCancel, BTCancelLocation);
            BTContinue = new Xamarin.Forms.Button()
            {
                WidthRequest = w / 2 - 2.5,
                HeightRequest = entryHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Save",
                FontAttributes = FontAttributes.Bold,
            };
            Xamarin.Forms.Point BTContinueLocation = new Xamarin.Forms.Point(BTCancel.WidthRequest + 5, 0);
            ALSubmitButtons.Children.Add(BTContinue, BTContinueLocation);

            ImgCancel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgCancelClickAsync()) });
            LVSearchResult.ItemSelected += LVSearchResult_ItemSelected;
            LVSearchResult.ItemTapped += LVSearchResult_ItemTapped;
            ESearch.TextChanged += ESearch_TextChanged;
            BTCancel.Clicked += BTCancel_ClickedAsync;
            BTContinue.Clicked += BTContinue_ClickedAsync;
        }
        private void LVSearchResult_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MultiSelectViewItem item = (MultiSelectViewItem)e.Item;
        }

        private async void BTContinue_ClickedAsync(object sender, EventArgs e)
        {
            SelectedItems = new List<SelectionItem>();
            // The ticked state is the tick kept for each item from the rows of every search text,
            // compared with MultiSelectView.Pass. Each ticked item is matched to SelectionList by
            // its id. Every entry with that id is added, so duplicate ids add more than one item.
            foreach (MultiSelectViewItem item in AssetViewItemList) Ticks[item.Index] = item.ImgSelected;
            // Example: ids A, B, A with index 0 ticked adds entries 0 and 2; if index 2 is also
            // ticked, both are added a second time.
            for (int i = 0; i < SelectionList.Count; i++)
            {
                if (Ticks.TryGetValue(i, out ImageSource tick) && tick == MultiSelectView.Pass)
                {
                    string Id = SelectionList[i].Id;
                    for (int j = 0; j < SelectionList.Count; j++)
                    {
                        if (SelectionList[j].Id == Id)
                        {
                            // Only an empty or null status is replaced, so items that already
                            // carry a status keep it; this changes the shared SelectionItem
                            // objects themselves.
                            if (SelectionList[j].Status == "" || SelectionList[j].Status == null)
                                SelectionList[j].Status = "Selected";
                            SelectedItems.Add(SelectionList[j]);
                        }
                    }
                }
            }
            // With nothing ticked the popup stays open and only a message is set.
            if (SelectedItems.Count < 1)
            {
                SelectedItems = null;
                Settings.Message = "Please select 1 Asset at least";
            }
            else
                await home.Navigation.PopPopupAsync();
        }

        private async void BTCancel_ClickedAsync(object sender, EventArgs e)
        {
            SelectedItems = null;
            await home.Navigation.PopPopupAsync();
        }

        private void LVSearchResult_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        async Task ImgCancelClickAsync()
        {
            SelectedItems = null;
            await home.Navigation.PopPopupAsync();
        }

        void GetSearchItems()
        {
            // Must come before the list is replaced, or the ticks of the rows now on screen would
            // be lost.
            foreach (MultiSelectViewItem item in AssetViewItemList) Ticks[item.Index] = item.ImgSelected;
            AssetViewItemList = new List<MultiSelectViewItem>();
            // Rebuilt on every keystroke, after the ticks of the rows shown are kept. The shared
            // row-view list is reset here as well.
            Settings.MultiSelectViewList = new List<MultiSelectView>();
            for (int i = 0; i < SelectionList.Count; i++)
            {
                // The search text is upper-cased once per item; the name is upper-cased too, but
                // the id is compared as stored, so an id with lowercase letters only matches
                // through its name. Empty search text is contained in every name, so all items are
                // shown.
                string SearchText = ESearch.Text.ToUpper();
                string Name = SelectionList[i].Name.ToUpper();
                string Id = SelectionList[i].Id;
                if (Name.Contains(SearchText) || Id == SearchText)
                {
                    // Index is the item's position in SelectionList, which is the key used for
                    // Ticks and by the save.
                    int index = i;
                    FormattedString s = Settings.SetFormattedText("", SelectionList[i].Name, Color.Blue, Color.Black);
                    AssetViewItemList.Add(new MultiSelectViewItem
                    {
                        Name = s,
                        ImgSelected = Ticks.TryGetValue(i, out ImageSource tick) ? tick : (!string.IsNullOrEmpty(SelectionList[i].Status) ? MultiSelectView.Pass : MultiSelectView.PassUn),
                        Index = index,
                        Id = SelectionList[i].Id
                    });
                }
            }
            LVSearchResult.ItemsSource = AssetViewItemList;
        }
        private void ESearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartSearch();
        }
        void StartSearch()
        {
            GetSearchItems();
        }

        protected override bool OnBackButtonPressed()
        {
            SelectedItems = null;
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // The base result is used only on iOS; on other platforms false is returned for a
            // background tap.
            bool IsIOS = false;
            Device.OnPlatform(iOS: () => { IsIOS = true; });
            if (IsIOS)
                return base.OnBackgroundClicked();
            return false;
        }
    }
}
