/*
 * Shows a full-screen popup that collects a customer signature, a star rating and a written review
 * for the request set on Request, and posts them to the web service. Controls are laid out top to
 * bottom in an absolute layout inside a scroll view, below a fixed title bar. Save checks for a
 * rating and a signature, sends a JSON payload as a form field, and on a "true" reply fills the
 * shared attach-photos screen from Request and the shared send-request screen, closes the popup
 * and shows that screen. IsReady stops a second save while one is in progress.
 */
using System;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using FFImageLoading.Forms;
using SignaturePad.Forms;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;

namespace norroRex
{
    public class RateEmployeePopup : PopupPage
    {
        int w;
        int h;
        public Grid MainLayout;
        AbsoluteLayout Container, MenuBar;
        HomePage home;
        CachedImage ImgBack;
        public SignaturePadView SPVCustomerSignature;
        CustomLabel LBTop, LBRating, LBReview;
        RatingBar RBRating;
        Editor EReview;
        Button BTSave, BTCancel;
        public ScrollView Scroll = new ScrollView();
        /// <summary>
        /// Read from Settings when the popup is created.
        /// </summary>
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        ActivityIndicator AILoading;
        Point AILoadingLocation, BTSaveLocation, BTCancelLocation;
        /// <summary>
        /// Must be set before Save is pressed, since the payload reads its task id, number and
        /// status.
        /// </summary>
        Request request;
        /// <summary>
        /// Becomes true only after the service replies "true"; it is never reset here.
        /// </summary>
        public bool IsSaved;
        /// <summary>
        /// False while a save is awaiting the service, so further taps on Save do nothing.
        /// </summary>
        bool IsReady = true;
        public Request Request { get => request; set
            {
                request = value;
                // Resets the rating and the review for the new request; the signature pad is left
                // as it is.
                RBRating.Rate = 0;
                EReview.Text = "";
            }
        }

        public RateEmployeePopup(int w, int h, HomePage home)
        {
            // Also sets the host page's background colour to black.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor,
            };

            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid();
            MainLayout.RowSpacing = 0;
            MainLayout.ColumnSpacing = 0;
            MainLayout.BackgroundColor = Settings.MainColor;
            // Row 0 is as tall as the title label (43) and holds the bar; row 1 takes the rest and
            // holds the scrolling form.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            LBTop.FontFamily = Settings.EnglishFontFamily;
            Content = MainLayout;
        }

        void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            int HeightRequest = 45;
            int AbsoluteLayoutPaddingStart = 10;
            // With w = 360, fields are 340 wide starting at x = 10.
            int fieldWidth = w - AbsoluteLayoutPaddingStart * 2;
            int LBHeight = 23;

            MenuBar = new AbsoluteLayout()
            {
                BackgroundColor = Settings.DarkColor,
                WidthRequest = w,
                HeightRequest = LBHeight + 20
            };
            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = LBHeight + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "Customer Rating",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // Back image is 33x33 (label height 43 minus 10), placed 5 units in from the top left.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            double StartLocation = 10;
            CustomLabel LBCustomerSignature = new CustomLabel
            {
                WidthRequest = fieldWidth,
                HeightRequest = LBHeight,
                TextColor = CustomLabelColor,
                FontSize = FontSize,
                Text = "Customer Signature"
            };
            Point LBCustomerSignatureLocation = new Point(AbsoluteLayoutPaddingStart, StartLocation);
            Container.Children.Add(LBCustomerSignature, LBCustomerSignatureLocation);

