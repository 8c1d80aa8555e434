/*
 * Builds a screen where a customer picks a property, unit number, request type and activity type,
 * types a description and submits a service request to a web service. The constructor calls
 * InitializeComponents to build every control and wire its tap and click handlers, then places the
 * header bar, the scrolling form and the button row into a three-row grid. Each picker row opens a
 * SelectionPopup, and one shared Disappearing handler uses the popup's Tag to write the choice
 * back into the matching label and the selected property or unit fields. The Save handler reads
 * those fields and the label spans, posts them as JSON and reports the outcome through
 * Settings.Message or an alert. ResetScreen refills the form from Settings.CustomerData before the
 * screen is shown again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;

namespace norroRex
{
    /// <summary>
    /// Owns the controls and selection state of the send-request form; the host page shows it by
    /// using MainLayout as content.
    /// </summary>
    public class SendServiceRequestScreen
    {
        /// <summary>
        /// Width and height of the available area, passed on to every SelectionPopup so the popups
        /// are sized to the same area.
        /// </summary>
        int w, h;
        /// <summary>
        /// Root grid that the host page displays; built in the constructor once all child controls
        /// exist.
        /// </summary>
        public Grid MainLayout;
        HomePage home;

        Color MainColor = Settings.MainColor, CustomLabelColor = Color.Black, ButtonColor = Settings.DarkColor;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;
        ScrollView SVDetails;
        StackLayout SLDetails;
        /// <summary>
        /// Each picker row is an AbsoluteLayout holding a grey label across its full width with a
        /// square arrow image pinned to its right edge.
        /// </summary>
        AbsoluteLayout ALProperty, ALUnitNo, ALRequestType, ALActivityType;
        CustomLabel LBProperty, LBUnitNo, LBRequestType, LBActivityType, LBDescription;
        CachedImage ImgProperty, ImgUnitNo, ImgRequestType, ImgActivityType;
        Editor EDescription;
        /// <summary>
        /// Stays true while no request is in flight; BTContinue_Clicked sets it false during the
        /// post, so a second Save tap in that time skips the submit block.
        /// </summary>
        bool IsReady = true;
        /// <summary>
        /// Unit and property chosen so far, filled by the popup handler or ResetScreen and read
        /// when the request is serialized.
        /// </summary>
        CustomerUnit SelectedUnit = new CustomerUnit();
        CustomerProperty SelectedProperty = new CustomerProperty();
        AbsoluteLayout ALSubmitButtons;
        Button BTContinue;
        Button BTCancel;
        /// <summary>
        /// Inner width of the form rows, set to w minus 20 in InitializeComponents to leave 10
        /// units of padding on each side.
        /// </summary>
        int width;
        ActivityIndicator AILoading;
        /// <summary>
        /// Builds all controls first, because the grid row heights below read LBTop and
        /// ALSubmitButtons heights that only exist after InitializeComponents.
        /// </summary>
        public SendServiceRequestScreen(int w, int h,HomePage home)
        {
            // Sets the host page background to CustomLabelColor, which is black.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;

            InitializeComponents();

            MainLayout = new Grid
            {
                RowSpacing = 5,
                BackgroundColor = Settings.MainColor
            };
            // Row 0 takes the header height (23 + 20 = 43), row 2 the button row height of 45, and
            // row 1 has the default star height, so the scroll view fills whatever space is left.
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = ALSubmitButtons.HeightRequest });
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SVDetails, 0, 1);
            MainLayout.Children.Add(ALSubmitButtons, 0, 2);
            Settings.SetFont(ref SLDetails);
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }

        /// <summary>
        /// Creates the header, the four picker rows, the description editor and the button row,
        /// then attaches all gesture and click handlers; it reads w, so w must be set before it
        /// runs.
        /// </summary>
        private void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            int ALHeight = 45;
            // For a 360-wide screen, width is 340, which is the width every form row and the
            // editor use.
            width = w - 20;
            int TopHeight = 23;
            MenuBar = new AbsoluteLayout()
            {
                BackgroundColor = Settings.DarkColor,
                WidthRequest = w,
                HeightRequest = TopHeight + 20
            };

            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = TopHeight + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "Send Request",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The back icon is 10 smaller than the 43-high bar and sits at (5, 5), leaving 5 above
            // and below it, so it is centred vertically.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // Clears any message left over from a previous screen.
            Settings.Message = "";

            SLDetails = new StackLayout
            {
                WidthRequest = w,
                Spacing = 10,
                Padding = new Thickness(10)
            };

            SVDetails = new ScrollView
            {
                Content = SLDetails,
                BackgroundColor = Settings.MainColor
            };

            ALProperty = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBProperty = new CustomLabel()
            {
                WidthRequest = ALProperty.WidthRequest,
                HeightRequest = ALProperty.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = FontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALProperty.Children.Add(LBProperty, new Point(0, 0));
            ImgProperty = new CachedImage
            {
                HeightRequest = ALProperty.HeightRequest,
                WidthRequest = ALProperty.HeightRequest,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png")
            };
            ALProperty.Children.Add(LBProperty, new Point(0, 0));
            // The arrow image is square with side equal to the row height and is placed at width
            // minus that side, so its right edge meets the row's right edge.
            ALProperty.Children.Add(ImgProperty, new Point(ALProperty.WidthRequest - ImgProperty.WidthRequest, 0));
            SLDetails.Children.Add(ALProperty);
            ALUnitNo = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBUnitNo = new CustomLabel()
            {
                WidthRequest = ALUnitNo.WidthRequest,
                HeightRequest = ALUnitNo.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = FontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALUnitNo.Children.Add(LBUnitNo, new Point(0, 0));
            ImgUnitNo = new CachedImage
            {
                HeightRequest = ALUnitNo.HeightRequest,
                WidthRequest = ALUnitNo.HeightRequest,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png")
            };
            ALUnitNo.Children.Add(ImgUnitNo, new Point(ALUnitNo.WidthRequest - ImgUnitNo.WidthRequest, 0));
            SLDetails.Children.Add(ALUnitNo);
            ALRequestType = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBRequestType = new CustomLabel()
            {
                WidthRequest = ALRequestType.WidthRequest,
                HeightRequest = ALRequestType.HeightRequest,
                Text = "Select Request Type",
                TextColor = Color.Black,
                FontSize = FontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALRequestType.Children.Add(LBRequestType, new Point(0, 0));
            ImgRequestType = new CachedImage
            {
                HeightRequest = ALRequestType.HeightRequest,
                WidthRequest = ALRequestType.HeightRequest,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png")
            };
            ALRequestType.Children.Add(ImgRequestType, new Point(ALRequestType.WidthRequest - ImgRequestType.WidthRequest, 0));
            SLDetails.Children.Add(ALRequestType);

            ALActivityType = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBActivityType = new CustomLabel()
            {
                WidthRequest = ALActivityType.WidthRequest,
                HeightRequest = ALActivityType.HeightRequest,
                Text = "Select Activity Type",
                TextColor = Color.Black,
                FontSize = FontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALActivityType.Children.Add(LBActivityType, new Point(0, 0));
            ImgActivityType = new CachedImage
            {
                HeightRequest = ALActivityType.HeightRequest,
                WidthRequest = ALActivityType.HeightRequest,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png")
            };
            ALActivityType.Children.Add(ImgActivityType, new Point(ALActivityType.WidthRequest - ImgActivityType.WidthRequest, 0));
            SLDetails.Children.Add(ALActivityType);

            LBDescription = new CustomLabel()
            {
                WidthRequest = width,
                Text = "Description:",
                TextColor = Color.Blue,
                FontSize = FontSize + 1,
                VerticalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            SLDetails.Children.Add(LBDescription);

            // The description box is twice the standard button height and the only free-text input
            // on the form.
            EDescription = new Editor()
            {
                WidthRequest = width,
                HeightRequest = Settings.ButtonHeight * 2,
                TextColor = CustomLabelColor,
                FontSize = FontSize,
                BackgroundColor = Color.White,
                Text = "",
                HorizontalOptions = LayoutOptions.Center
            };
            SLDetails.Children.Add(EDescription);

            ALSubmitButtons = new AbsoluteLayout()
            {
                WidthRequest =w,
                HeightRequest =ALHeight
            };
            // Both buttons share the row: with width 340 each is (340 + 10) / 2 - 2.5 = 172.5
            // wide.
            BTCancel = new Button
            {
                WidthRequest = (width + 10) / 2.0 - 2.5,
                HeightRequest = ALHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.DarkColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Cancel",
                FontAttributes = FontAttributes.Bold
            };
            ALSubmitButtons.Children.Add(BTCancel, new Point(5, 0));
            BTContinue = new Button
            {
                WidthRequest = (width + 10) / 2.0 - 2.5,
                HeightRequest = ALHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Save",
                FontAttributes = FontAttributes.Bold
            };
            // Save starts 5 units after Cancel, at 5 + 172.5 + 5 = 182.5, so it ends at 355 and
            // leaves 5 units on the right of a 360-wide row.
            ALSubmitButtons.Children.Add(BTContinue, new Point(5 + BTCancel.WidthRequest + 5, 0));
            BTContinue.Clicked += BTContinue_Clicked;
            BTCancel.Clicked += BTCancel_ClickedAsync;

            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ImgBackClick())
            });
            // The label and its arrow image in each row run the same handler, so a tap anywhere on
            // the row opens the same popup.
            LBProperty.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBPropertyClickAsync())
            });
            ImgProperty.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBPropertyClickAsync())
            });
            LBUnitNo.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBUnitNoClickAsync())
            });
            ImgUnitNo.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBUnitNoClickAsync())
            });
            LBRequestType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBRequestTypeClickAsync())
            });
            ImgRequestType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBRequestTypeClickAsync())
            });
            LBActivityType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBActivityTypeClickAsync())
            });
            ImgActivityType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LBActivityTypeClickAsync())
            });

            // The loading spinner is added at (0, 0) in the request type row with that row's size,
            // so while visible it covers that row; it stays hidden until Save starts a post.
            AILoading = new ActivityIndicator()
            {
                Color = Color.Blue,
                IsRunning = false,
                WidthRequest = ALRequestType.WidthRequest,
                HeightRequest = ALRequestType.HeightRequest,
                IsVisible = false
            };
            ALRequestType.Children.Add(AILoading, new Point(0, 0));
        }

        /// <summary>
        /// Shared handler for every SelectionPopup opened by this screen; it switches on the popup
        /// Tag to decide which label and which selection field to update.
        /// </summary>
        private async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
        {
            SelectionPopup selectionPopup = (SelectionPopup)sender;

            // An empty SelectedItem leaves every label and selection untouched.
            if (selectionPopup.SelectedItem != "")
            {
                switch (selectionPopup.Tag)
                {
                    case "Property":
                        // The label gets a two-part formatted text, a blue prefix and the chosen
                        // value in black; BTContinue_Clicked later reads the second span back as
                        // the value.
                        LBProperty.FormattedText = Settings.SetFormattedText("Property: ", selectionPopup.SelectedItem, Color.Blue, Color.Black);

                        // SelectedIndex lines up with CustomerPropertyList because
                        // LBPropertyClickAsync built the popup list from that list in the same
                        // order.
                        int index = selectionPopup.SelectedIndex;
                        SelectedProperty = Settings.CustomerData.CustomerPropertyList[index];

                        // A property with exactly one unit has that unit picked automatically;
                        // otherwise the unit label goes back to its prompt so the user picks
                        // again.
                        if (Settings.CustomerData.CustomerPropertyList[index].CustomerUnitList.Count == 1)
                        {
                            LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", SelectedProperty.CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                            SelectedUnit = SelectedProperty.CustomerUnitList[0];
                        }
                        else
                        {
                            LBUnitNo.TextColor = Color.Black;
                            LBUnitNo.Text = "Select Unit No";
                        }
                        break;
                    case "UnitNo":
                        LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", selectionPopup.SelectedItem, Color.Blue, Color.Black);
                        // The index maps into the selected property's unit list, the same list and
                        // order LBUnitNoClickAsync used to fill the popup.
                        SelectedUnit = SelectedProperty.CustomerUnitList[selectionPopup.SelectedIndex];
                        break;
                    case "RequestType":
                        // Request and activity types are kept only as label text; no separate
                        // field holds them.
                        LBRequestType.FormattedText = Settings.SetFormattedText("Request Type: ", selectionPopup.SelectedItem, Color.Blue, Color.Black);
                        break;
                    case "ActivityType":
                        LBActivityType.FormattedText = Settings.SetFormattedText("Activity Type: ", selectionPopup.SelectedItem, Color.Blue, Color.Black);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the property picker only when the customer has more than one property; with one or
        /// none the tap does nothing, since ResetScreen fills a single property in already.
        /// </summary>
        async Task LBPropertyClickAsync()
        {
            if (Settings.CustomerData.CustomerPropertyList.Count > 1)
            {
                SelectionPopup selectionPopup = new SelectionPopup(w, h, home);
                selectionPopup.Tag = "Property";
                string[] data = new string[Settings.CustomerData.CustomerPropertyList.Count];
                for (int i = 0; i < data.Length; i++)
                {
                    // Null property names become empty strings so the popup list has no null
                    // entries.
                    data[i] = Settings.CustomerData.CustomerPropertyList[i].PropertyName ?? "";
                }

                selectionPopup.SelectionList = data;
                await home.Navigation.PushPopupAsync(selectionPopup, true);
                // The Disappearing handler is attached once PushPopupAsync completes, so the
                // choice is read when the popup closes.
                selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
            }
        }
        /// <summary>
        /// Opens the unit picker only after a property is selected and it has more than one unit;
        /// with no property selected it sets a prompt message instead, and with one unit it does
        /// nothing.
        /// </summary>
        async Task LBUnitNoClickAsync()
        {
            if (SelectedProperty != null && SelectedProperty.CustomerUnitList.Count > 1)
            {
                SelectionPopup selectionPopup = new SelectionPopup(w, h, home);
                selectionPopup.Tag = "UnitNo";
                string[] data = new string[SelectedProperty.CustomerUnitList.Count];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = SelectedProperty.CustomerUnitList[i].UnitNo ?? "";
                }

                selectionPopup.SelectionList = data;
                await home.Navigation.PushPopupAsync(selectionPopup, true);
                selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
            }
            else if (SelectedProperty == null)
            {
                Settings.Message = "Please select property before Unit No";
            }
        }
        /// <summary>
        /// Always opens a popup listing every request type description from Settings.AppData, with
        /// nulls shown as empty strings.
        /// </summary>
        async Task LBRequestTypeClickAsync()
        {
            SelectionPopup selectionPopup = new SelectionPopup(w, h, home);
            selectionPopup.Tag = "RequestType";
            string[] data = new string[Settings.AppData.RequestTypeList.Length];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Settings.AppData.RequestTypeList[i].Description ?? "";
            }

            selectionPopup.SelectionList = data;
            await home.Navigation.PushPopupAsync(selectionPopup, true);
            selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
        }
        /// <summary>
        /// Same as the request type picker, but over Settings.AppData.ActivityTypeList and tagged
        /// "ActivityType".
        /// </summary>
        async Task LBActivityTypeClickAsync()
        {
            SelectionPopup selectionPopup = new SelectionPopup(w, h, home);
            selectionPopup.Tag = "ActivityType";
            string[] data = new string[Settings.AppData.ActivityTypeList.Length];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Settings.AppData.ActivityTypeList[i].Description ?? "";
            }

            selectionPopup.SelectionList = data;
            await home.Navigation.PushPopupAsync(selectionPopup, true);
            selectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
        }
        /// <summary>
        /// Sends the page's back-button event, so the host page's back handling decides where to
        /// go.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
        /// <summary>
        /// Pops the current entry off Settings.PageStack before asking the host page to refresh its
        /// content.
        /// </summary>
        async void BTCancel_ClickedAsync(object sender, EventArgs e)
        {
            Settings.PageStack.Pop();
            home.RefreshContent();
        }
        /// <summary>
        /// Validates the form, then posts the request; users whose UserType is not "Customer" get
        /// no response from the button.
        /// </summary>
        async void BTContinue_Clicked(object sender, EventArgs e)
        {
            if (Settings.cash.user.UserType == "Customer")
            {
                // Hides the signature button on the shared attach-photos screen before any check
                // runs, whether or not the request is then sent.
                Settings.attachPhotosScreen.BTCustomerSignature.IsVisible = false;
                bool IsValid = false;
                // The checks run in order and stop at the first match, putting that branch's text
                // in Settings.Message; only the final else sets IsValid.
                if (LBProperty.Text != null)
                {
                    Settings.Message = "Please select Property name";
                }
                else if (LBUnitNo.Text != null)
                {
                    Settings.Message = "Please select Unit No";
                }
                else if (LBRequestType.Text != null)
                {
                    Settings.Message = "Please Select Request Type";
                }
                else if (LBActivityType.Text != null)
                {
                    Settings.Message = "Please Select Activity Type";
                }
                else if (EDescription.Text == null || EDescription.Text.Trim() == "")
                {
                    Settings.Message = "Please type your description";
                }
                else
                {
                    IsValid = true;
                }

                // Both conditions are needed: a valid form and no post already running.
                if (IsValid && IsReady)
                {
                    IsReady = false;
                    // The spinner shows and the IsReady guard stays false until the post ends in
                    // any way.
                    AILoading.IsVisible = AILoading.IsRunning = true;
                    try
                    {
                        // Request and activity type values come from the second span of each
                        // label's formatted text, the value part set by the popup handler; the
                        // property and unit values come from the selection fields.
                        string json = JsonConvert.SerializeObject(new SendServiceRequest
                        {
                            CustomerNo = Settings.cash.user.UserId,
                            AppKey = Settings.AppKey,
                            CompanyId = Settings.cash.user.CompanyId,
                            CustomerName = Settings.CustomerData.CustomerName,
                            Description = EDescription.Text,
                            RequestType = LBRequestType.FormattedText.Spans[1].Text,
                            ActivityType = LBActivityType.FormattedText.Spans[1].Text,
                            PropertyName = SelectedProperty.PropertyName,
                            PropertyNo = SelectedProperty.PropertyNo,
                            UnitNo = SelectedUnit.UnitNo,
                            RefNo = SelectedUnit.RefNo,
                            ContactNo = Settings.cash.user.ContactNo,
                            BaseDBName=Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName
                        });

                        // The JSON is sent as a single form-encoded field named "Content" rather
                        // than as a JSON body.
                        var httpContent = new FormUrlEncodedContent(new[]
                            {
                                new KeyValuePair<string, string>("Content", json)
                            });

                        // The endpoint is the cached web service base URL with
                        // "/SendServiceRequest" appended.
                        HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/SendServiceRequest"), httpContent);
                        // A non-success status throws here and lands in the catch block, so the
                        // user sees the connection message, not the server's reply.
                        response.EnsureSuccessStatusCode();
                        var reply = Settings.GetJson(await response.Content.ReadAsStringAsync());
                        Settings.Message = "";
                        // A reply of exactly "false" counts as failure; any other reply counts as
                        // success.
                        if (reply != "false")
                        {
                            IsReady = true;
                            AILoading.IsVisible = AILoading.IsRunning = false;
                            // On success the guard and spinner are reset before the alert, and
                            // once it is closed the host page switches to the main page layout.
                            await home.DisplayAlert("Potential", "Your request has been sent successfully", "Ok");
                            home.Content = Settings.mainPage.MainLayout;
                        }
                        else
                        {
                            Settings.Message = "An error occured please try again later";
                        }
                    }
                    catch (Exception)
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    // Runs after every outcome of the try, so the Save button works again and the
                    // spinner is hidden even after a failure.
                    IsReady = true;
                    AILoading.IsVisible = AILoading.IsRunning = false;
                }
            }
        }
        /// <summary>
        /// Restores the form from Settings.CustomerData, choosing one of three cases by how many
        /// properties and units the customer has.
        /// </summary>
        public void ResetScreen()
        {
            // Example: one property with one unit fills both the property and unit labels and
            // selects both, so neither picker needs to open.
            if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count == 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.FormattedText = Settings.SetFormattedText("Unit No: ", Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                SelectedUnit = Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0];
            }
            else if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count > 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Color.Black;
            }
            else
            {
                // With zero or several properties nothing is selected; SelectedProperty becomes
                // null, so tapping the unit row shows the select-property message instead of a
                // popup.
                SelectedProperty = null;
                LBProperty.Text = "Select Property";
                LBProperty.TextColor = Color.Black;
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Color.Black;
            }
            // The request type prompt and the description are cleared in every case.
            LBRequestType.Text = "Select Request Type";
            LBRequestType.TextColor = Color.Black;
            EDescription.Text = "";
        }
    }
}
