/*
 * Builds a Xamarin.Forms dashboard with a title bar, a technician and problem filter panel, and
 * five stacked summary cards in a scroll area. Each card shows a rating, a colored legend and a
 * radial gauge. The constructor builds every control, and ResetScreen sets the filter's visibility
 * and resets both filter labels to "All". LoadDashboard then posts the filter values to the web
 * service and assigns the Dashboard property, whose setter fills the cards. Tapping a filter label
 * opens a SelectionPopup; when it closes, the choice is written back into the label and
 * LoadDashboard runs again, reading the label text as the new filter.
 */
#region Using
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

using Newtonsoft.Json;
using SignaturePad.Forms;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Threading.Tasks;
using Microcharts;
using SkiaSharp;
#endregion

namespace norroRex
{
    public class DashboardScreen
    {
        #region Variable

        // Screen
        private int w, h;
        /// <summary>
        /// Holds Container, so the cards and the loading indicator scroll together.
        /// </summary>
        public ScrollView Scroll = new ScrollView();
        /// <summary>
        /// Root grid with the menu bar, filter panel and scroll area in rows 0, 1 and 2.
        /// </summary>
        public Grid MainLayout;
        /// <summary>
        /// Absolute layout holding the five summary cards and, added last, the loading indicator.
        /// </summary>
        private AbsoluteLayout Container;
        private HomePage home;

        // Menu Bar
        private AbsoluteLayout MenuBar;
        private FFImageLoading.Forms.CachedImage ImgBack;
        private Label LBTop;

        // Manager Select
        public StackLayout SLManagerSelection;
        private AbsoluteLayout ALManagerSelection;
        private Frame FManagerSelection;
        private Label LBTechnician;
        private Label LBProblemType;

        // Color
        private Color MainColor = Settings.MainColor;
        private Color CustomLabelColor = Color.Black;
        private Color ButtonColor = Settings.DarkColor;
        private RequestSummaryView[] RequestSummaryViewList;

        private int width;

        /// <summary>
        /// Guards LoadDashboard so that only one request runs at a time.
        /// </summary>
        private bool IsReady = true;
        private Dashboard dashboard = new Dashboard();
        private ActivityIndicator AILoading;
        /// <summary>
        /// Fixed point of the indicator inside Container; Scroll_Scrolled shifts it by TranslationY
        /// instead of moving this point.
        /// </summary>
        private Point AILoadingLocation;

