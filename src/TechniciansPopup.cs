/*
 * Shows a popup where the user searches a list of technicians by name, ticks some of them, and
 * then saves or cancels. Setting SelectionList, and every change of the search text, rebuilds the
 * list rows from the names that contain the text. The Ticks dictionary carries each row's tick
 * across filters, keyed by its index in SelectionList. Save gathers the ticked technicians into
 * SelectedItems and closes the popup through the home page's navigation, while Cancel, the cancel
 * icon and the back button leave SelectedItems null. SelectionList must be set after construction,
 * because building the rows reads the search box that the constructor creates.
 */
using FFImageLoading.Forms;
using ZXing.Mobile;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
namespace norroRex
{
    public class TechniciansPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        int w, h;
        AbsoluteLayout Container;
        List<RequestTechnician> selectionList;
        CachedImage ImgCancel;
        Entry ESearch;
        ListView LVSearchResult;
        /// <summary>
        /// Holds the result the caller reads after the popup closes: null after cancel, back, or a
        /// save with nothing ticked; otherwise the ticked technicians together with every entry
        /// sharing their trimmed names.
        /// </summary>
        List<RequestTechnician> selectedItems;
        AbsoluteLayout ALSubmitButtons;
        Button BTContinue, BTCancel;
        /// <summary>
        /// Assigning the list at once rebuilds the rows under the current search text.
        /// </summary>
        public List<RequestTechnician> SelectionList { get { return selectionList; } set { selectionList = value; GetSearchItems(); } }
        System.Threading.Timer t;
        /// <summary>
        /// These are the rows shown now, and each row's Index points back into SelectionList, so
        /// taps and Save can reach the technician behind a filtered row.
        /// </summary>
        public List<MultiSelectViewItem> TechnicianViewItemList = new List<MultiSelectViewItem>();
        // The tick of each SelectionList index, kept from the rows of every filter.
        Dictionary<int, ImageSource> Ticks = new Dictionary<int, ImageSource>();
        public string Tag = "";
        /// <summary>
        /// The setter writes through to the search box, so a new placeholder shows at once.
        /// </summary>
        public string ESearchPlaceHolder { get => eSearchPlaceHolder; set { eSearchPlaceHolder = value; ESearch.Placeholder = value; } }
        public List<RequestTechnician> SelectedItems { get => selectedItems; set => selectedItems = value; }