            // A square pad, fieldWidth + 10 on each side, placed at x = 5 so it spans 350 of the
            // 360 width in the example.
            SPVCustomerSignature = new SignaturePadView
            {
                WidthRequest = fieldWidth + AbsoluteLayoutPaddingStart,
                HeightRequest = fieldWidth + AbsoluteLayoutPaddingStart,
                BackgroundColor = Color.White,
                StrokeColor = Color.Black,
                StrokeWidth = 3,
                ClearTextColor = Settings.UnFocusColor
            };
            StartLocation += LBCustomerSignature.HeightRequest;
            Point SPVCustomerSignatureLocation = new Point(AbsoluteLayoutPaddingStart / 2 , StartLocation);
            Container.Children.Add(SPVCustomerSignature, SPVCustomerSignatureLocation);

            
            LBRating = new CustomLabel
            {
                WidthRequest = fieldWidth,
                HeightRequest = LBHeight,
                TextColor = CustomLabelColor,
                FontSize = FontSize,
                Text = "Customer rating for the task"
            };
            // Each step adds the height of the control above plus a 10 gap; in the example the
            // signature starts at y = 33 and this label at 393.
            StartLocation += SPVCustomerSignature.HeightRequest + AbsoluteLayoutPaddingStart;
            Point LBRatingLocation = new Point(AbsoluteLayoutPaddingStart, StartLocation);
            Container.Children.Add(LBRating, LBRatingLocation);

            RBRating = new RatingBar(fieldWidth, HeightRequest);
            StartLocation += LBHeight;
            Point ALRatingLocation = new Point(AbsoluteLayoutPaddingStart, StartLocation);
            Container.Children.Add(RBRating.ALRating, ALRatingLocation);

            LBReview = new CustomLabel
            {
                WidthRequest = fieldWidth,
                HeightRequest = LBHeight,
                TextColor = CustomLabelColor,
                FontSize = FontSize,
                Text = "Customer feedback for the task"
            };
            // The rating bar is assumed 45 high: the review label goes to 416 + 45 + 10 = 471, the
            // editor to 504 and the buttons to 606 in the example.
            StartLocation += HeightRequest + AbsoluteLayoutPaddingStart;
            Point LBReviewLocation = new Point(AbsoluteLayoutPaddingStart, StartLocation);
            Container.Children.Add(LBReview, LBReviewLocation);

            EReview = new Editor
            {
                WidthRequest = fieldWidth,
                HeightRequest = LBHeight * 4,
                TextColor = CustomLabelColor,
                BackgroundColor = Color.White,
                FontSize = FontSize,
                Text = "",
            };
            StartLocation += LBHeight + AbsoluteLayoutPaddingStart;
            Point EReviewLocation = new Point(AbsoluteLayoutPaddingStart, StartLocation);
            Container.Children.Add(EReview, EReviewLocation);

            BTSave = new Button()
            {
                WidthRequest = fieldWidth / 2.0 - 1,
                HeightRequest = HeightRequest,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Text = "Next",
                FontAttributes = FontAttributes.Bold
            };
            StartLocation += LBHeight * 4 + AbsoluteLayoutPaddingStart;
            BTSaveLocation = new Point(AbsoluteLayoutPaddingStart, StartLocation);
            Container.Children.Add(BTSave, BTSaveLocation);

            BTCancel = new Button()
            {
                WidthRequest = fieldWidth / 2.0 - 1,
                HeightRequest = HeightRequest,
                TextColor = Color.White,
                BackgroundColor = CustomLabelColor,
                FontSize = FontSize,
                Text = "Cancel",
                FontAttributes = FontAttributes.Bold
            };
            // Save is 169 wide at x = 10, Cancel starts at 181 after a 2-unit gap and ends at 350,
            // the same right edge as the fields.
            BTCancelLocation = new Point(AbsoluteLayoutPaddingStart + BTCancel.WidthRequest + 2, StartLocation);
            Container.Children.Add(BTCancel, BTCancelLocation);


