/*
 * Builds and drives a lease receipts screen. It has a fixed title bar with a back button, a card
 * of twelve detail labels, and a scrolled area holding two list views: one for lease receipts and
 * one for additional amounts. The user picks a property and then a unit through SelectionPopup
 * instances, whose Disappearing handler stores SelectedProperty and SelectedUnit and calls
 * LoadLeaseAgreements, which fetches both lists from Settings.GetLeaseReceiptsAsync. Assigning
 * LeaseReceiptList or AdditionalAmountList rebuilds the matching list view through StartSearch or
 * StartSearchAD, and CalculateTotalPaidAmount then fills the detail labels from SelectedUnit and
 * the two lists. ResetScreen clears the screen and preselects what it can, and tapping a receipt
 * hands it to Settings.leaseRecieptScreen and swaps the host page's content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// It builds its views for a HomePage passed in: MainLayout is the root it exposes, and the
    /// page reference is used for popups, navigation and back handling.
    /// </summary>
    public class LeaseAgreementsScreen
    {
        /// <summary>
        /// Scroll wraps Container, so only the list area in the grid's last row scrolls, while the
        /// title bar and details card stay fixed above it.
        /// </summary>
        public ScrollView Scroll = new ScrollView();
        /// <summary>
        /// Screen width and height from the caller; h is only used to position the loading
        /// indicator.
        /// </summary>
        private int w; private int h;
        public Grid MainLayout;
        private AbsoluteLayout Container; private AbsoluteLayout MenuBar; private CachedImage ImgBack;
        private HomePage home;
        public CustomLabel LBTop;

        private StackLayout SLDetails;
        private Frame FDetails;
        private AbsoluteLayout ALDetails;
        private CustomLabel LBProperty;
        private CustomLabel LBUnitNo;

        /// <summary>
        /// AILoadingLocation is kept so RedrawAILoading can re-add the indicator at its original
        /// spot.
        /// </summary>
        private ActivityIndicator AILoading; private Point AILoadingLocation;

        private Color MainColor = Settings.MainColor; private Color CustomLabelColor = Xamarin.Forms.Color.Black; private Color ButtonColor = Settings.DarkColor;
        /// <summary>
        /// Busy flag. LoadLeaseAgreements clears it while a request is awaited, so calls made
        /// during that time return false without starting a second request.
        /// </summary>
        bool IsReady = true;
        /// <summary>
        /// Both selections start as new empty objects rather than null. The property-picker path
        /// sets SelectedUnit to null when a unit must still be chosen, and ResetScreen sets
        /// SelectedProperty to null when it cannot choose a property.
        /// </summary>
        CustomerUnit SelectedUnit = new CustomerUnit();
        CustomerProperty SelectedProperty = new CustomerProperty();
        /// <summary>
        /// CustomLabelheight (23) sizes the title bar and the list rows, while the detail labels
        /// use Settings.CustomLabelheight instead.
        /// </summary>
        int CustomLabelheight;
        int width;
        private CustomLabel LBNoStrories;
        private ListView LVLeaseAgreements;
        private CustomLabel LBNoStrories2;
        private ListView LVAD;
        /// <summary>
        /// Every assignment rebuilds the receipts list view via StartSearch, so assigning an empty
        /// array is how that list gets cleared.
        /// </summary>
        private LeaseReceipt[] leaseReceiptList; public LeaseReceipt[] LeaseReceiptList { get { return leaseReceiptList; } set { leaseReceiptList = value; StartSearch(); } }
        private CustomLabel LBCustomerName;
        private CustomLabel LBMobileNumber;
        private CustomLabel LBLeaseNo;
        private CustomLabel LBStartDate;
        private CustomLabel LBExpiryDate;
        private CustomLabel LBRent;
        private CustomLabel LBVat;
        private CustomLabel LBAdditionalAmounts;
        private CustomLabel LBGrandTotalAmount;
        private CustomLabel LBPaidAmount;
        private Image ImgCall;
        /// <summary>
        /// View models built by StartSearch and StartSearchAD; both lists reuse
        /// LeaseReceiptViewItem.
        /// </summary>
        public List<LeaseReceiptViewItem> LeaseReceiptViewItemList { get; set; }
        public List<LeaseReceiptViewItem> ADViewItemList { get; set; }

        private AdditionalAmount[] additionalAmountList;

        /// <summary>
        /// Like LeaseReceiptList, each assignment runs StartSearchAD to rebuild the additional
        /// amounts list view.
        /// </summary>
        public AdditionalAmount[] AdditionalAmountList { get { return additionalAmountList; } set { additionalAmountList = value; StartSearchAD(); } }

        /// <summary>
        /// InitializeComponents must run before the grid rows are defined, because the row heights
        /// read LBTop and SLDetails and the grid adds MenuBar and SLDetails, all created there. The
        /// grid has three rows: title bar, details card, and a star-sized remaining row holding the
        /// scroll view.
        /// </summary>
        public LeaseAgreementsScreen(int w, int h, HomePage home)
        {
            // Sets the host page's background to black as a side effect.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w; this.h = h;
            Container = new AbsoluteLayout() { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid() { RowSpacing = 5, BackgroundColor = Settings.MainColor };
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = SLDetails.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SLDetails, 0, 1);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            Settings.SetFont(ref ALDetails);
        }

        void InitializeComponents()
        {
            double dFontSize = Settings.FontSize;

            // Content width is 20 less than the screen, for example 340 when w is 360.
            width = w - 20;
            CustomLabelheight = 23;
            MenuBar = new AbsoluteLayout() { BackgroundColor = Settings.MainColor, WidthRequest = w };
            // Title height is CustomLabelheight + 20 = 43, which also becomes the first grid row.
            LBTop = new CustomLabel { WidthRequest = w, HeightRequest = CustomLabelheight + 20, TextColor = Color.White, FontSize = dFontSize + 2, Text = "Lease Receipts", BackgroundColor = Settings.AppColor, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new CachedImage { Aspect = Aspect.AspectFit, Source = Xamarin.Forms.ImageSource.FromResource("norroRex.Images.Back.png") };
            // The back icon is square and 10 smaller than the title bar (33), so placed at (5, 5)
            // it leaves 5 above and below inside the 43-high bar.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // Running y offset for the twelve stacked detail labels, each
            // Settings.CustomLabelheight + 5 tall.
            double top = 0;
            // Twelve label rows plus 10 of padding; this also becomes the second grid row. For
            // Settings.CustomLabelheight = 25 that is 30 * 12 + 10 = 370.
            SLDetails = new StackLayout()
            {
                WidthRequest = w,
                HeightRequest = (Settings.CustomLabelheight + 5) * 12 + 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            ALDetails = new AbsoluteLayout() { WidthRequest = w - 20, HeightRequest = (Settings.CustomLabelheight + 5) * 12 };
            LBProperty = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "Select Property", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            Point Location = new Point(5, top);
            ALDetails.Children.Add(LBProperty, Location);

            LBUnitNo = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "Select Unit No", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBUnitNo, Location);

            ImgCall = new Image { Aspect = Aspect.AspectFit, Source = Xamarin.Forms.ImageSource.FromResource("norroRex.Images.Call.png") };
            // The call icon is two label rows tall and sits beside the property and unit labels,
            // with its right edge 15 short of the screen width.
            ImgCall.HeightRequest = Settings.CustomLabelheight * 2 + 5;
            ImgCall.WidthRequest = Settings.CustomLabelheight * 2 + 5;
            ALDetails.Children.Add(ImgCall, new Point(w - (15 + ImgCall.WidthRequest), 5));

            LBCustomerName = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBCustomerName, Location);

            LBMobileNumber = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBMobileNumber, Location);

            LBLeaseNo = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBLeaseNo, Location);

            LBStartDate = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBStartDate, Location);

            LBExpiryDate = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBExpiryDate, Location);

            LBRent = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = " Select LeaseAmount", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBRent, Location);

            LBVat = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBVat, Location);

            LBAdditionalAmounts = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBAdditionalAmounts, Location);

            LBGrandTotalAmount = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBGrandTotalAmount, Location);

            LBPaidAmount = new CustomLabel() { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = dFontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            top += Settings.CustomLabelheight + 5;
            Location = new Point(5, top);
            ALDetails.Children.Add(LBPaidAmount, Location);

            // The frame is 10 taller than the label layout and 10 narrower than the screen,
            // centred inside SLDetails.
            FDetails = new Frame() { Padding = new Thickness(0, 0, 0, 0), WidthRequest = w - 10, HeightRequest = ALDetails.HeightRequest + 10, OutlineColor = Color.Blue, HasShadow = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Content = ALDetails };
            SLDetails.Children.Add(FDetails);

            top = 0;
            // Header for the receipts list; LoadLeaseAgreements swaps its text for a no-receipts
            // message when a load returns nothing.
            LBNoStrories = new CustomLabel() { WidthRequest = width + 10, HeightRequest = Settings.CustomLabelheight, FontSize = dFontSize, Text = "Lease Receipts", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, IsVisible = true };
            Container.Children.Add(LBNoStrories, new Point(5, 5));

            top = 0;
            // Starts hidden until a load returns receipts. Each row is 4 * 23 + 10 = 102 high and
            // the view asks for 1.5 rows (153), so further rows scroll inside the list itself.
            LVLeaseAgreements = new ListView() { IsVisible = false, WidthRequest = width + 10, RowHeight = 4 * CustomLabelheight + 10, BackgroundColor = Color.Transparent };
            LVLeaseAgreements.HeightRequest = LVLeaseAgreements.RowHeight * 1.5d;
            // Row size is published through Settings. The additional amounts list below writes the
            // same values again, and both lists use LeaseReceiptView rows.
            Settings.LeaseReceiptViewWidth = width + 10; Settings.LeaseReceiptViewHeight = LVLeaseAgreements.RowHeight;


            LVLeaseAgreements.Margin = new Thickness(0, 0, 0, 0);
            LVLeaseAgreements.ItemTemplate = new DataTemplate(typeof(LeaseReceiptView));
            Container.Children.Add(LVLeaseAgreements, new Point(5, 5 + LBNoStrories.HeightRequest));
            // Only the receipts list handles taps; additional amount rows have no handler.
            LVLeaseAgreements.ItemTapped += LVLeaseAgreements_ItemTappedAsync;

            top = 0;
            LBNoStrories2 = new CustomLabel() { WidthRequest = width + 10, HeightRequest = Settings.CustomLabelheight, FontSize = dFontSize, Text = "Addional Amounts", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, IsVisible = true };
            // Positions come from summed fixed heights (5, header, list height, 5 spacing), so
            // nothing moves when a list is hidden.
            Container.Children.Add(LBNoStrories2, new Point(5, 5 + LBNoStrories.HeightRequest+LVLeaseAgreements.HeightRequest+5));

            top = 0;
            LVAD = new ListView() { IsVisible = false, WidthRequest = width + 10, RowHeight = 4 * CustomLabelheight + 10, BackgroundColor = Color.Transparent };
            LVAD.HeightRequest = LVAD.RowHeight * 1.5d;
            Settings.LeaseReceiptViewWidth = width + 10; Settings.LeaseReceiptViewHeight = LVAD.RowHeight;


            LVAD.Margin = new Thickness(0, 0, 0, 0);
            LVAD.ItemTemplate = new DataTemplate(typeof(LeaseReceiptView));
            Container.Children.Add(LVAD, new Point(5, 5 + LBNoStrories.HeightRequest + LVLeaseAgreements.HeightRequest+5+LBNoStrories2.HeightRequest));


            // The commands call the click methods without awaiting the async ones, so each command
            // returns before any popup is shown.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgBackClick();
                })
            });
            ImgCall.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgCallClick();
                })
            });
            LBProperty.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBPropertyClickAsync();
                })
            });
            LBUnitNo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBUnitNoClickAsync();
                })
            });

            // Scrolling moves the loading indicator by the offset, keeping it at the same place in
            // view.
            Scroll.Scrolled += Scroll_Scrolled;

            AILoading = new ActivityIndicator() { WidthRequest = w, Color = Color.Blue, IsRunning = false };
            // Uses integer division of h. For h = 800 the indicator sits at 400 - (43 + 60) = 297.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }


        /// <summary>
        /// Dials SelectedUnit.ContactNo through a tel: URI, skipped when no unit is selected; any
        /// exception from building or opening the URI is ignored.
        /// </summary>
        void ImgCallClick()
        {
            if (SelectedUnit != null)
            {
                try
                {
                    Device.OpenUri(new Uri("tel:" + SelectedUnit.ContactNo));
                }
                catch { }
            }
        }

        /// <summary>
        /// Opens a picker only when the customer has more than one property; with one or none, the
        /// tap does nothing.
        /// </summary>
        async Task LBPropertyClickAsync()
        {
            if (Settings.CustomerData.CustomerPropertyList.Count > 1)
            {
                SelectionPopup popup = new SelectionPopup(w, h, home) { Tag = "Property" };
                string[] SelectionList = new string[Settings.CustomerData.CustomerPropertyList.Count];
                for (int i = 0; i < SelectionList.Length; i++)
                {
                    // Names follow CustomerPropertyList order, so the popup's SelectedIndex maps
                    // straight back to that list; null names show as empty.
                    SelectionList[i] = Settings.CustomerData.CustomerPropertyList[i].PropertyName ?? "";
                }
                popup.SelectionList = SelectionList;
                await home.Navigation.PushPopupAsync(popup);
                // The handler is attached after the push completes, to a newly created popup each
                // time, so each popup gets it once.
                popup.Disappearing += SelectionPopup_DisappearingAsync;
            }
        }

        async Task LBUnitNoClickAsync()
        {
            // SelectedProperty is null until a property is chosen, which the branch below asks
            // for.
            if (SelectedProperty != null && SelectedProperty.CustomerUnitList.Count > 1)
            {
                // Same pattern as the property picker, listing UnitNo values so SelectedIndex
                // indexes CustomerUnitList.
                SelectionPopup popup = new SelectionPopup(w, h, home) { Tag = "UnitNo" };
                string[] SelectionList = new string[SelectedProperty.CustomerUnitList.Count];
                for (int i = 0; i < SelectionList.Length; i++)
                {
                    SelectionList[i] = SelectedProperty.CustomerUnitList[i].UnitNo ?? "";
                }
                popup.SelectionList = SelectionList;
                await home.Navigation.PushPopupAsync(popup);
                popup.Disappearing += SelectionPopup_DisappearingAsync;
            }
            else if (SelectedProperty == null)
            {
                // Only reached with no property chosen; a chosen property with one unit or none
                // makes the tap do nothing.
                Settings.Message = "Please select property before Unit No";
            }
        }

        /// <summary>
        /// Handles both pickers, told apart by Tag. An empty SelectedItem leaves every selection
        /// and label unchanged.
        /// </summary>
        private async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
        {
            SelectionPopup popup = (SelectionPopup)sender;
            if (popup.SelectedItem != "")
            {
                switch (popup.Tag)
                {
                    case "Property":
                        LBProperty.FormattedText = Settings.SetFormattedText("Property: ", popup.SelectedItem, Color.Blue, Color.Black);
                        int SelectedIndex = popup.SelectedIndex;
                        // SelectedIndex indexes the same list the popup names were built from.
                        SelectedProperty = Settings.CustomerData.CustomerPropertyList[SelectedIndex];
                        // A property with exactly one unit selects that unit and loads at once.
                        // Otherwise the unit, the detail labels and both lists are cleared until a
                        // unit is picked, which also covers a property with no units.
                        if (Settings.CustomerData.CustomerPropertyList[SelectedIndex].CustomerUnitList.Count == 1)
                        {
                            LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", SelectedProperty.CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                            SelectedUnit = SelectedProperty.CustomerUnitList[0];
                            LoadLeaseAgreements();
                        }
                        else
                        {
                            SelectedUnit = null;
                            LBUnitNo.TextColor = Settings.UnFocusColor;
                            // Setting Text back to the placeholder also makes LoadLeaseAgreements
                            // refuse to run, because it treats a non-null LBUnitNo.Text as no unit
                            // chosen.
                            LBUnitNo.Text = "Select Unit No";
                            LBStartDate.Text = LBExpiryDate.Text = LBRent.Text = LBCustomerName.Text = LBMobileNumber.Text = LBLeaseNo.Text = LBPaidAmount.Text = LBVat.Text = LBAdditionalAmounts.Text = LBGrandTotalAmount.Text = "";
                            // Going through the property setters blanks both list views along with
                            // the fields.
                            LeaseReceiptList = new LeaseReceipt[0];
                            AdditionalAmountList = new AdditionalAmount[0];
                        }
                        break;
                    case "UnitNo":
                        LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", popup.SelectedItem, Color.Blue, Color.Black);
                        // Reads SelectedProperty without a null check; the unit picker only opens
                        // when SelectedProperty is set.
                        SelectedUnit = SelectedProperty.CustomerUnitList[popup.SelectedIndex];
                        // Clears the receipts before the request; the additional amounts keep
                        // their old rows until a successful load replaces them.
                        LeaseReceiptList=new LeaseReceipt[0];
                        LoadLeaseAgreements();
                        break;
                }
            }
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Offsetting by ScrollY keeps the indicator fixed on screen while Container scrolls
            // beneath it.
            this.AILoading.TranslationY = e.ScrollY;
        }


        /// <summary>
        /// Re-adds the indicator at AILoadingLocation only if Container still holds it;
        /// TranslationY from scrolling is left unchanged.
        /// </summary>
        private void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }



        private void StartSearch()
        {
            // Builds one view item per receipt, keeping i as Index so a tapped row maps back to
            // LeaseReceiptList; a receipt number of "0" is shown blank.
            LeaseReceiptViewItemList = new List<LeaseReceiptViewItem>();
            for (int i = 0; i < LeaseReceiptList.Length; i++)
            {
                int index = i;
                FormattedString fsLeaseReceiptNo = Settings.SetFormattedText("Lease Receipt No: ", LeaseReceiptList[i].LeaseReceiptNo== "0" ? "" : LeaseReceiptList[i].LeaseReceiptNo, Color.Blue, Color.Black);
                FormattedString fsDate = Settings.SetFormattedText("Receipt Date: ", LeaseReceiptList[i].Date, Color.Blue, Color.Black);
                FormattedString fsChequeDate = Settings.SetFormattedText("Cheque Date: ", LeaseReceiptList[i].ChequeDate, Color.Blue, Color.Black);
                FormattedString fsPaidAmount = Settings.SetFormattedText("Paid Amount: ", LeaseReceiptList[i].PaidAmount , Color.Blue, Color.Black);
                
                LeaseReceiptViewItemList.Add(new LeaseReceiptViewItem() { LeaseReceiptNo = fsLeaseReceiptNo, Date = fsDate, PaidAmount = fsPaidAmount, ChequeDate = fsChequeDate, Index = index });
            }
            // A new List is assigned each time, so the ListView picks up changes through
            // ItemsSource rather than collection notifications.
            LVLeaseAgreements.ItemsSource = LeaseReceiptViewItemList;
        }
        /// <summary>
        /// Reuses the receipt row layout for additional amounts: Description fills the receipt
        /// number slot, Amount the date slot, VAT the cheque date slot and Total the paid amount
        /// slot.
        /// </summary>
        private void StartSearchAD()
        {
            ADViewItemList = new List<LeaseReceiptViewItem>();
            for (int i = 0; i < AdditionalAmountList.Length; i++)
            {
                int index = i;
                FormattedString fsLeaseReceiptNo = Settings.SetFormattedText("Description: ", AdditionalAmountList[i].Description, Color.Blue, Color.Black);
                FormattedString fsDate = Settings.SetFormattedText("Amount: ", AdditionalAmountList[i].Amount, Color.Blue, Color.Black);
                FormattedString fsChequeDate = Settings.SetFormattedText("Vat: ", AdditionalAmountList[i].VAT, Color.Blue, Color.Black);
                FormattedString fsPaidAmount = Settings.SetFormattedText("Total: ", AdditionalAmountList[i].Total, Color.Blue, Color.Black);

                ADViewItemList.Add(new LeaseReceiptViewItem() { LeaseReceiptNo = fsLeaseReceiptNo, Date = fsDate, PaidAmount = fsPaidAmount, ChequeDate = fsChequeDate, Index = index });
            }
            LVAD.ItemsSource = ADViewItemList;
        }

        /// <summary>
        /// Index comes from StartSearch and matches LeaseReceiptList, since the setter rebuilds
        /// ItemsSource whenever that array changes.
        /// </summary>
        private async void LVLeaseAgreements_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            int Index = ((LeaseReceiptViewItem)e.Item).Index;
            LeaseReceipt selectedItem = LeaseReceiptList[Index];
            // Hands the receipt to the shared receipt screen and replaces the host page's content
            // with that screen's layout.
            Settings.leaseRecieptScreen.LeaseReceipt = selectedItem;
            home.Content = Settings.leaseRecieptScreen.MainLayout;
        }

        void ImgBackClick()
        {
            // Routes the back icon through the page's own back-button handling.
            home.SendBackButtonPressed();
        }
        /// <summary>
        /// Returns true only when a request ran and returned data. It returns false when validation
        /// fails, when a load is already running, or when the fetch returns null.
        /// </summary>
        public async Task<bool> LoadLeaseAgreements()
        {
            bool IsValid = true;
            // Validation reads the labels, not SelectedProperty or SelectedUnit. Any non-null
            // Text, such as a placeholder, counts as nothing chosen, while the selection paths
            // assign FormattedText instead of Text. Only the first failing check sets its message.
            if (LBProperty.Text != null)
            {
                IsValid = false;
                Settings.Message = "Please select Property";
            }
            else if (LBUnitNo.Text != null)
            {
                IsValid = false;
                Settings.Message = "Please select Unit No";
            }
            // IsReady keeps overlapping calls out: while one request is awaited, any other call
            // falls through to return false.
            if (IsReady & IsValid)
            {
                Settings.Message = "";
                IsReady = false;
                AILoading.IsRunning = true;
                string strUnitNo = SelectedUnit.UnitNo;
                // The unit number and its RefNo are the two keys sent to the fetch.
                string strContractReference = SelectedUnit.RefNo;

                LeaseAgreementDetails leaseDetails = await Settings.GetLeaseReceiptsAsync(strUnitNo, strContractReference);
                if (leaseDetails != null)
                {
                    // Assigning the lists rebuilds both list views. This must happen before
                    // CalculateTotalPaidAmount, which sums these same arrays.
                    LeaseReceiptList = leaseDetails.LeaseReceipts;
                    AdditionalAmountList = leaseDetails.AdditionalAmounts;
                    CalculateTotalPaidAmount();
                    // An empty result hides the list and swaps the header for a message. The list
                    // views start hidden, so they only appear after a load that has rows.
                    if (LeaseReceiptList.Length == 0)
                    {
                        LVLeaseAgreements.IsVisible = false;
                        LBNoStrories.Text = "There is no receipts yet.";
                    }
                    else
                    {
                        LVLeaseAgreements.IsVisible = true;
                        LBNoStrories.Text = "Lease Receipts";
                    }
                    if (AdditionalAmountList.Length == 0)
                    {
                        LVAD.IsVisible = false;
                        LBNoStrories2.Text = "There is no Additional Amounts.";
                    }
                    else
                    {
                        LVAD.IsVisible = true;
                        LBNoStrories2.Text = "Additional Amounts";
                    }
                    IsReady = true;
                    AILoading.IsRunning = false;
                    return true;
                }
                else
                {
                    // A null result is reported as a connection problem, and the lists keep
                    // whatever they held before.
                    Settings.Message = "Please check your internet connection";
                    IsReady = true;
                    AILoading.IsRunning = false;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the detail labels with totals computed from the loaded lists and with unit details
        /// copied from SelectedUnit.
        /// </summary>
        private void CalculateTotalPaidAmount()
        {
            decimal TotalReceipt = 0;
            decimal TotalAD = 0;
            for (int i = 0; i < LeaseReceiptList.Length; i++)
            {
                // TryParse uses the current culture, and an empty or non-numeric PaidAmount counts
                // as zero.
                decimal.TryParse(LeaseReceiptList[i].PaidAmount, out decimal paid);
                TotalReceipt += paid;
            }
            for (int i = 0; i < AdditionalAmountList.Length; i++)
            {
                // Additional amount totals are parsed the same lenient way, so unparsable text
                // adds zero.
                decimal.TryParse(AdditionalAmountList[i].Total, out decimal total);
                TotalAD += total;
            }
            // n2 gives two decimals with group separators in the current culture, for example
            // 1234.5 becomes 1,234.50 under an English culture.
            LBPaidAmount.FormattedText = Settings.SetFormattedText("Total Paid: ", TotalReceipt.ToString("n2"), Color.Blue, Color.Black);

            LBCustomerName.FormattedText = Settings.SetFormattedText("Name: ", SelectedUnit.CustomerName, Color.Blue, Color.Black);

            LBMobileNumber.FormattedText = Settings.SetFormattedText("Contact Number: ", SelectedUnit.ContactNo, Color.Blue, Color.Black);

            LBLeaseNo.FormattedText = Settings.SetFormattedText("Agreement No: ", SelectedUnit.RefNo, Color.Blue, Color.Black);

            LBStartDate.FormattedText = Settings.SetFormattedText("Start Date: ", SelectedUnit.LeaseDate, Color.Blue, Color.Black);

            LBExpiryDate.FormattedText = Settings.SetFormattedText("End Date: ", SelectedUnit.LeaseExpireDate, Color.Blue, Color.Black);

            LBRent.FormattedText = Settings.SetFormattedText("Rent: ", SelectedUnit.LeaseAmount, Color.Blue, Color.Black);

            LBVat.FormattedText = Settings.SetFormattedText("Vat: ", SelectedUnit.Vat, Color.Blue, Color.Black);

            LBAdditionalAmounts.FormattedText = Settings.SetFormattedText("Additional Amounts: ", TotalAD.ToString("n2"), Color.Blue, Color.Black);

            // Grand total is additional amounts plus the unit's Vat plus LeaseAmount; paid
            // receipts are not part of it. Prefixing "0" turns an empty or null string into "0"
            // and keeps a number's value ("1500" becomes "01500"). Unlike TryParse above,
            // decimal.Parse throws on non-numeric text. Example: TotalAD 200, Vat "75",
            // LeaseAmount "1500" gives 1,775.00.
            LBGrandTotalAmount.FormattedText = Settings.SetFormattedText("Grand Total Amount: ", (TotalAD + decimal.Parse("0" + SelectedUnit.Vat) + decimal.Parse("0" + SelectedUnit.LeaseAmount)).ToString("n2"), Color.Blue, Color.Black);

        }

        public void ResetScreen()
        {
            // The call icon is hidden for the Customer role unless Exp4 is "Manager"; every other
            // user sees it.
            if(Settings.cash.user.UserRole== "Customer" && Settings.cash.user.Exp4 !="Manager")
            {
                ImgCall.IsVisible=false;
            }
            else
            {
                ImgCall.IsVisible = true;
            }
            // Three cases. One property with one unit is chosen outright. One property with
            // several units chooses the property and asks for a unit. Anything else, including no
            // properties or one property with no units, clears both labels.
            if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count == 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.FormattedText = Settings.SetFormattedText("Unit No: ", Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                // In the other two cases SelectedUnit keeps whatever value it held before.
                SelectedUnit = Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0];
            }
            else if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count > 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Settings.UnFocusColor;
            }
            else
            {
                SelectedProperty = null;
                LBProperty.Text = "Select Property";
                LBProperty.TextColor = Settings.UnFocusColor;
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Settings.UnFocusColor;
            }
            // Detail labels are blanked here so a new load starts from empty fields.
            LBStartDate.Text = LBExpiryDate.Text = LBRent.Text= LBCustomerName.Text = LBMobileNumber.Text = LBLeaseNo.Text= LBPaidAmount.Text= LBVat.Text = LBAdditionalAmounts.Text = LBGrandTotalAmount.Text = "";
            // Assigning empty arrays through the properties runs StartSearch and StartSearchAD,
            // which empty the receipts and additional amounts list views.
            LeaseReceiptList = new LeaseReceipt[0];
            AdditionalAmountList = new AdditionalAmount[0];
            // Only the first case leaves LBUnitNo without a Text assignment in this method, so it
            // is the only case that can pass this check and load straight away; the returned task
            // is not awaited.
            if(LBUnitNo.Text == null)
            {
                LoadLeaseAgreements();
            }
        }
    }
}
