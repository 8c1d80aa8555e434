/*
 * Builds the screen where a customer rates the technician on a request or, when ReopenTask is set,
 * sends feedback asking for the job to be reopened. The constructor lays out a fixed-position form
 * in an AbsoluteLayout, wraps it in a ScrollView and puts it under a top menu bar in a two-row
 * Grid. The Request and ReopenTask setters change controls that InitializeComponents creates, so
 * they can only run after construction. Save checks the input, serializes a TaskReopen or
 * RateEmployee object to JSON, posts it, and reports the result through Settings.Message or an
 * alert. Cancel pops Settings.PageStack and refreshes the home page.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace norroRex
{
    public class RateEmployeeScreen
    {
        /// <summary>
        /// Screen width and height in layout units; every control position and size below is worked
        /// out from them.
        /// </summary>
        private int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;
        public ScrollView Scroll = new ScrollView();
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        CustomLabel LBRating;
        RatingBar RBRating;
        CustomLabel LBReview;
        Editor EReview;
        Button BTSave, BTCancel;
        ActivityIndicator AILoading;
        Point AILoadingLocation, BTSaveLocation, BTCancelLocation;
        /// <summary>
        /// Blocks overlapping saves: it is cleared when a post starts and set again once it ends,
        /// so tapping Save during a request does nothing.
        /// </summary>
        bool IsReady = true;

        Request request;
        /// <summary>
        /// Assigning a request resets the rating to 0 and empties the editor, so nothing typed for
        /// an earlier request carries over.
        /// </summary>
        public Request Request
        {
            get { return request; }
            set
            {
                request = value;
                RBRating.Rate = 0;
                EReview.Text = "";
            }
        }
        bool reopenTask;

        /// <summary>
        /// True puts the screen in reopen mode: it hides the rating label and bar, changes the
        /// texts, and lets Save skip the rating check. False restores the rating texts and shows
        /// them again.
        /// </summary>
        public bool ReopenTask
        {
            get
            {
                return reopenTask;
            }

            set
            {
                reopenTask = value;
                if (value)
                {
                    LBTop.Text = "Job Reopen Request";
                    LBRating.IsVisible = RBRating.View.IsVisible = false;
                    LBReview.Text = "Please write your feedback about the job. note that your job will be reopened again.";
                }
                else
                {
                    LBReview.Text = "Your review about technician.";
                    LBTop.Text = "Rate Technician";
                    LBRating.IsVisible = RBRating.View.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// InitializeComponents must run before the grid is built, because the grid reads
        /// LBTop.HeightRequest and MenuBar, which that method creates.
        /// </summary>
        public RateEmployeeScreen(int w, int h, HomePage home)
        {

            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid();
            MainLayout.RowSpacing = 0;
            MainLayout.ColumnSpacing = 0;
            MainLayout.BackgroundColor = Settings.MainColor;
            // The first row fits the menu bar (LBTopHeight + 20 = 43); the second row takes the
            // rest of the height for the scrolling form.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
            // Set after the SetFont calls, so any font they give LBTop is replaced by the English
            // family.
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }
        private void InitializeComponents()
        {
            double FontSizeH3 = Settings.FontSize;
            // BTheight is the height of the buttons and the rating bar, and LBTopHeight is the
            // base line height. Fields are inset 10 on each side, so fieldWidth is w - 20.
            int BTheight = 45, fieldWidth = w - 20, LBTopHeight = 23;
            MenuBar = new AbsoluteLayout()
            {
                BackgroundColor = Settings.DarkColor,
                WidthRequest = w,
                HeightRequest = LBTopHeight + 20
            };
            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = LBTopHeight + 20,
                TextColor = Color.White,
                FontSize = FontSizeH3 + 2,
                Text = "Rate Technician",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold

            };
            MenuBar.Children.Add(LBTop, new Point(
                0, 0));
            ImgBack = new CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // Centres the form vertically. The estimated content height is 23*6 + 45*2 + 30 = 258,
            // so with h = 640 this gives (640 - 43 - 258) / 2 = 169.5, and 149.5 after moving it
            // up by 20. On short screens the result is clamped to 0 so the form never starts above
            // the top.
            double y = (h - LBTop.HeightRequest - (LBTopHeight * 6 + BTheight * 2 + 30)) / 2;
            y -= 20;
            y = y > 0 ? y : 0;



            LBRating = new CustomLabel()
            {
                WidthRequest = fieldWidth,
                HeightRequest = LBTopHeight,
                TextColor = CustomLabelColor,
                FontSize = FontSizeH3,
                Text = "Your rating to Technician.",
            };
            Point pLBRating = new Point(10, y);
            Container.Children.Add(LBRating, pLBRating);

            RBRating = new RatingBar(fieldWidth, BTheight);
            // Positions follow each other down the form. Starting from 149.5: rating label 149.5,
            // bar 172.5, review label 227.5, editor 260.5, buttons 362.5.
            y += LBTopHeight;
            Point pRBRating = new Point(10, y);

            Container.Children.Add(RBRating.ALRating, pRBRating);

            LBReview = new CustomLabel()
            {
                WidthRequest = fieldWidth,
                HeightRequest = Settings.CustomLabelheight * 2,
                TextColor = CustomLabelColor,
                FontSize = FontSizeH3,
                Text = "Your review about Technician.",
            };
            // Moves down past the rating bar (BTheight) and a 10-unit gap.
            y += BTheight + 10;
            Point pLBReview = new Point(10, y);
            Container.Children.Add(LBReview, pLBReview);

            EReview = new Editor()
            {
                WidthRequest = fieldWidth,
                HeightRequest = LBTopHeight * 4,
                TextColor = CustomLabelColor,
                BackgroundColor = Color.White,
                FontSize = FontSizeH3,
                Text = "",
            };

            y += LBTopHeight + 10;
            Point pEReview = new Point(10, y);
            Container.Children.Add(EReview, pEReview);

            BTSave = new Button()
            {
                WidthRequest = fieldWidth / 2d - 1,
                HeightRequest = BTheight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSizeH3,
                Text = "Save",
                FontAttributes = FontAttributes.Bold
            };
            // Moves down past the editor, which is LBTopHeight * 4 = 92 tall, plus a 10-unit gap.
            y += LBTopHeight * 4 + 10;
            BTSaveLocation = new Point(10, y);
            Container.Children.Add(BTSave, BTSaveLocation);

            BTCancel = new Button()
            {
                WidthRequest = fieldWidth / 2d - 1,
                HeightRequest = BTheight,
                TextColor = Color.White,
                BackgroundColor = CustomLabelColor,
                FontSize = FontSizeH3,
                Text = "Cancel",
                FontAttributes = FontAttributes.Bold
            };
            // Each button is fieldWidth / 2 - 1 wide, so with the 2-unit gap the pair spans
            // exactly fieldWidth. With w = 360: fieldWidth = 340, each button is 169, Cancel starts
            // at 181 and ends at 350.
            BTCancelLocation = new Point(10 + (BTCancel.WidthRequest) + 2, y);
            Container.Children.Add(BTCancel, BTCancelLocation);

            AILoading = new ActivityIndicator
            {
                Color = Color.Blue,
                IsRunning = false,
                WidthRequest = w
            };
            // h / 2 is integer division. With h = 640 the spinner sits at 320 - 73 = 247, and it
            // spans the full width.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 30));
            Container.Children.Add(AILoading, AILoadingLocation);

            BTSave.Clicked += BTSave_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ImgBackClick(); }) });
            // Only the spinner follows scrolling; the other controls stay where they were placed
            // inside Container.
            Scroll.Scrolled += Scroll_Scrolled;
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Shifting the spinner by the scroll offset cancels the content's movement, so it
            // stays at the same place on screen while the form scrolls.
            AILoading.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Removes the spinner and adds it back at AILoadingLocation, which also moves it to the
        /// end of Container's children. It acts only when the spinner is already in Container.
        /// </summary>
        private void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }
        private void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
        private void BTCancel_Clicked(object sender, EventArgs e)
        {
            // Pops the top entry of Settings.PageStack and then asks the home page to refresh its
            // content.
            Settings.PageStack.Pop();
            home.RefreshContent();
        }
        private async void BTSave_Clicked(object sender, EventArgs e)
        {
            bool CanContinue = true;
            // A rate of 0 means no star has been chosen, since the Request setter resets it to 0.
            // It blocks saving only when not in reopen mode.
            if (RBRating.Rate == 0 && !ReopenTask)
            {
                CanContinue = false;
                Settings.Message = "Please rate the Technician";
            }
            if (CanContinue)
            {
                // If a previous save is still waiting for its reply, this tap is ignored without a
                // message.
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;

                    try
                    {
                        Settings.Message = "";
                        // Both payloads carry company, customer, task id, review text, app key and
                        // database names. Reopen adds the problem type and request number. Rating
                        // adds CustomerRating as a string, so Rate 4 becomes "4".
                        object payload = ReopenTask ? new TaskReopen()
                        {
                            CompanyId = Settings.cash.user.CompanyId,
                            CustomerNo = Settings.cash.user.UserId,
                            TaskId = this.Request.TaskRecordId,
                            CustomerReview = EReview.Text,
                            Task = request.ProblemType,
                            TaskCode = request.RequestNo,
                            AppKey = Settings.AppKey,
                            BaseDBName = Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName
                        } : new RateEmployee()
                        {
                            CompanyId = Settings.cash.user.CompanyId,
                            CustomerNo = Settings.cash.user.UserId,
                            TaskId = this.Request.TaskRecordId,
                            CustomerReview = EReview.Text,
                            CustomerRating = (RBRating.Rate) + "",
                            AppKey = Settings.AppKey,
                            BaseDBName = Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName,
                        };
                        var jsonObject = JsonConvert.SerializeObject(payload);
                        // The whole JSON goes as one URL-encoded form field named Content, not as
                        // a JSON request body.
                        var content = new System.Net.Http.FormUrlEncodedContent(new[]
                                    {
                                             new System.Collections.Generic.KeyValuePair<string, string>("Content", jsonObject)
                                    });
                        // The endpoint follows the mode: WebServiceUrl + "/TaskReopen" or
                        // WebServiceUrl + "/RateEmployee".
                        var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/"+(ReopenTask? "TaskReopen" : "RateEmployee")), content);
                        // A non-success status throws here, so it ends in the connection message
                        // in the catch below.
                        response.EnsureSuccessStatusCode();
                        // The body first goes through Settings.GetJson and is then read as a JSON
                        // string. Only the exact value "true" counts as success.
                        var reply = JsonConvert.DeserializeObject<string>(Settings.GetJson(await response.Content.ReadAsStringAsync()));

                        if (reply == "true")
                        {
                            await home.DisplayAlert("Potential", "Your feedback was sent successfully", "Ok");
                            // Runs only after the alert is dismissed, and replaces the home page
                            // content with the main page layout.
                            home.Content = Settings.mainPage.MainLayout;

                        }
                        else
                        {
                            Settings.Message = "An error occured please try again later";

                        }

                    }
                    catch (Exception)
                    {
                        // Every exception lands here, including bad status codes and replies that
                        // cannot be parsed, and all of them show the same connection message.
                        Settings.Message = "Please check your internet connection";
                    }
                    // Runs after success, a rejected reply or an exception, so the screen accepts
                    // another save and the spinner stops.
                    IsReady = true;
                    AILoading.IsRunning = false;

                }
            }
        }
    }
}
