/*
 * Shows a searchable tick list of SelectionItem entries in a popup and hands the ticked ones back
 * through SelectedItems. Assigning SelectionList builds the rows, and each edit of the search box
 * rebuilds them through GetSearchItems, filtered by name. Ticks carries each item's tick across
 * these rebuilds, keyed by its position in SelectionList. Save turns the ticked positions into
 * SelectedItems and closes the popup. Cancel, the cross image and the back button close it with
 * SelectedItems null. The list must be assigned after construction, because building rows reads
 * the search box that the constructor creates.
 */
using FFImageLoading.Forms;

using Rg.Plugins.Popup.Extensions;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace norroRex
{
    public class ProblemsPopup : Rg.Plugins.Popup.Pages.PopupPage
    {

        int w;
        int h;
        string eSearchPlaceHolder = "Search";
        /// <summary>
        /// Setting the list rebuilds the rows at once against the current search text, and the list
        /// must not be null, since GetSearchItems reads its Count.
        /// </summary>
        public List<SelectionItem> SelectionList
        {
            set
            {
                selectionList = value;
                GetSearchItems();
            }
            get
            {
                return selectionList;
            }
        }
        /// <summary>
        /// Also writes the text to the search box's placeholder, which InitializeComponents starts
        /// as the constant "Search".
        /// </summary>
        public string ESearchPlaceHolder
        {
            set
            {
                eSearchPlaceHolder = value;
                ESearch.Placeholder = value;
            }
            get
            {
                return eSearchPlaceHolder;
            }
        }
        public List<SelectionItem> SelectedItems { get => selectedItems; set => selectedItems = value; }
         List<SelectionItem> selectionList;
        public List<MultiSelectViewItem> ProblemViewItemList = new List<MultiSelectViewItem>();
        // The tick of each SelectionList index, kept from the rows of every filter.
        Dictionary<int, ImageSource> Ticks = new Dictionary<int, ImageSource>();
        public string Tag = "";
        AbsoluteLayout Container;
        CachedImage ImgCancel;
        Entry ESearch;
        ListView LVSearchResult;
        List<SelectionItem> selectedItems;
        AbsoluteLayout ALSubmitButtons;
        Button BTContinue;
        Button BTCancel;
        HomePage home;
        System.Threading.Timer t;
        public ProblemsPopup(int w, int h,HomePage home)
        {
            // The box is 60 narrower than the width passed in, and every control built below sizes
            // itself from this reduced w.
            this.w = w-60;
            this.h = h;

            this.home = home;
            // Container must exist before InitializeComponents runs, since that method adds the
            // search box, the cross image and the list to it.
            Container = new AbsoluteLayout
            {
                WidthRequest = this.w,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
            };
            InitializeComponents();
            Settings.SetFont(ref Container);
            StackLayout SL = new StackLayout();
            // A transparent spacer a quarter of the passed height tall pushes the box down from
            // the top of the stack.
            SL.Children.Add(new CustomLabel { HeightRequest =h/4, BackgroundColor = Color.Transparent });
            SL.Children.Add(Container);
            // ALSubmitButtons is only created inside InitializeComponents, so it can be added only
            // after that call.
            SL.Children.Add(ALSubmitButtons);
          
            this.Content = SL;
        }

        private void InitializeComponents()
        {
            double font = Settings.FontSize;
            int entryHeight = 45;
            int cellHeight = 23;
           
            double currentY = 0;
            ESearch = new Entry
            {
                WidthRequest = w,
                HeightRequest = entryHeight,
                Placeholder = "Search",
                Text = "",

                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = font,
                FontFamily = Settings.EnglishFontFamily,
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 0),
            };
            Container.Children.Add(ESearch, new Point(0, currentY));
            ImgCancel = new CachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = ImageSource.FromResource("norroRex.Images.delete.png"),
            };
            // Places the 30-wide cross over the right end of the search box, so for w = 300 it
            // sits at x = 270.
            Container.Children.Add(ImgCancel, new Point(ESearch.WidthRequest - ImgCancel.WidthRequest, currentY));

            LVSearchResult = new ListView
            {
                WidthRequest = w,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White,
                RowHeight = cellHeight + 10,
                HeightRequest = 200,
            };
            // These static Settings values carry the popup width and the row heights, and they are
            // set before the row template is assigned.
            Settings.width = w;
            Settings.height = cellHeight;
            Settings.TechnicianViewWidth = w;
            Settings.TechnicianViewHeight = LVSearchResult.RowHeight;
            LVSearchResult.ItemTemplate = new DataTemplate(typeof(MultiSelectView));
            // The list starts 43 units down, two above the bottom of the 45-high search box, so
            // the two overlap slightly.
            currentY += entryHeight - 2;
            Container.Children.Add(LVSearchResult, new Point(0, currentY));
         
            ALSubmitButtons = new AbsoluteLayout
            {
                WidthRequest = w,
                HeightRequest = entryHeight,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            BTCancel = new Button
            {
                WidthRequest = (w / 2.0) - 2.5,
                HeightRequest = entryHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.DarkColor,
                FontSize = font,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Cancel" ,
                FontAttributes = FontAttributes.Bold ,
            };
            ALSubmitButtons.Children.Add(BTCancel, new Point(0, 0));
            BTContinue = new Button
            {
                WidthRequest = (w / 2.0) -2.5,
                HeightRequest = entryHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = font,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Save",
                FontAttributes = FontAttributes.Bold ,
            };
            // The extra 5 leaves a gap between the buttons; each is half the width minus 2.5, so
            // both fit exactly in w.
            ALSubmitButtons.Children.Add(BTContinue, new Point(BTCancel.WidthRequest + 5, 0));
            ImgCancel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => ImgCancelClickAsync()) });
            LVSearchResult.ItemSelected += LVSearchResult_ItemSelected;
            LVSearchResult.ItemTapped += LVSearchResult_ItemTapped;
            ESearch.TextChanged += ESearch_TextChanged;
            BTCancel.Clicked += BTCancel_ClickedAsync;
            BTContinue.Clicked += BTContinue_ClickedAsync;
        }
    

        private void LVSearchResult_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MultiSelectViewItem Item = (MultiSelectViewItem)e.Item;
          
           
        }

        private async void BTContinue_ClickedAsync(object sender, EventArgs e)
        {
            
            SelectedItems = new List<SelectionItem>();
            // An item counts as ticked when its tick, kept from the rows of every search text, is
            // the Pass image.
            foreach (MultiSelectViewItem item in ProblemViewItemList) Ticks[item.Index] = item.ImgSelected;
            // Walks SelectionList by position. For a ticked item the inner loop reuses i to scan
            // the whole list, and j restores it afterwards, so the outer walk carries on from the
            // ticked item.
            for (int i = 0; i < SelectionList.Count; i++)
            {
                if (Ticks.TryGetValue(i, out ImageSource tick) && tick == MultiSelectView.Pass)
                {
                    int j = i;
                    string Key = SelectionList[i].Name.Trim();
                    // Every item whose trimmed name equals the ticked one's is added, ticked or
                    // not: with "Leak" at 0 and "Leak " at 3, ticking 0 adds both.
                    for (i = 0; i < SelectionList.Count; i++)
                    {
                        if (SelectionList[i].Name.Trim() == Key)
                        {
                            // Only an empty or null Status becomes "Selected"; an item that
                            // already has a Status keeps it.
                            if(SelectionList[i].Status == "" || SelectionList[i].Status == null)
                            {
                                SelectionList[i].Status = "Selected";
                            }
                            SelectedItems.Add(SelectionList[i]);
                        }
                    }
                    i = j;
                }

            }
            // With nothing ticked, SelectedItems goes back to null and a message is left in
            // Settings.Message. The popup stays open because the method returns before closing it.
            if (SelectedItems.Count < 1)
            {
                SelectedItems =null;
                Settings.Message = "Please select 1 problem at least";
                return;
            }

            
            await home.Navigation.PopPopupAsync();
        }

        private async void BTCancel_ClickedAsync(object sender, EventArgs e)
        {
            // A null SelectedItems marks that the popup closed without a choice, the same as the
            // cross image and the back button.
            SelectedItems = null;
            await home.Navigation.PopPopupAsync();
        }

        private void LVSearchResult_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps a tapped row from staying highlighted.
            ListView LV = (ListView)sender;
            LV.SelectedItem = null;
        }

        private async Task ImgCancelClickAsync()
        {
            SelectedItems = null;
            await home.Navigation.PopPopupAsync();
        }
        private void GetSearchItems()
        {
            // The ticks of the rows about to be discarded are saved first. Without this step,
            // ticks on rows that the new search text hides would be lost.
            foreach (MultiSelectViewItem item in ProblemViewItemList) Ticks[item.Index] = item.ImgSelected;
            ProblemViewItemList = new List<MultiSelectViewItem>();
            // Reset together with the item list; MultiSelectViewList is expected to hold the
            // rendered rows of the current filter, whose ticks are kept above.
            Settings.MultiSelectViewList = new List<MultiSelectView>();
            for (int i = 0; i < SelectionList.Count; i++)
            {
                // Matching is a case-insensitive substring test on the name, and empty text
                // matches every item. With the names "Noise", "Leak" and "No power" and the text
                // "no", rows are made for positions 0 and 2, and each row carries its position as
                // Index.
                var q = ESearch.Text.ToUpper();

                if (SelectionList[i].Name.ToUpper().Contains(q))
                {
                    int j = i;
                    var FT = Settings.SetFormattedText("", SelectionList[i].Name, Color.Blue, Color.Black);
                    // A row takes its saved tick if it has one. Otherwise an item with a non-empty
                    // Status starts ticked and the rest start unticked.
                    ProblemViewItemList.Add(new MultiSelectViewItem
                    {
                        Name = FT,
                        ImgSelected = Ticks.TryGetValue(i, out ImageSource tick) ? tick : !string.IsNullOrEmpty(SelectionList[i].Status) ? MultiSelectView.Pass : MultiSelectView.PassUn,
                        Index = j,
                    });
                }
            }
            LVSearchResult.ItemsSource = ProblemViewItemList;
        }



        /// <summary>
        /// Every keystroke rebuilds all rows from the whole SelectionList.
        /// </summary>
        private void ESearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            StartSearch();
        }
        private void StartSearch()
        {
            GetSearchItems();

        }
        protected override bool OnBackButtonPressed()
        {
            // SelectedItems is cleared before the base decides whether the page closes.
            SelectedItems = null ;
            return base.OnBackButtonPressed();
        }
        
        protected override bool OnBackgroundClicked()
        {
            // On iOS a background tap follows the base behaviour. On other platforms, returning
            // false keeps the popup open.
            bool IsIOS = false;
          
            Device.OnPlatform(
                   iOS: () =>
                   {
                       IsIOS = true;
                   });
            
            if (IsIOS)
                
                return base.OnBackgroundClicked();
            return false;
        }
    }
    
}