        HomePage home;
        string eSearchPlaceHolder = "Search";
        public TechniciansPopup(int w, int h, HomePage home)
        {

            // The content is 60 narrower than the width given, so 360 gives w = 300, and every
            // control below is sized from it.
            this.w = w - 60;
            this.h = h;
            this.home = home;
            Container = new AbsoluteLayout { WidthRequest = this.w, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent };
            InitializeComponents();
            Settings.SetFont(ref Container);
            // A transparent label a quarter of h tall pushes the search box and list down, with
            // the Cancel and Save bar below them.
            StackLayout mainstack = new StackLayout
            {
                Children = {
                      new CustomLabel { HeightRequest=h/4, BackgroundColor=Color.Transparent},
                     Container,
                     ALSubmitButtons
                }
            };

            Content = mainstack;
        }
        private void InitializeComponents()
        {
            double fontsize = Settings.FontSize;
            int entryHeight = 45;
            int cellHeight = 23;
            double currentY = 0;

            ESearch = new Entry { WidthRequest = w, HeightRequest = entryHeight, Placeholder = "Search", Text = "", HorizontalTextAlignment = TextAlignment.Start, FontSize = fontsize, FontFamily = Settings.EnglishFontFamily, BackgroundColor = Color.White, Margin = new Thickness(0, 0, 0, 0) };

            Container.Children.Add(ESearch, new Xamarin.Forms.Point(0, currentY));

            ImgCancel = new CachedImage { WidthRequest = 30, HeightRequest = 30, Margin = new Thickness(0, 0, 0, 0), Source = ImageSource.FromResource("norroRex.Images.delete.png") };


            // The cancel icon sits over the right end of the search box: with w = 300 it is
            // placed at x = 270.
            Container.Children.Add(ImgCancel, new Xamarin.Forms.Point(ESearch.WidthRequest - ImgCancel.WidthRequest, currentY));



            LVSearchResult = new ListView { WidthRequest = w, Margin = new Thickness(0, 0, 0, 0), BackgroundColor = Color.White, RowHeight = cellHeight + 10, HeightRequest = 200 };

            // The row size is also recorded in the shared static Settings; each row is 23 + 10 =
            // 33 high.
            Settings.width = w;
            Settings.height = cellHeight;
            Settings.TechnicianViewWidth = w;
            Settings.TechnicianViewHeight = LVSearchResult.RowHeight;
            LVSearchResult.ItemTemplate = new DataTemplate(typeof(MultiSelectView));

            // The list starts at 45 - 2 = 43, so it overlaps the 45-high search box by 2 units.
            currentY = currentY + entryHeight - 2;

            Container.Children.Add(LVSearchResult, new Xamarin.Forms.Point(0, currentY));

            ALSubmitButtons = new AbsoluteLayout { WidthRequest = w, HeightRequest = entryHeight, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Center };
            BTCancel = new Button { WidthRequest = w / 2d - 2.5, HeightRequest = entryHeight, TextColor = Color.White, BackgroundColor = Settings.DarkColor, FontSize = fontsize, Margin = new Thickness(0, 0, 0, 0), Text = "Cancel", FontAttributes = FontAttributes.Bold };
            ALSubmitButtons.Children.Add(BTCancel, new Xamarin.Forms.Point(0, 0));
            BTContinue = new Button { WidthRequest = w / 2d - 2.5, HeightRequest = entryHeight, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = fontsize, Margin = new Thickness(0, 0, 0, 0), Text = "Save", FontAttributes = FontAttributes.Bold };
            // The two buttons each take half the width less 2.5, leaving a 5-unit gap: with w =
            // 300 they are 147.5 wide and Save starts at 152.5.
            ALSubmitButtons.Children.Add(BTContinue, new Xamarin.Forms.Point((BTCancel.WidthRequest + 5), 0));

            // Tapping the cancel icon closes the popup just as Cancel does; the command starts the
            // task without awaiting it.
            var tgr = new TapGestureRecognizer();
            tgr.Command = new Command(() => { ImgCancelClickAsync(); });
            ImgCancel.GestureRecognizers.Add(tgr);

            LVSearchResult.ItemSelected += LVSearchResult_ItemSelected;
            LVSearchResult.ItemTapped += LVSearchResult_ItemTapped;
            ESearch.TextChanged += ESearch_TextChanged;
            BTCancel.Clicked += BTCancel_ClickedAsync;
            BTContinue.Clicked += BTContinue_ClickedAsync;

        }

