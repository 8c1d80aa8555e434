/*
 * Builds a form for one working-hours record in Add, Edit or View mode and posts it to the web
 * service. In Edit mode, users whose role is not Technician approve or reject the record instead
 * of editing it. The constructor lays out a title bar and a scrolling body, exposed through
 * MainLayout. The body holds labels, a date picker, two time pickers and two buttons. Callers set
 * Operation first, which configures the title and buttons and clears the form, then WorkingHours,
 * which fills it from an existing record. Time changes recompute the hours label, and the save
 * path sends that label's text; each post writes its error text to Settings.Message and, on
 * success, reloads the list screen and goes back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace norroRex
{
    public class UpdateWorkingHours
    {
        /// <summary>
        /// Screen width and height passed to the constructor; the layout sizes below derive from w.
        /// </summary>
        int w, h;
        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        StackLayout Container;
        HomePage home;
        AbsoluteLayout MenuBar;
        FFImageLoading.Forms.CachedImage ImgBack;
        CustomLabel LBTop;
        StackLayout SLSaveButtons;
        Button BTContinue, BTCancel;
        /// <summary>
        /// Content width inside Container: w minus its 10-unit padding on each side, e.g. 380 for w
        /// = 400.
        /// </summary>
        int width;
        ActivityIndicator AILoading;
        /// <summary>
        /// Guard shared by the save and delete handlers: cleared while a request is in flight so
        /// extra taps are ignored, and set again once the request finishes or fails.
        /// </summary>
        bool IsReady = true;
        WorkingHoursItem workingHours;
        /// <summary>
        /// Setting this clears the form through ResetScreen, then fills it only when RecordId is
        /// non-empty, so a blank item leaves the defaults. The value must not be null, since its
        /// RecordId is read.
        /// </summary>
        public WorkingHoursItem WorkingHours
        {
            get { return workingHours; }
            set
            {
                workingHours = value;
                ResetScreen();
                if (value.RecordId != "")
                {
                    LBStatus.FormattedText = Settings.SetFormattedText("Status: ", value.Status, Color.Blue, Color.Black);
                    LBTechnician.FormattedText = Settings.SetFormattedText("Technician: ", value.Technician, Color.Blue, Color.Black);
                    LBWorkingHours.FormattedText = Settings.SetFormattedText("Working Hours: ", value.WorkingHours, Color.Blue, Color.Black);
                    // Expects the record date as day/abbreviated month/four-digit year; the en-US
                    // culture makes the month names English.
                    DPWorkingHours.Date = DateTime.ParseExact(value.Date, "dd/MMM/yyyy", new System.Globalization.CultureInfo("en-US"));
                    // Times arrive as hours and minutes, e.g. "8:30". Setting each picker raises
                    // its change handler, which recomputes LBWorkingHours and replaces the value
                    // written above whenever the time differs from the 0:00 left by ResetScreen. A
                    // string in another format throws FormatException to the caller.
                    TPWorkingFrom.Time = TimeSpan.ParseExact(value.TimeIn, @"h\:mm", CultureInfo.InvariantCulture);
                    TPWorkingTo.Time = TimeSpan.ParseExact(value.TimeOut, @"h\:mm", CultureInfo.InvariantCulture);
                }
            }
        }
        string operation = "Add";
        /// <summary>
        /// Configures title, buttons and picker state for "Add", "Edit" or "View"; any other value
        /// only re-enables the pickers and clears the form. Because the setter ends by replacing
        /// Request and WorkingHours with blank objects, callers must set Operation before assigning
        /// WorkingHours or Request, or those assignments are overwritten.
        /// </summary>
        public string Operation
        {
            get { return operation; }
            set
            {
                // Re-enables the pickers first, so a previous View does not leave them locked in
                // Add or Edit.
                DPWorkingHours.IsEnabled = TPWorkingFrom.IsEnabled = TPWorkingTo.IsEnabled = true;
                if (value == "Add")
                {
                    LBTop.Text = "Add Working Hours";
                    ResetScreen();
                    BTContinue.IsVisible = true;
                    BTCancel.BackgroundColor = BTContinue.BackgroundColor = Settings.AppColor;
                    BTContinue.Text = "Save";
                    BTCancel.Text = "Cancel";
                }
                else if (value == "Edit")
                {
                    BTContinue.IsVisible = true;
                    LBTop.Text = Settings.cash.user.UserRole == "Technician" ? "Edit Working Hours" : "Approve Working Hours";
                    // Technicians edit their own entry; any other role gets Approve and Reject,
                    // which BTContinue_Clicked and BTCancel_Clicked recognise by these exact
                    // button texts.
                    if (Settings.cash.user.UserRole == "Technician")
                    {
                        LBTop.Text = "Edit Working Hours";
                        BTCancel.BackgroundColor = BTContinue.BackgroundColor = Settings.AppColor;
                        BTContinue.Text = "Save";
                        BTCancel.Text = "Cancel";
                    }
                    else
                    {
                        LBTop.Text = "Approve Working Hours";
                        BTCancel.BackgroundColor = Color.Red;
                        BTContinue.BackgroundColor = Color.Green;
                        BTContinue.Text = "Approve";
                        BTCancel.Text = "Reject";
                    }
                }
                else if (value == "View")
                {
                    BTContinue.IsVisible = false;
                    BTCancel.Text = "Cancel";
                    BTCancel.BackgroundColor = Settings.AppColor;
                    LBTop.Text = "View Working Hours";
                    // Only the pickers are locked; the WorkingHours setter still sets their values
                    // from code.
                    DPWorkingHours.IsEnabled = TPWorkingFrom.IsEnabled = TPWorkingTo.IsEnabled = false;
                }
                Request = new Request();
                // A blank record with an empty RecordId runs ResetScreen through the setter and
                // skips the fill branch; an Add save sends this empty RecordId.
                WorkingHours = new WorkingHoursItem
                {
                    RecordId = "",
                    TaskCode = "",
                    Technician = "",
                    TimeIn = "",
                    TimeOut = "",
                    WorkingHours = "",
                    Status = "",

                };
                operation = value;
            }
        }
        /// <summary>
        /// Recreated by every Operation assignment; BTContinue_Clicked sends its TaskCode.
        /// </summary>
        public Request Request;
        StackLayout SLWorkingHoursPiker;
        CustomLabel LBWorkingHoursPiker;
        CustomDatePicker DPWorkingHours;
        TimePicker TPWorkingFrom;
        CustomLabel LBWorkingTo;
        TimePicker TPWorkingTo;
        CustomLabel LBTechnician;
        CustomLabel LBWorkingHours;
        CustomLabel LBStatus;
        /// <summary>
        /// InitializeComponents must run before the grid is assembled, because it creates LBTop and
        /// MenuBar, and LBTop's height (43 units) sizes the first row. The second row takes the
        /// remaining height for the scrolling form. The host page background is set to black here.
        /// </summary>
        public UpdateWorkingHours(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w; this.h = h;
            Container = new StackLayout() { WidthRequest = w, Spacing = 10, Padding = new Thickness(10), BackgroundColor = Settings.MainColor };

            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid() { RowSpacing = 0, BackgroundColor = Settings.MainColor };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            // LBTop sits in MenuBar, outside Container, so its font family is set on its own.
            LBTop.FontFamily = Settings.EnglishFontFamily;

        }
        /// <summary>
        /// Creates every control in display order: the title bar, the three status labels, the
        /// date-and-time row, the button row and a hidden loading indicator. Then it wires the
        /// handlers.
        /// </summary>
        private void InitializeComponents()
        {
            double LabelSize = Settings.FontSize;
            width = w - 20;
            int labelHeight = 23;
            // The bar is the label height plus 20, i.e. 43 units tall, and LBTop fills it.
            MenuBar = new AbsoluteLayout() { BackgroundColor = Settings.DarkColor, WidthRequest = w, HeightRequest = labelHeight + 20 };
            LBTop = new CustomLabel() { WidthRequest = w, HeightRequest = labelHeight + 20, TextColor = Color.White, FontSize = LabelSize + 2, Text = "Add WorkingHours", BackgroundColor = Settings.AppColor, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new FFImageLoading.Forms.CachedImage() { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            // 33 units square at offset (5,5) leaves a 5-unit margin above and below inside the
            // 43-unit bar.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            LBStatus = new CustomLabel() { WidthRequest = width, Text = "", TextColor = Color.Black, FontSize = LabelSize, BackgroundColor = Color.Transparent, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center };
            // These placeholder texts are replaced by ResetScreen once Operation or WorkingHours
            // is set.
            LBStatus.FormattedText = Settings.SetFormattedText("Status: ", "Pending", Color.Black, Color.Black);
            Container.Children.Add(LBStatus);
            LBTechnician = new CustomLabel() { WidthRequest = width, Text = "", TextColor = Color.Black, FontSize = LabelSize, BackgroundColor = Color.Transparent, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center };
            LBTechnician.FormattedText = Settings.SetFormattedText("Technician: ", "", Color.Black, Color.Black);
            Container.Children.Add(LBTechnician);
            LBWorkingHours = new CustomLabel() { WidthRequest = width, Text = "", TextColor = Color.Black, FontSize = LabelSize, BackgroundColor = Color.Transparent, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center };
            LBWorkingHours.FormattedText = Settings.SetFormattedText("Working Hours: ", "", Color.Black, Color.Black);
            Container.Children.Add(LBWorkingHours);

            SLWorkingHoursPiker = new StackLayout() { WidthRequest = width, HeightRequest = Settings.ButtonHeight, BackgroundColor = Color.Transparent, Spacing = 5, Padding = new Thickness(0), Orientation = StackOrientation.Horizontal, IsVisible = true, HorizontalOptions = LayoutOptions.Center };
            LBWorkingHoursPiker = new CustomLabel() { HeightRequest = Settings.ButtonHeight, Text = "Date", TextColor = Color.Blue, FontSize = LabelSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            SLWorkingHoursPiker.Children.Add(LBWorkingHoursPiker);
            // The pickers display d-MMM-yyyy and 24-hour HH:mm, which differ from the formats
            // parsed from the record and sent to the service.
            DPWorkingHours = new CustomDatePicker() { TextColor = Color.Black, HeightRequest = Settings.ButtonHeight, Format = "d-MMM-yyyy" };
            SLWorkingHoursPiker.Children.Add(DPWorkingHours);
            var LBWorkingFrom = new CustomLabel() { HeightRequest = Settings.ButtonHeight, Text = "From", TextColor = Color.Blue, FontSize = LabelSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            SLWorkingHoursPiker.Children.Add(LBWorkingFrom);
            TPWorkingFrom = new TimePicker { TextColor = Color.Black, HeightRequest = Settings.ButtonHeight, Format = "HH:mm" };

            SLWorkingHoursPiker.Children.Add(TPWorkingFrom);
            LBWorkingTo = new CustomLabel() { HeightRequest = Settings.ButtonHeight, Text = "To", TextColor = Color.Blue, FontSize = LabelSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            SLWorkingHoursPiker.Children.Add(LBWorkingTo);
            TPWorkingTo = new TimePicker { TextColor = Color.Black, HeightRequest = Settings.ButtonHeight, Format = "HH:mm", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            SLWorkingHoursPiker.Children.Add(TPWorkingTo);

            Container.Children.Add(SLWorkingHoursPiker);

            SLSaveButtons = new StackLayout() { WidthRequest = w - 20, Spacing = 10, Padding = new Thickness(0), HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            // Two buttons share the row: (w - 30) / 2 removes the 20-unit padding and the 10-unit
            // spacing. For example, w = 400 gives 185 each, and 2 × 185 + 10 = 380. Integer
            // division drops the half unit for odd widths.
            BTContinue = new Button() { WidthRequest = (w - 30) / 2, HeightRequest = Settings.ButtonHeight, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = LabelSize, Text = "Save", HorizontalOptions = LayoutOptions.CenterAndExpand };
            SLSaveButtons.Children.Add(BTContinue);
            BTCancel = new Button() { WidthRequest = (w - 30) / 2, HeightRequest = Settings.ButtonHeight, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = LabelSize, Text = "Cancel", HorizontalOptions = LayoutOptions.CenterAndExpand };
            SLSaveButtons.Children.Add(BTCancel);
            Container.Children.Add(SLSaveButtons);

            BTContinue.Clicked += BTContinue_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;

            // Both pickers recompute the hours label on any time change, including changes made
            // from code by ResetScreen and the WorkingHours setter.
            TPWorkingFrom.PropertyChanged += TPWorkingFrom_PropertyChanged;
            TPWorkingTo.PropertyChanged += TPWorkingTo_PropertyChanged;

            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ImgBackClick(); }) });
            AILoading = new ActivityIndicator { Color = Color.Blue, IsRunning = false, WidthRequest = w, IsVisible = false };
            Container.Children.Add(AILoading);
        }

        private void TPWorkingTo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyChanged fires for every bindable property of the picker, so only Time
            // changes trigger a recalculation.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                CalculateWorkingHours();
            }
        }

        private void TPWorkingFrom_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                CalculateWorkingHours();
            }
        }

        /// <summary>
        /// Gives the hours between the two pickers as a decimal rounded to two places: 8:30 to
        /// 17:15 is 525 minutes, and 525 / 60 = 8.75. An end time equal to or before the start,
        /// including spans past midnight, leaves 0, which the save handler rejects.
        /// </summary>
        private void CalculateWorkingHours()
        {
            decimal WH = 0;
            if (TPWorkingTo.Time > TPWorkingFrom.Time)
            {
                WH = Math.Round(Convert.ToDecimal((TPWorkingTo.Time.Subtract(TPWorkingFrom.Time)).TotalMinutes / 60), 2);
            }
            // The invariant culture keeps the decimal separator a point whatever the device culture,
            // as the sent value is read back from this label.
            LBWorkingHours.FormattedText = Settings.SetFormattedText("Working Hours: ", WH.ToString(System.Globalization.CultureInfo.InvariantCulture), Color.Blue, Color.Black);
        }

        /// <summary>
        /// Asks for confirmation, then posts the record id with the account's database names to
        /// DeleteWorkingHours. The dialog is awaited before IsReady is checked, so the question
        /// shows even while another request runs. Here the reply is deserialized once more as a
        /// JSON string, and only the exact text "true" counts as success.
        /// </summary>
        private async void BTDelete_ClickedAsync(object sender, EventArgs e)
        {
            if (await home.DisplayAlert("Potential", "Are you sure you want to delete this record?", "Yes", "No") && IsReady)
            {
                IsReady = false;
                AILoading.IsVisible = AILoading.IsRunning = true;
                try
                {

                    var RequestObj = new DeleteWorkingHours()
                    {
                        RecordId = WorkingHours.RecordId,
                        AppKey = Settings.AppKey,
                        CompanyId = Settings.cash.user.CompanyId,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName,
                    };
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(RequestObj);
                    var content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("Content", json)
                        });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/DeleteWorkingHours"), content);
                    response.EnsureSuccessStatusCode();
                    string returndata = JsonConvert.DeserializeObject<string>(Settings.GetJson(await response.Content.ReadAsStringAsync()));
                    Settings.Message = "";
                    if (returndata == "true")
                    {
                        await Settings.homePage.DisplayAlert("Potential", "Record was deleted successfully", "Ok");
                        // The list screen is reloaded first, and the form goes back only if that
                        // reload reports true.
                        if (await Settings.workingHoursScreen.LoadWorkingHourss())
                            ImgBackClick();
                    }
                    else Settings.Message = "An error occured please try again later";

                }
                catch
                {
                    // Any exception, including a non-success status from EnsureSuccessStatusCode,
                    // ends here; IsReady and the indicator are reset below in every case.
                    Settings.Message = "Please check your internet connection";
                }
                IsReady = true;
                AILoading.IsVisible = AILoading.IsRunning = false;
            }
        }

        /// <summary>
        /// Goes back through the host page's back-button handling, as the back arrow does.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        /// <summary>
        /// The button reads Cancel in Add, technician Edit and View, and Reject for approvers; its
        /// text alone decides the branch.
        /// </summary>
        private async void BTCancel_Clicked(object sender, EventArgs e)
        {
            if (BTCancel.Text == "Cancel")
            {
                // Cancel pops the page stack and redraws the host page directly rather than going
                // through ImgBackClick.
                Settings.PageStack.Pop();
                home.RefreshContent();
            }
            else
            {
                await ApproveWorkingHours("Rejected");
            }
        }
        /// <summary>
        /// Approve posts at once, without the hours check or the IsReady guard. Otherwise the hours
        /// label must not read "0". A valid form then posts an AddUpdateWorkingHours request with
        /// the current Operation: "Add" with an empty RecordId for new records, "Edit" with the
        /// loaded id for updates.
        /// </summary>
        private async void BTContinue_Clicked(object sender, EventArgs e)
        {
            bool ValidData = false;
            if (BTContinue.Text == "Approve")
            {
                await ApproveWorkingHours("Approved");
                return;
            }
            // Reads the second span of the hours label, the value CalculateWorkingHours and
            // ResetScreen write; "0" means the end time is not after the start.
            if (LBWorkingHours.FormattedText.Spans[1].Text == "0")
            {
                await home.DisplayAlert("Potential", "Time In must be less than time Out", "Ok");
            }
            else
            {
                ValidData = true;
            }
            if (ValidData && IsReady)
            {
                IsReady = false;
                AILoading.IsVisible = AILoading.IsRunning = true;
                try
                {
                    if (WorkingHours == null)
                        WorkingHours = new WorkingHoursItem();
                    // Each time is sent as the picker date in yyyy-MM-dd, a space, hours and
                    // minutes, then ":000", so 8:30 becomes "<date> 8:30:000". Both ends share the
                    // one date picker. Technician is always the signed-in user, and the hours come
                    // from the label text.
                    var RequestObj = new AddUpdateWorkingHours()
                    {
                        RecordId = WorkingHours.RecordId,
                        TaskCode = Request.TaskCode,
                        Operation = Operation,
                        Technician = Settings.cash.user.UserName,
                        UserName = Settings.cash.user.UserName,
                        TimeIn = DPWorkingHours.Date.ToString("yyyy-MM-dd ") + TPWorkingFrom.Time.ToString(@"h\:mm", CultureInfo.InvariantCulture) + ":000",
                        TimeOut = DPWorkingHours.Date.ToString("yyyy-MM-dd ") + TPWorkingTo.Time.ToString(@"h\:mm", CultureInfo.InvariantCulture) + ":000",
                        WorkingHours = LBWorkingHours.FormattedText.Spans[1].Text,
                        AppKey = Settings.AppKey,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName,
                        Status = "Pending"

                    };

                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(RequestObj);
                    var content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("Content", json)
                        });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/AddUpdateWorkingHours"), content);
                    response.EnsureSuccessStatusCode();
                    // Any reply other than "false" or "duplicate" counts as success; the two
                    // failures set different messages in Settings.Message.
                    string returndata = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    Settings.Message = "";
                    if (returndata != "false" && returndata != "duplicate")
                    {
                        await home.DisplayAlert("Potential", Operation == "Add" ? "Record was added successfully" : "Record was updated successfully", "Ok");
                        if (await Settings.workingHoursScreen.LoadWorkingHourss())
                            ImgBackClick();
                    }
                    else if (returndata == "duplicate")
                    {
                        Settings.Message = ("Duplicate entry");
                    }
                    else Settings.Message = "An error occured please try again later";

                }
                catch (Exception)
                {
                    Settings.Message = "Please check your internet connection";
                }
                IsReady = true;
                AILoading.IsVisible = AILoading.IsRunning = false;
            }
        }

        /// <summary>
        /// A network failure or a non-success status from EnsureSuccessStatusCode shows the
        /// connection message. The method returns true whatever the outcome.
        /// </summary>
        private async Task<bool> ApproveWorkingHours(string Status)
        {
            // Sends only the record id, the acting user and the new status, Approved or Rejected;
            // times and hours are not sent again. It neither sets IsReady nor shows the loading
            // indicator.
            var RequestObj = new ApproveWH()
            {
                RecordId = WorkingHours.RecordId,
                UserName = Settings.cash.user.UserName,
                AppKey = Settings.AppKey,
                BaseDBName = Settings.cash.BaseDBName,
                DBName = Settings.cash.DBName,
                Status = Status
            };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(RequestObj);
            var content = new FormUrlEncodedContent(new[]
                 {
                            new KeyValuePair<string, string>("Content", json)
                        });
            try
            {
                var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/ApproveWH"), content);
                response.EnsureSuccessStatusCode();
                string returndata = Settings.GetJson(await response.Content.ReadAsStringAsync());
                Settings.Message = "";
                // As in the save path, any reply other than "false" or "duplicate" is success, but
                // here "duplicate" gets the generic error message.
                if (returndata != "false" && returndata != "duplicate")
                {
                    await home.DisplayAlert("Potential", Status + " successfully", "Ok");
                    if (await Settings.workingHoursScreen.LoadWorkingHourss())
                        ImgBackClick();
                }
                else
                    Settings.Message = "An error occured please try again later";
            }
            catch (Exception)
            {
                Settings.Message = "Please check your internet connection";
            }
            return true;
        }

        /// <summary>
        /// Restores the defaults for a new entry: Pending status, the signed-in user as technician,
        /// hours "0", the current date and both times at 0:00. Equal times keep the hours at 0, so
        /// a reset form cannot be saved until the end time is moved past the start.
        /// </summary>
        public void ResetScreen()
        {
            LBStatus.FormattedText = Settings.SetFormattedText("Status: ", "Pending", Color.Blue, Color.Black);
            LBTechnician.FormattedText = Settings.SetFormattedText("Technician: ", Settings.cash.user.UserName, Color.Blue, Color.Black);
            LBWorkingHours.FormattedText = Settings.SetFormattedText("Working Hours: ", "0", Color.Blue, Color.Black);
            DPWorkingHours.Date = DateTime.Now;
            TPWorkingFrom.Time = new TimeSpan(0, 0, 0);
            TPWorkingTo.Time = new TimeSpan(0, 0, 0);
        }
    }
}