        /// <summary>
        /// Task List
        /// </summary>
        public Dashboard Dashboard
        {
            get
            {
                return dashboard;
            }
            // Fills card i from TaskSummaryList[i] for each of the five cards, so the list must
            // have at least five entries. The count fields must parse as floats.
            set
            {
                dashboard = value;
                string RequestsOrTasks = Settings.cash.user.UserType == "Customer" ? "Requests" : "Tasks";


                for (int i = 0; i < RequestSummaryViewList.Length; i++)
                {
                    #region Rating

                    // The "0" prefix makes an empty or null rating parse as 0. For example, "4.5"
                    // becomes "04.5", which parses as 4.5, and ".5" becomes "0.5".
                    RequestSummaryViewList[i].RBRating.Rate = float.Parse("0" + value.TaskSummaryList[i].AverageRating);

                    #endregion

                    #region PieChart

                    List<Microcharts.Entry> entries = new List<Microcharts.Entry>();
                    // Total is the sum of the four counts; for example, 2 canceled, 3 pending, 1
                    // in process and 4 completed give 10.
                    float total = float.Parse(value.TaskSummaryList[i].Canceled) + float.Parse(value.TaskSummaryList[i].Pending) +
                            float.Parse(value.TaskSummaryList[i].InProcess) + float.Parse(value.TaskSummaryList[i].Completed);
                    // Each legend color is the RGB form of the hex color of the matching chart
                    // entry below, so legend swatches and gauge rings match.
                    var TotalSpan = GetSpans(Color.FromRgb(146, 165, 132), "Total: " + total);
                    var PendingSpan = GetSpans(Color.FromRgb(255, 224, 102), "Pending: " + value.TaskSummaryList[i].Pending);
                    var InProcessSpan = GetSpans(Color.FromRgb(77, 195, 255), "In Process: " + value.TaskSummaryList[i].InProcess);
                    var CompletedSpan = GetSpans(Color.FromRgb(46, 184, 46), "Completed: " + value.TaskSummaryList[i].Completed);
                    var CanceledSpan = GetSpans(new Color(0.8, 0.0, 0.0), "Canceled: " + value.TaskSummaryList[i].Canceled);

                    FormattedString formattedString = new FormattedString();
                    // Replacing In Process's trailing padding with a newline splits the legend
                    // into two lines: Total, Pending and In Process, then Completed and Canceled.
                    InProcessSpan[1].Text = InProcessSpan[1].Text.TrimEnd() + "\n";
                    formattedString.Spans.Add(TotalSpan[0]);
                    formattedString.Spans.Add(TotalSpan[1]);
                    formattedString.Spans.Add(PendingSpan[0]);
                    formattedString.Spans.Add(PendingSpan[1]);

                    formattedString.Spans.Add(InProcessSpan[0]);
                    formattedString.Spans.Add(InProcessSpan[1]);

                    formattedString.Spans.Add(CompletedSpan[0]);
                    formattedString.Spans.Add(CompletedSpan[1]);

                    formattedString.Spans.Add(CanceledSpan[0]);
                    formattedString.Spans.Add(CanceledSpan[1]);

                    RequestSummaryViewList[i].LBDetails.FormattedText = formattedString;

                    entries.Add(new Microcharts.Entry(float.Parse(value.TaskSummaryList[i].Canceled))
                    {
                        Color = SKColor.Parse("#cc0000")
                    });
                    entries.Add(new Microcharts.Entry(float.Parse(value.TaskSummaryList[i].Pending))
                    {
                        Color = SKColor.Parse("#ffe066")
                    });
                    entries.Add(new Microcharts.Entry(float.Parse(value.TaskSummaryList[i].InProcess))
                    {
                        Color = SKColor.Parse("#4dc3ff")
                    });
                    entries.Add(new Microcharts.Entry(float.Parse(value.TaskSummaryList[i].Completed))
                    {
                        Color = SKColor.Parse("#2eb82e")
                    });
                    // Total is added as the fifth entry, so the gauge draws a ring for it next to
                    // the four status rings.
                    entries.Add(new Microcharts.Entry(total)
                    {
                        Color = SKColor.Parse("#92a584")
                    });

                    RequestSummaryViewList[i].Chart.Chart = new RadialGaugeChart() { Entries = entries };
                    RequestSummaryViewList[i].Chart.IgnorePixelScaling = false;

                    #endregion

                    #region Title
                    // The card index fixes the period: 0 is the current month, 1 last month, 2 and
                    // 3 the last 6 and 12 months, and 4 all time. The word is "Requests" for the
                    // Customer user type and "Tasks" otherwise.
                    switch (i)
                    {
                        case 0:
                            RequestSummaryViewList[i].LBHead.Text = "Current Month " + RequestsOrTasks;
                            break;
                        case 1:
                            RequestSummaryViewList[i].LBHead.Text = "Last Month " + RequestsOrTasks;
                            break;
                        case 2:
                            RequestSummaryViewList[i].LBHead.Text = "Last 6 Month " + RequestsOrTasks;
                            break;
                        case 3:
                            RequestSummaryViewList[i].LBHead.Text = "Last 12 Month " + RequestsOrTasks;
                            break;
                        case 4:
                            RequestSummaryViewList[i].LBHead.Text = "All Your " + RequestsOrTasks;
                            break;
                        default:
                            break;
                    }

                    #endregion
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns a legend item as two spans: a bold square swatch in the given color, two points
        /// larger than the base font, then the black label text. The label has one leading space
        /// and three trailing spaces that separate it from the next item.
        /// </summary>
        private Span[] GetSpans(Color color, string Text)
        {
            Span[] spans = new Span[2];

            spans[0] = new Span()
            {
                Text = "■",
                FontSize = Settings.FontSize + 2,
                FontAttributes = FontAttributes.Bold,
                ForegroundColor = color
            };

            spans[1] = new Span()
            {
                Text = " " + Text + "   ",
                FontSize = Settings.FontSize,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Settings.EnglishFontFamily,
                ForegroundColor = Color.Black
            };

            return spans;
        }
        /// <summary>
        /// The menu bar, manager filter and scroll area sit in grid rows 0, 1 and 2. Row 1 starts at
        /// a height of 0; ResetScreen gives it the filter's height for the roles that see it.
        /// </summary>
        public DashboardScreen(int w, int h, HomePage home)
        {
            // InitializeComponents must run before the grid rows are defined, because row 0 takes
            // its height from LBTop.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;

            Container = new AbsoluteLayout() { WidthRequest = w, BackgroundColor = MainColor };
            InitializeComponents();

            Scroll.Content = Container;

            MainLayout = new Grid() { RowSpacing = 10, BackgroundColor = Settings.MainColor, };
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition() { Height = 0 });
            // A row with no height set takes the remaining space, so the scroll area fills the
            // grid below the filter row.
            MainLayout.RowDefinitions.Add(new RowDefinition() { });
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SLManagerSelection, 0, 1);

            Settings.SetFont(ref Container);
            Settings.SetFont(ref ALManagerSelection);
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }

        private void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            // With a fixed height of 23, the menu bar and title are 43 high, and the back image is
            // 33 square at (5,5), drawn over the title's left edge.
            width = w - 20;
            int height = 23;

            MenuBar = new AbsoluteLayout() { BackgroundColor = Settings.DarkColor, WidthRequest = w, HeightRequest = height + 20 };
            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = height + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "Dashboard",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            // The panel is two label rows high. The problem label sits one row below the
            // technician label, and the frame is 10 wider than its content.
            SLManagerSelection = new StackLayout() { WidthRequest = w, HeightRequest = (Settings.CustomLabelheight + 5) * 2 };
            ALManagerSelection = new AbsoluteLayout() { WidthRequest = w - 30, HeightRequest = SLManagerSelection.HeightRequest, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            LBTechnician = new CustomLabel()
            {
                WidthRequest = ALManagerSelection.WidthRequest,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = " Select Technicain",
                TextColor = Settings.UnFocusColor,
                FontSize = FontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALManagerSelection.Children.Add(LBTechnician, new Point(0, 0));
            LBProblemType = new CustomLabel()
            {
                WidthRequest = ALManagerSelection.WidthRequest,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = " Select Problem Type",
                TextColor = Settings.UnFocusColor,
                FontSize = FontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALManagerSelection.Children.Add(LBProblemType, new Point(0, Settings.CustomLabelheight + 5));

            FManagerSelection = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                WidthRequest = ALManagerSelection.WidthRequest + 10,
                HeightRequest = ALManagerSelection.HeightRequest,
                OutlineColor = Color.Blue,
                HasShadow = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = ALManagerSelection
            };
            SLManagerSelection.Children.Add(FManagerSelection);

            double Y = 1;
            // Each card is w - 20 wide and its height is that width plus one label row and two
            // button heights. For w = 400 the width is 380.
            Settings.RequestSummaryViewWidth = w - 20;
            Settings.RequestSummaryViewHeight = Settings.RequestSummaryViewWidth + Settings.CustomLabelheight + 5 + (Settings.ButtonHeight * 2);
            RequestSummaryViewList = new RequestSummaryView[5];
            // Cards stack from y = 1 with a 5-unit gap. With card height H, they sit at 1, 6 + H,
            // 11 + 2H and so on.
            for (int i = 0; i < 5; i++)
            {
                RequestSummaryViewList[i] = new RequestSummaryView();
                Container.Children.Add(RequestSummaryViewList[i].View, new Point(10, Y));
                Y += 5 + Settings.RequestSummaryViewHeight;
            }

            #region Event Inletlization

            
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { ImgBackClick(); }) });
            // The commands start the async click handlers without awaiting them.
            LBTechnician.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { LBTechnicianClickAsync(); }) });
            LBProblemType.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { LBProblemClickAsync(); }) });
            Scroll.Scrolled += Scroll_Scrolled;

            AILoading = new ActivityIndicator { Color = Color.Blue, IsRunning = false, WidthRequest = w };
            // For h = 800 the indicator sits at y = 400 - (43 + 60) = 297. It is added after the
            // cards, so it is drawn on top of them.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);

            #endregion
        }
        /// <summary>
        /// An empty SelectedItem counts as no choice, so the label stays as it is and nothing
        /// reloads.
        /// </summary>
        private async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
        {
            SelectionPopup SelectionPopup = (SelectionPopup)sender;

            if (SelectionPopup.SelectedItem != "")
            {
                #region Technician
                string key, title;
                switch (SelectionPopup.Tag)
                {
                    // "Name (Contractor)" becomes title "Contractor: " with key "Name", and
                    // "(Technician)" entries are handled the same way. "All Technicians" and "All
                    // Contractors" keep the full text as the key. "All" keeps the combined title
                    // with key "All".
                    case "Technician":
                        key = SelectionPopup.SelectedItem;
                        title = "Technicain/Contractor: ";

                        if (key.Contains("(Contractor)"))
                        {
                            title = "Contractor: ";
                            key = key.Replace(" (Contractor)", "");
                        }
                        else
                        {
                            // Trim Technician word
                            if (key.Contains("(Technician)"))
                            {
                                title = "Technician: ";
                                key = key.Replace(" (Technician)", "");
                            }
                            else if (key.Contains("All Technicians"))
                            {
                                title = "Technician: ";

                            }
                            else if (key.Contains("All Contractors"))
                            {
                                title = "Contractor: ";

                            }
                        }
                        LBTechnician.FormattedText = Settings.SetFormattedText(title, key, Color.Blue, Color.Black);
                        break;
                    case "Problem":

                        LBProblemType.FormattedText = Settings.SetFormattedText("Problem: ", SelectionPopup.SelectedItem, Color.Blue, Color.Black);
                        break;
                    default:
                        break;
                }
                #endregion
                // The reload is not awaited. LoadDashboard reads the label text just set as the
                // new filter.
                LoadDashboard();
            }
        }

        /// <summary>
        /// Builds three fixed choices followed by one "Name (Department)" item per technician, so
        /// two technicians give five items. The department suffix is what the disappearing handler
        /// parses.
        /// </summary>
        private async Task LBTechnicianClickAsync()
        {
            SelectionPopup sp = new SelectionPopup(w, h, home) { Tag = "Technician" };
            string[] Technician = new string[Settings.TechnicianList.Length + 3];
            Technician[0] = "All";
            Technician[1] = "All Technicians";
            Technician[2] = "All Contractors";
            for (int i = 3; i < Technician.Length; i++)
            {
                Technician[i] = Settings.TechnicianList[i - 3].TechnicainName + " (" + Settings.TechnicianList[i - 3].Department + ")";
            }
            sp.SelectionList = Technician;
            await home.Navigation.PushPopupAsync(sp);
            // The handler is attached once the push completes. Each click creates a new popup, so
            // handlers never pile up on one instance.
            sp.Disappearing += SelectionPopup_DisappearingAsync;
        }

        private async Task LBProblemClickAsync()
        {
            SelectionPopup sp = new SelectionPopup(w, h, home) { Tag = "Problem" };
            string[] problems = new string[Settings.AppData.ProblemList.Length + 1];
            problems[0] = "All";
            for (int i = 1; i < problems.Length; i++)
            {
                // A null problem name becomes "", which the disappearing handler treats as no
                // selection.
                problems[i] = Settings.AppData.ProblemList[i - 1].ProblemName ?? "";
            }
            sp.SelectionList = problems;
            await home.Navigation.PushPopupAsync(sp);
            sp.Disappearing += SelectionPopup_DisappearingAsync;
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Offsetting by the scroll distance keeps the indicator at the same visible height
            // while the content scrolls.
            AILoading.TranslationY = e.ScrollY;
        }

        /// <summary>
        /// Removes the indicator and adds it back at its stored point, which moves it to the end of
        /// Container's children. Does nothing if it is not in Container.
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

        /// <summary>
        /// Returns false without doing anything while a request is in flight. Otherwise it returns
        /// true only when data arrives and is applied to the cards.
        /// </summary>
        public async Task<bool> LoadDashboard()
        {
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    string json = JsonConvert.SerializeObject(new GetDashboard()
                    {
                        CompanyId = Settings.cash.user.CompanyId,
                        UserId = Settings.cash.user.UserId,
                        UserName = Settings.cash.user.UserName,
                        UserType = Settings.cash.user.UserRole,
                        Technician = LBTechnician.FormattedText.Spans[1].Text,
                        ProblemType = LBProblemType.FormattedText.Spans[1].Text,
                        AppKey = Settings.AppKey,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName,
                    });

                    FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("Content", json),
                    });
                    // The JSON goes in a single form field named "Content", posted to the
                    // GetDashboard endpoint under the configured base URL.
                    HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetDashboard"), content);
                    // A non-success status throws here and is reported by the catch below as a
                    // connection problem.
                    response.EnsureSuccessStatusCode();

                    string returnedJson = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    Settings.Message = "";

                    switch (returnedJson)
                    {
                        // The literal "false" means the service refused, so an error message is
                        // set and the method falls through to return false.
                        case "false":
                            Settings.Message = "An error occured please try again later";
                            break;

                        default:
                            // The Dashboard setter fills every card. A parse error inside it is
                            // also caught below and shown as the connection message.
                            Dashboard = JsonConvert.DeserializeObject<Dashboard>(returnedJson);
                            IsReady = true;
                            AILoading.IsRunning = false;
                            return true;
                    }
                }
                catch (Exception)
                {
                    Settings.Message = "Please check your internet connection";
                }
                // Reached after a "false" reply or any exception, so the guard and spinner are
                // always reset before returning false.
                IsReady = true;
                AILoading.IsRunning = false;
            }
            return false;
        }   

        public void ResetScreen()
        {
            // Contractors, technicians and customers get no filter panel, so its row collapses to
            // 0 with tighter spacing. Every other role sees it at full panel height.
            if (Settings.cash.user.UserRole == "Contractor" || Settings.cash.user.UserRole == "Technician" || Settings.cash.user.UserRole == "Customer")
            {

                MainLayout.RowSpacing = 5;
                FManagerSelection.IsVisible = false;
                MainLayout.RowDefinitions[1].Height = 0;
            }
            else
            {
                MainLayout.RowSpacing = 10;
                FManagerSelection.IsVisible = true;
                MainLayout.RowDefinitions[1].Height = SLManagerSelection.HeightRequest;
            }
            // Both filters go back to "All". Call this before the first LoadDashboard, which reads
            // these labels as the request filters.
            LBProblemType.FormattedText = Settings.SetFormattedText("Problem: ", "All", Color.Blue, Color.Black);
            LBTechnician.FormattedText = Settings.SetFormattedText("Technicain/Contractor: ", "All", Color.Blue, Color.Black);
        }
    }
}