        /// <summary>
        /// Shows a technician's status and remarks on tap, but only when the status is set and is
        /// not the "Selected" mark that Save writes.
        /// </summary>
        async void LVSearchResult_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MultiSelectViewItem mw = (MultiSelectViewItem)e.Item;
            RequestTechnician rt = SelectionList[mw.Index];
            if (!string.IsNullOrWhiteSpace(rt.Status) && rt.Status != "Selected")
                await DisplayAlert(rt.Name, "Status: " + rt.Status + "\nRemarks: " + rt.Remarks, "Ok");
        }
        async void BTContinue_ClickedAsync(object sender, EventArgs e)
        {
            SelectedItems = new List<RequestTechnician>();
            // Rows of the current filter are copied into Ticks first, so ticks changed since the
            // last rebuild count too.
            foreach (MultiSelectViewItem item in TechnicianViewItemList) Ticks[item.Index] = item.ImgSelected;
            for (int i = 0; i < SelectionList.Count; i++)
            {
                // Only technicians whose tick is the Pass source count as chosen, those ticked
                // under an earlier search text included.
                if (Ticks.TryGetValue(i, out ImageSource tick) && tick == MultiSelectView.Pass)
                {
                    // Every entry whose trimmed name matches a ticked one is taken. For example,
                    // ticking "Ann" at index 0 also takes "Ann " at index 2. An empty or null
                    // status becomes "Selected", while a status such as "Busy" is kept.
                    string s = SelectionList[i].Name.Trim();

                    for (int p = 0; p < SelectionList.Count; p++)
                    {
                        if (SelectionList[p].Name.Trim() == s)
                        {
                            if (SelectionList[p].Status == "" || SelectionList[p].Status == null)
                                SelectionList[p].Status = "Selected";
                            SelectedItems.Add(SelectionList[p]);
                        }
                    }
                }
            }
            // With nothing ticked the popup stays open, SelectedItems is null, and the prompt is
            // left in Settings.Message.
            if (SelectedItems.Count < 1)
            {
                SelectedItems = null;
                Settings.Message = "Please select 1 technician at least";
            }
            else
                await home.Navigation.PopPopupAsync();
        }
        /// <summary>
        /// Cancel discards any ticks by leaving SelectedItems null before closing.
        /// </summary>
        async void BTCancel_ClickedAsync(object sender, EventArgs e)
        {
            SelectedItems = null;
            await home.Navigation.PopPopupAsync();
        }
        /// <summary>
        /// Clearing the selection right away keeps rows from staying highlighted; taps are handled
        /// in ItemTapped instead.
        /// </summary>
        void LVSearchResult_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView lv = (ListView)sender;
            lv.SelectedItem = null;
        }
      
        async Task ImgCancelClickAsync()
        {
            SelectedItems = null;
            await home.Navigation.PopPopupAsync();
        }
        /// <summary>
        /// Matching is case-insensitive containment. With the text "an", "Dan" and "Anne" are shown
        /// and "Bob" is not, and an empty text shows everyone.
        /// </summary>
        void GetSearchItems()
        {
            // Ticks from the outgoing rows are saved before the row list is replaced, so they
            // survive the new filter.
            foreach (MultiSelectViewItem item in TechnicianViewItemList) Ticks[item.Index] = item.ImgSelected;
            TechnicianViewItemList = new List<MultiSelectViewItem>();
            // The shared MultiSelectViewList is replaced with an empty list on each rebuild.
            Settings.MultiSelectViewList = new List<MultiSelectView>();
            for (int i = 0; i < SelectionList.Count; i++)
            {
                string s = ESearch.Text.ToUpper();
                if (SelectionList[i].Name.ToUpper().Contains(s))
                {
                    // j copies i, so the row keeps the SelectionList index it was built from.
                    int j = i;
                    FormattedString fStr = Settings.SetFormattedText("", SelectionList[i].Name, Color.Blue, Color.Black);
                    // A row keeps the tick it had under an earlier search text. Otherwise any status
                    // other than "" or null shows ticked, so a freshly loaded technician with a
                    // null status shows unticked, as Save reads it.
                    TechnicianViewItemList.Add(new MultiSelectViewItem { Name = fStr, ImgSelected = Ticks.TryGetValue(i, out ImageSource tick) ? tick : !string.IsNullOrEmpty(SelectionList[i].Status) ? MultiSelectView.Pass : MultiSelectView.PassUn, Index = j });
                }
            }

            // Assigning the new list as ItemsSource makes the ListView show the rebuilt rows.
            LVSearchResult.ItemsSource = TechnicianViewItemList;
        }

        /// <summary>
        /// Each change of the text refilters the whole list through StartSearch and GetSearchItems.
        /// </summary>
        private void ESearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartSearch();

        }
        void StartSearch()
        {
            GetSearchItems();

        }
        /// <summary>
        /// The back button counts as cancel, so the result is cleared before the base handling
        /// runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            SelectedItems = null;
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// On iOS a tap on the background uses the base handling; on the other platforms it returns
        /// false instead.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            bool IsIOS = false;
            Device.OnPlatform(
                           Android: () => { },
                           WinPhone: () => { },
                           iOS: () => { IsIOS = true; });

            if (IsIOS == true)
                return base.OnBackgroundClicked();
            else
                return false;
        }
    }
}
