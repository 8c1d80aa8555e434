/*
 * Builds a tenant survey screen in code. It has a header bar with a back image, a framed panel
 * with two tappable labels for property and unit number, and a scrollable area holding a loading
 * indicator. Tapping a label opens a SelectionPopup filled from Settings.CustomerData, and when
 * that popup disappears its choice updates the labels and the selected property or unit. Once a
 * unit is known, the shared web view page gets the survey URL plus the unit's EncryptedRefNo, and
 * the home page content is swapped to that page's layout. ResetScreen reads the loaded customer
 * data and preselects whatever it makes unambiguous.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;

namespace norroRex
{
    public class SurveyScreen
    {
        /// <summary>
        /// Query-string prefix; the selected unit's EncryptedRefNo is concatenated straight after
        /// the trailing equals sign.
        /// </summary>
        private const string SurvayUrl = "http://survey.example:9000/Home/startSurve?Lease_No=";

        /// <summary>
        /// Screen width and height from the caller; w drives most widths, while h only places the
        /// loading indicator and is passed on to each popup.
        /// </summary>
        int w;
        int h;

        private AbsoluteLayout Container;
        public ScrollView Scroll = new ScrollView();
        public Grid MainLayout;
        private AbsoluteLayout MenuBar;
        private FFImageLoading.Forms.CachedImage ImgBack;
        private HomePage home;

        public CustomLabel LBTop;
        private StackLayout SLDetails;
        private Frame FDetails;
        private AbsoluteLayout ALDetails;
        private CustomLabel LBProperty, LBUnitNo;
        


        private ActivityIndicator AILoading;
        private Point AILoadingLocation;

        private Color MainColor = Settings.MainColor;
        private Color CustomLabelColor = Color.Black;
        private Color ButtonColor = Settings.DarkColor;

        /// <summary>
        /// CustomLabelheight (set to 23) only sizes LBTop; the detail labels use
        /// Settings.CustomLabelheight instead.
        /// </summary>
        private int CustomLabelheight,width;
 
        /// <summary>
        /// Both start as empty objects, but ResetScreen's fallback branch sets them to null, which
        /// LBUnitNoClickAsync checks for.
        /// </summary>
        private CustomerUnit SelectedUnit = new CustomerUnit();
        private CustomerProperty SelectedProperty = new CustomerProperty();
        /// <summary>
        /// InitializeComponents must run before the grid rows are defined, because the row heights
        /// read LBTop and SLDetails, which it creates.
        /// </summary>
        public SurveyScreen(int w,int h,HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;

            Container = new AbsoluteLayout() { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid() { RowSpacing = 5, BackgroundColor = Settings.MainColor };
            // Row 0 holds MenuBar at LBTop's height (23 + 20 = 43), row 1 the details panel, and
            // row 2 has no height set, so it takes the remaining space for Scroll.
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = SLDetails.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition() { });
            MainLayout.Margin = new Thickness(0,0,0,0);            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SLDetails, 0, 1);

            // Fonts are applied by ref to the three layouts; FDetails needs no call of its own
            // because ALDetails is its content.
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            Settings.SetFont(ref ALDetails);

        }

        private void InitializeComponents()
        {


            var FontSize = Settings.FontSize;

            // Detail labels are width - 10 wide, so with w = 400 they come out at 370.
            width = w - 20;
            CustomLabelheight = 23;

            MenuBar = new AbsoluteLayout() { BackgroundColor = Settings.MainColor, WidthRequest = w };

            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "TENANT SATISFACTION SURVEY",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };

            MenuBar.Children.Add(
               LBTop,
               new Point(0, 0)
               );

            ImgBack = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
            };
            // Chained assignment makes the back image square, 43 - 10 = 33 units, and leaves a
            // 5-unit margin inside the 43-unit bar at its (5, 5) position.
            ImgBack.WidthRequest =
            ImgBack.HeightRequest = LBTop.HeightRequest - 10;

            MenuBar.Children.Add(
                ImgBack,
                new Point(5, 5)
                );

            var y = (double)0;

            // The panel reserves twelve rows of (Settings.CustomLabelheight + 5) plus 10, and
            // ALDetails takes the same twelve rows without the 10.
            SLDetails = new StackLayout()
            {
                WidthRequest = w,
                HeightRequest = (Settings.CustomLabelheight + 5) * 12 + 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            ALDetails = new AbsoluteLayout() { WidthRequest = w - 20, HeightRequest = (Settings.CustomLabelheight + 5) * 12 };
            LBProperty = new CustomLabel()
            {
                WidthRequest = width - 10,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = "",
                TextColor = Settings.UnFocusColor,
                FontSize = FontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
            };

            var point = new Point(5, y);
            ALDetails.Children.Add(LBProperty, point);

            LBUnitNo = new CustomLabel()
            {
                WidthRequest = width - 10,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = "",
                TextColor = Settings.UnFocusColor,
                FontSize = FontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
            };

            // Advances one row height so LBUnitNo sits directly below LBProperty, both at x = 5.
            y += Settings.CustomLabelheight + 5;

            point = new Point(5, y);
            ALDetails.Children.Add(LBUnitNo, point);

            // The frame is 10 taller than ALDetails, so the content has a small margin inside the
            // outline.
            FDetails = new Frame()
            {
                Padding = new Thickness(0,0,0,0),
                WidthRequest = w - 10,
                HeightRequest = ALDetails.HeightRequest + 10,
                OutlineColor = Color.Blue,
                HasShadow = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = ALDetails,
            };


            SLDetails.Children.Add(FDetails);

            // Each Command lambda starts its handler and ignores the returned Task.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ImgBackClick()),
            });
            LBProperty.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => LBPropertyClickAsync()),
            });
            LBUnitNo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => LBUnitNoClickAsync()),
            });

            // The scroll handler shifts AILoading by the scroll offset, so it keeps its place on
            // screen while Container scrolls.
            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator()
            {
                Color = Xamarin.Forms.Color.Blue,
                WidthRequest = w,
                IsRunning = false,

            };
            // h / 2 is integer division before the double subtraction. For example, h = 801 with
            // LBTop 43 gives 400 - 103 = 297.
            AILoadingLocation = new Point(0, (h / 2) - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);

        }

        private async Task LBPropertyClickAsync()
        {
            // A popup appears only for two or more properties; with one or none, a tap does
            // nothing and ResetScreen is left to fill the label.
            if (Settings.CustomerData.CustomerPropertyList.Count > 1)
            {

                SelectionPopup selectionPopup = new SelectionPopup(w, h, home)
                {
                    Tag = "Property"
                };
                // The names are built in CustomerPropertyList order, so the popup's SelectedIndex
                // can index that list directly later; null names are listed as empty strings.
                string[] list = new string[Settings.CustomerData.CustomerPropertyList.Count];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = Settings.CustomerData.CustomerPropertyList[i].PropertyName ?? "";
                }
                selectionPopup.SelectionList = list;
                await home.Navigation.PushPopupAsync(selectionPopup);
                // The disappearing handler is attached to this popup instance only after the push
                // has been awaited.
                selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;

            }
        }

        private async Task LBUnitNoClickAsync()
        {
            // The null check comes first so Count is never read on a cleared selection; a property
            // with zero or one unit opens nothing here.
            if (SelectedProperty != null && SelectedProperty.CustomerUnitList.Count > 1)
            {

                SelectionPopup selectionPopup = new SelectionPopup(w, h, home)
                {
                    Tag = "UnitNo"
                };
                string[] list = new string[SelectedProperty.CustomerUnitList.Count];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = SelectedProperty.CustomerUnitList[i].UnitNo ?? "";
                }
                selectionPopup.SelectionList = list;
                await home.Navigation.PushPopupAsync(selectionPopup);
                selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
            }
            else if (SelectedProperty == null)
            {
                // Sets the shared Settings.Message; no popup opens in this case.
                Settings.Message = "Please select property before Unit No";
            }
        }

        private async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
        {
            SelectionPopup selectionPopup = (SelectionPopup)sender;
            // An empty SelectedItem leaves the screen unchanged, and this includes an entry that
            // was listed as empty because its name was null.
            if (selectionPopup.SelectedItem != "")
            {
                // Tag, set when the popup was built, tells which label opened it.
                switch (selectionPopup.Tag)
                {
                    case "Property":
                        {
                            LBProperty.FormattedText = Settings.SetFormattedText(
                                "Property: ",
                                selectionPopup.SelectedItem,
                                Color.Blue,
                                Color.Black);
                            var index = selectionPopup.SelectedIndex;
                            // The index is valid only because the popup list was built in the same
                            // order as CustomerPropertyList.
                            SelectedProperty = Settings.CustomerData.CustomerPropertyList[index];

                            // A property with exactly one unit skips the unit picker and opens the
                            // survey at once. With zero or several units the unit label goes back
                            // to its prompt, and SelectedUnit keeps its earlier value.
                            if (Settings.CustomerData.CustomerPropertyList[index].CustomerUnitList.Count == 1)
                            {
                                LBUnitNo.FormattedText = Settings.SetFormattedText(
                                     "UnitNo: ",
                                     SelectedProperty.CustomerUnitList[0].UnitNo,
                                     Color.Blue,
                                     Color.Black);
                                SelectedUnit = SelectedProperty.CustomerUnitList[0];

                                // The survey address is the prefix followed by the unit's
                                // EncryptedRefNo, e.g. prefix + "abc" when that field is "abc".
                                Settings.WebViewPage.webView.Source = SurvayUrl + SelectedUnit.EncryptedRefNo;

                                // Replacing the home page's Content with the web view layout is
                                // what moves the user to the survey.
                                Settings.homePage.Content = Settings.WebViewPage.MainLayout;
                            }
                            else
                            {
                                LBUnitNo.TextColor = Settings.UnFocusColor;
                                LBUnitNo.Text = "Select Unit No";
                            }

                            break;
                        }

                    case "UnitNo":
                        {
                            LBUnitNo.FormattedText = Settings.SetFormattedText(
                                 "UnitNo: ",
                                 selectionPopup.SelectedItem,
                                 Color.Blue,
                                 Color.Black);

                            // SelectedProperty is the property chosen earlier, since this popup
                            // only opens when it is non-null and has several units.
                            SelectedUnit = SelectedProperty.CustomerUnitList[selectionPopup.SelectedIndex];

                            Settings.WebViewPage.webView.Source = SurvayUrl + SelectedUnit.EncryptedRefNo;

                            Settings.homePage.Content = Settings.WebViewPage.MainLayout;
                            break;
                        }

                }
            }

        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // ScrollY is applied as a translation that offsets AILoading's scrolled position.
            AILoading.TranslationY = (e.ScrollY);
        }

        private void ImgBackClick()
        {
            // Back navigation is handed to the home page's own back-button handling.
            home.SendBackButtonPressed();
        }

        /// <summary>
        /// Restores the labels and selections from Settings.CustomerData, choosing between three
        /// cases by property and unit counts.
        /// </summary>
        public void ResetScreen()
        {
            // Exactly one property with exactly one unit needs no choice, so both are selected and
            // the survey opens immediately.
            if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count == 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText(
                    "Property: ",
                    Settings.CustomerData.CustomerPropertyList[0].PropertyName,
                    Color.Blue,
                    Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];

                LBUnitNo.FormattedText = Settings.SetFormattedText(
                     "Unit No: ",
                     Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0].UnitNo,
                     Color.Blue,
                     Color.Black);
                SelectedUnit = Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0];

                Settings.WebViewPage.webView.Source = SurvayUrl + SelectedUnit.EncryptedRefNo;

                Settings.homePage.Content = Settings.WebViewPage.MainLayout;
            }
            else if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count > 1)
            {
                // One property with several units: the property is fixed and the unit label
                // prompts, so LBUnitNoClickAsync will open the unit picker.
                LBProperty.FormattedText = Settings.SetFormattedText(
                    "Property: ",
                    Settings.CustomerData.CustomerPropertyList[0].PropertyName,
                    Color.Blue,
                    Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];

                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Settings.UnFocusColor;
            }
            else
            {
                // Every other case (no properties, several properties, or one property with no
                // units) clears both selections. A later unit tap then only sets the "select
                // property" message.
                SelectedProperty = null;
                SelectedUnit = null;
                LBProperty.Text = "Select Property";
                LBProperty.TextColor = Settings.UnFocusColor;

                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Settings.UnFocusColor;
            }


        }
    }
}