            AILoading = new ActivityIndicator
            {
                Color = Color.Blue,
                IsRunning = false,
                WidthRequest = w,
            };
            // With h = 800 the spinner sits at y = 400 - 73 = 327 in the scroll content.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 30));
            Container.Children.Add(AILoading, AILoadingLocation);
            BTSave.Clicked += BTSave_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgBackClick()) });
            Scroll.Scrolled += Scroll_Scrolled;
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Moves the spinner by the scroll offset so it stays at the same place on screen while
            // the form scrolls.
            AILoading.TranslationY = e.ScrollY;
        }

        private async void ImgBackClick()
        {
            await home.Navigation.PopPopupAsync();
        }

        private async void BTCancel_Clicked(object sender, EventArgs e)
        {
            await home.Navigation.PopPopupAsync();
        }

        private async void BTSave_Clicked(object sender, EventArgs e)
        {
            bool goodData = true;
            // Both checks always run; if both fail the signature message replaces the rating
            // message.
            if (RBRating.Rate == 0)
            {
                goodData = false;
                Settings.Message = "Please rate the task";
            }
            using Stream stream = await SPVCustomerSignature.GetImageStreamAsync(SignatureImageFormat.Png);
            if (stream == null)
            {
                goodData = false;
                Settings.Message = "Please sign before saving";
            }
            // A save already in progress makes this tap do nothing, even with valid data.
            if (goodData && IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    Settings.Message = "";
                    string signature = Settings.CompressImage(stream);
                    RateEmployee rate = new RateEmployee()
                    {
                        CompanyId = Settings.cash.user.CompanyId,
                        CustomerNo = Settings.cash.user.UserId,
                        TaskId = Request.TaskRecordId,
                        CustomerRating = RBRating.Rate + "",
                        CustomerReview = EReview.Text,
                        AppKey = Settings.AppKey,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName,
                        Signature = signature,
                        UserType = Settings.cash.user.UserType,
                        JobNo = Request.RequestNo,
                        Status = Request.Status
                    };
                    string content = JsonConvert.SerializeObject(rate);
                    // The whole JSON payload travels as one form field named Content.
                    var postData = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string,string>("Content",content)
                    });
                    HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/RateEmployee"), postData);
                    // A non-success status throws and ends in the catch below, as does any other
                    // failure in this block, including the screen setup after a good reply.
                    response.EnsureSuccessStatusCode();
                    string result = await response.Content.ReadAsStringAsync();
                    string json = Settings.GetJson(result);
                    // The reply is a JSON string after Settings.GetJson; only the exact text
                    // "true" counts as success.
                    string reply = JsonConvert.DeserializeObject<string>(json);
                    if (reply == "true")
                    {
                        await home.DisplayAlert("Potential", "Customer feedback was sent successfully", "Ok");
                        IsSaved = true;
                        Settings.attachPhotosScreen.ISSelect = await Settings.CheckSettingAsync("SelectPhoto");
                        // The screen's request is built from Request.Clone(), then its status and
                        // remarks are overwritten from the send-request screen; the status is
                        // taken from span 1 of the status label.
                        Settings.attachPhotosScreen.Request = Request.Clone();
                        Settings.attachPhotosScreen.Request.Status = Settings.sendRequest.LBStatus.FormattedText.Spans[1].Text;
                        Settings.attachPhotosScreen.Request.Remarks = Settings.sendRequest.ERemarks.Text;
                        try
                        {
                            // Asset number and name come from spans 1 and 3 of the asset label;
                            // any failure here is ignored and the asset fields keep the values
                            // from the clone.
                            Settings.attachPhotosScreen.Request.AssetNo = Settings.sendRequest.LBAsset.FormattedText.Spans[1].Text;
                            Settings.attachPhotosScreen.Request.AssetName = Settings.sendRequest.LBAsset.FormattedText.Spans[3].Text;
                        }
                        catch { }
                        Settings.attachPhotosScreen.ResetScreen();
                        Settings.attachPhotosScreen.RemoveTheRequest = Settings.sendRequest.IsRemove
                            (Settings.sendRequest.CurrentType, Settings.sendRequest.LBStatus.FormattedText.Spans[1].Text);
                        Settings.attachPhotosScreen.TaskImageList = Settings.sendRequest.TaskDetails.TaskImageList;
                        // The popup is closed before the host page's content is replaced with the
                        // attach-photos layout.
                        await home.Navigation.PopPopupAsync();
                        home.Content = Settings.attachPhotosScreen.MainLayout;
                    }
                    else
                        Settings.Message = "An error occured please try again later";
                }
                catch(Exception)
                {
                    Settings.Message = "Please check your internet connection";
                }
                // Runs after success, an error reply or an exception alike, so Save works again
                // and the spinner stops.
                IsReady = true;
                AILoading.IsRunning = false;
            }
        }
        protected override bool OnBackButtonPressed()
        {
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
