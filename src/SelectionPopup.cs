/*
 * Shows a popup with a search box, a cancel image and a list of choices, and records which choice
 * the user taps. Assigning SelectionList builds the rows. Each keystroke in the box refilters them
 * from a full snapshot, so rows keep their place in SelectionList. Tapping a row stores its text
 * and position in SelectedItem and SelectedIndex and closes the popup through the home page's
 * navigation. Tapping the cancel image closes it without changing either field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Extensions;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;

namespace norroRex
{
    public class SelectionPopup : PopupPage
    {
        /// <summary>
        /// w is the width passed in minus 60, and it sets the width of the container, search entry
        /// and list; h is kept as passed and only sizes the top spacer.
        /// </summary>
        int w, h;

        AbsoluteLayout Container;

        Entry ESearch;

        FFImageLoading.Forms.CachedImage ImgCancel;

        ListView LVSearchResult;

        List<SelectionViewItem> SearchList;

        SelectionViewItem[] allItems;

		/// <summary>
		/// The setter rebuilds the rows at once, so the list shows every choice again, whatever is
		/// typed in the search box.
		/// </summary>
		public string[] SelectionList { get { return selectionList; } set { selectionList = value; GetSearchItems(); } }
		public string ESearchPlaceHolder { get { return eSearchPlaceHolder; } set { eSearchPlaceHolder = value; ESearch.Placeholder = value; } }

        string[] selectionList = new string[] { };

		string eSearchPlaceHolder = "Search";

        public string SelectedItem = "";

        /// <summary>
        /// Stays -1 and SelectedItem stays empty until a row is tapped; closing through the cancel
        /// image leaves both unchanged.
        /// </summary>
        public int SelectedIndex = -1;

		public string Tag = "";

		HomePage home;

		public SelectionPopup(int w, int h,HomePage home)
        {
            // For example, a width of 400 gives a popup 340 wide, leaving a 30-unit margin on each
            // side when centred.
            this.w = w - 60;
            this.h = h;



			this.home = home;



			Container = new AbsoluteLayout() { WidthRequest = this.w, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent };
			InitializeComponents();
			Settings.SetFont(ref Container);
			StackLayout s = new StackLayout();
            // The transparent label pushes the popup a quarter of the given height down from the
            // top.
            s.Children.Add(new CustomLabel() { HeightRequest = h / 4, BackgroundColor = Color.Transparent });
            s.Children.Add(Container);
            Content = s;
		}

		void InitializeComponents()
		{
			double font = Settings.FontSize;
			int entryHeight = 45, entryWidth = w, cellHeight = 23;
			double currentY = 0;



			ESearch = new Entry { WidthRequest = entryWidth, HeightRequest = entryHeight, Placeholder = "Search", HorizontalTextAlignment = TextAlignment.Start, FontSize = font, FontFamily = Settings.EnglishFontFamily, BackgroundColor = Color.White, Margin = new Thickness(0) };
			Container.Children.Add(ESearch, new Point(0, currentY));



			ImgCancel = new FFImageLoading.Forms.CachedImage { WidthRequest = 30, HeightRequest = 30, Source = ImageSource.FromResource("norroRex.Images.delete.png") };
			// The cancel image sits inside the right end of the entry: with w = 340 it is placed
			// at x = 310.
			Container.Children.Add(ImgCancel, new Point(ESearch.WidthRequest - ImgCancel.WidthRequest, currentY));

			LVSearchResult = new ListView() { WidthRequest = entryWidth, Margin = new Thickness(0), BackgroundColor = Color.Transparent, HeightRequest = 200, RowHeight = cellHeight + 10 };
            // The row size is stored in the shared Settings fields before the SelectionView
            // template is assigned.
            Settings.width = entryWidth; Settings.height = cellHeight;
            LVSearchResult.ItemTemplate = new DataTemplate(typeof(SelectionView));
			// The list starts 43 units down, so it overlaps the 45-high entry by 2.
			currentY += entryHeight - 2;
			Container.Children.Add(LVSearchResult, new Point(0, currentY));

			GetSearchItems();

			ImgCancel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgCancelClickAsync()) });
			LVSearchResult.ItemTapped += LVSearchResult_ItemTappedAsync;
			ESearch.TextChanged += ESearch_TextChanged;
		}

		async Task ImgCancelClickAsync()
		{
			await home.Navigation.PopPopupAsync();
		}

		async void LVSearchResult_ItemTappedAsync(object sender, ItemTappedEventArgs e)
		{
			SelectionViewItem item = (SelectionViewItem)e.Item;
			// item.Index is the row's position in the full list, so a filtered tap still maps back
			// correctly: with {"Apple","Banana","Cherry"} and the query "an", only Banana shows,
			// and tapping it gives SelectedItem "Banana" and SelectedIndex 1.
			SelectedItem = SelectionList[item.Index];
			SelectedIndex = item.Index;
			await home.Navigation.PopPopupAsync();
		}

		/// <summary>
		/// Each row keeps its original index. allItems holds a separate snapshot of all rows, and
		/// StartSearch always filters from that snapshot rather than from the list currently on
		/// screen.
		/// </summary>
		void GetSearchItems()
		{
			SearchList = new List<SelectionViewItem>();
			for (int i = 0; i < SelectionList.Length; i++)
			{
				SearchList.Add(new SelectionViewItem { Text = "  " + SelectionList[i], Index = i });
			}
			allItems = new SelectionViewItem[SearchList.Count];
			SearchList.CopyTo(allItems);
			LVSearchResult.ItemsSource = SearchList;
        }

        void ESearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartSearch();
        }

        void StartSearch()
        {
            List<SelectionViewItem> SearchedList = new List<SelectionViewItem>();
            for (int i = 0; i < allItems.Length; i++)
            {
                // The match ignores case and is tested against the text with its two leading
                // spaces, so an empty query keeps every row.
                if (allItems[i].Text.ToUpper().Contains(ESearch.Text.ToUpper()))
                    SearchedList.Add(allItems[i]);
            }
            LVSearchResult.ItemsSource = SearchedList;
        }

		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}

		protected override bool OnBackgroundClicked()
		{
			bool IsIOS = false;
			// The single action passed is the iOS action, so IsIOS becomes true only on iOS; on
			// other platforms the method returns false without calling the base.
			Device.OnPlatform(() =>
			{
				IsIOS = true;
			});
			return IsIOS && base.OnBackgroundClicked();
		}
	}
}
