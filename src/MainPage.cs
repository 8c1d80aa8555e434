using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// Builds the home menu as a plain layout, not a Page. HomePage shows it by assigning
    /// MainLayout to its Content, the same way the other screens are swapped in.
    /// </summary>
    public class MainPage
    {
        int w;
        int h;
        public Grid MainLayout;
        public ScrollView Scroll = new ScrollView();
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        CachedImage ImgControlPanel;
        HomePage home;
        Color MainColor = Color.FromRgb(222, 235, 247);
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        public int ServiceCount = 3;
        CustomLabel LBTop;
        CachedImage ImgLogo;
        CachedImage ImgPaner;
        SearchBar SBSearch;
        Point SBSearchLocation;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        CachedImage[] ImgServiceList;
        double ImagesYPoint;
        /// <summary>
        /// Busy flag. It is cleared while a load is in flight and set back afterwards, so branches
        /// that test it ignore taps until the load finishes.
        /// </summary>
        bool IsReady = true;
        CustomLabel LBEmpty;
        CustomLabel LBLine;
        Point LBLineLocation;
        /// <summary>
        /// w and h are set only here, and the whole page is laid out from them once, so a different
        /// size needs a new instance. InitializeComponents must run before the grid is built
        /// because row 0 takes its height from LBTop.
        /// </summary>
        public MainPage(int w, int h, HomePage home)
        {
            this.home = home;
            this.w = w;
            this.h = h;

            // The container is as wide as the page, so tiles can be placed by absolute x.
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor};
            InitializeComponents();
            Scroll.Content = Container;

            MainLayout = new Grid { RowSpacing = 0, BackgroundColor = MainColor };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            // Row 1 holds the banner image but gets zero height, so the banner is collapsed. Row 2
            // takes the remaining height for the scrolling tile area.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = 0 });
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            MainLayout.Margin = new Thickness{ };
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ImgPaner, 0, 1);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref MenuBar);
        }
        /// <summary>
        /// Builds the controls that survive ResetImageListAsync. The menu tiles themselves are
        /// created there, not here.
        /// </summary>
        void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            int SearchHeight = 45;
            int PannerWidth = w - 20;
            int MenuBarHeight = 23;
            // The bar and its title label are 23 * 2 + 20 = 66 units tall.
            MenuBar = new AbsoluteLayout {
                BackgroundColor = MainColor,
                WidthRequest = w,
                HeightRequest = MenuBarHeight*2 + 20
            };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = MenuBarHeight*2 + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "",
                BackgroundColor = MainColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            // The logo is 66 * 1.7 = 112.2 units square, taller than the bar. It is right-aligned
            // with a 35-unit margin and lifted 15 units by TranslationY.
            ImgLogo = new CachedImage
            {
                HeightRequest = LBTop.HeightRequest * 1.7,
                WidthRequest = LBTop.HeightRequest * 1.7
            };
            ImgLogo.Aspect = Xamarin.Forms.Aspect.AspectFill;
            ImgLogo.Source = ImageSource.FromResource("norroRex.Images.Logo.png");
            var point = new Point(w - ImgLogo.WidthRequest - 35, 0);
            MenuBar.Children.Add(ImgLogo, point);
            ImgLogo.TranslationY = -15;
            ImgControlPanel = new CachedImage
            {
                Aspect = Xamarin.Forms.Aspect.AspectFill,
                Source = ImageSource.FromResource("norroRex.Images.MenuControl.png")
            };
            // The menu button is 35 wide and 66 - 25 = 41 tall, placed at (10, 12.5) inside the
            // bar.
            ImgControlPanel.WidthRequest = SearchHeight - 10;
            ImgControlPanel.HeightRequest = LBTop.HeightRequest - 25;
            MenuBar.Children.Add(ImgControlPanel, new Point(10, 12.5));


            double y = 0;
            // PannerWidth / 2 is integer division; w = 400 gives a 380 x 190 banner.
            ImgPaner = new CachedImage
            {
                WidthRequest = PannerWidth,
                HeightRequest = PannerWidth / 2,
                Aspect = Xamarin.Forms.Aspect.AspectFill,
            Source = ImageSource.FromResource("norroRex.Images.Panner.png"),
                HorizontalOptions = LayoutOptions.Center
            };

            // The search bar and its underline are created hidden. Their stored positions are
            // reused by ResetImageListAsync after it clears the container.
            SBSearch = new SearchBar { HeightRequest = SearchHeight, WidthRequest = w - 50, IsVisible = false };
            SBSearchLocation = new Point(25, y);
            Container.Children.Add(SBSearch, SBSearchLocation);
            LBLine = new CustomLabel { WidthRequest = SBSearch.WidthRequest, HeightRequest = 2, BackgroundColor = Color.FromRgb(91, 155, 213), IsVisible = false };
            // The underline sits 5 units above the search bar's bottom edge, at y = 40.
            LBLineLocation = new Point(25, y + SearchHeight - 5);
            Container.Children.Add(LBLine, LBLineLocation);
            Device.OnPlatform(
                               iOS: () => { LBLine.IsVisible = false; }
                               );
            y += SearchHeight + 25;
            // Tiles start 25 units from the top, independent of the y computed above.
            ImagesYPoint = 25;
            ImgControlPanel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ImgControlPanelClick())
            });




            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator { WidthRequest = w, Color = Color.Blue, IsRunning = false };
            // The indicator sits at h / 2 - 126 (66 for the bar plus 60); h = 800 gives y = 274.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);
        }
        /// <summary>
        /// Rebuilds the tile menu for a role. The settings checks are awaited one after another, so
        /// the tiles that depend on each setting are added only after that setting has been
        /// fetched.
        /// </summary>
        public async Task ResetImageListAsync(string UserRole = "Customer")
        {
            ImgLogo.Source= ImageSource.FromResource("norroRex.Images.Logo.png");
            // Clear removes every child, including the search bar, its underline and the loading
            // indicator built once in InitializeComponents. Those three are re-added at their
            // stored locations before the tiles are rebuilt.
            Container.Children.Clear();
            Container.Children.Add(SBSearch, SBSearchLocation);
            Container.Children.Add(LBLine, LBLineLocation);
            Container.Children.Add(AILoading, AILoadingLocation);
            // The role sets the number of service tiles and the role part of the image names.
            // Customer keeps its name and gets 4 tiles. Technician and Contractor share
            // "Technician" with 3. Admin and Manager share "Manager" with 2. Any other role leaves
            // ServiceCount as it was (3 at first) and keeps its own name in the resource names.
            if (UserRole == "Customer")
            {
                ServiceCount = 4;
            }
            else
            {
                if (UserRole == "Technician" || UserRole == "Contractor")
                {
                    ServiceCount = 3;
                    UserRole = "Technician";
                }
                else
                {
                    if (UserRole == "Admin" || UserRole == "Manager")
                    {
                        ServiceCount = 2;
                        UserRole = "Manager";
                    }
                }
            }


            // y restarts at ImagesYPoint on every rebuild, so a second call lays the grid out from
            // the top again.
            double y = ImagesYPoint;
            ImgServiceList = new CachedImage[ServiceCount];
            int Sindex = 0;
            for (int i = 0; i < ServiceCount; i++)
            {
                // Copy of i for the tap closure. A C# for loop shares one variable across all
                // iterations, so capturing i directly would make every tile report ServiceCount
                // when tapped. The handler gets the slot number i, not Sindex, so a skipped slot
                // does not change what the other tiles open.
                int index = i;
                // The skip tests read the cached user's role, not the UserRole argument, which has
                // been remapped by now. A skipped slot adds no tile and Sindex does not advance,
                // so the trailing entries of ImgServiceList stay null. None of these tests can
                // skip slot 0.
                if (Settings.cash.user.UserRole == "Customer" && i == 2 && Settings.cash.user.Exp2 == "0")
                {

                }
                else
                {
                    if ((Settings.cash.user.UserRole == "Admin" || Settings.cash.user.UserRole == "Manager") && i == 1 && Settings.cash.user.Exp1 == "0")
                    {

                    }
                    else
                    {
                        if ((Settings.cash.user.UserRole == "Technician" || Settings.cash.user.UserRole == "Contractor") && i == 2 && Settings.cash.user.Exp1 == "0")
                        {

                        }
                        else
                        {
                            // Three 35-unit gutters (left, between, right) come off the width
                            // before halving. For w = 400: (400 - 105) / 2 = 147 by integer
                            // division, and the height is 147 * 2 / 3.0 = 98. The columns then sit
                            // at x = 35 and x = 35 + 147 + 35 = 217.
                            int ImageWidth = (w - 105) / 2;
                            // The resource name is built from the one-based slot and the mapped
                            // role. For example, i = 1 for a contractor loads
                            // "norroRex.Images.SourtCut2Technician.png".
                            ImgServiceList[Sindex] = new CachedImage
                            {
                                WidthRequest = ImageWidth,
                                HeightRequest = ImageWidth * 2 / 3.0,
                                Aspect = Aspect.AspectFill,
                                Source = ImageSource.FromResource("norroRex.Images.SourtCut" + (i + 1) + UserRole + ".png")
                            };
                            // Even Sindex goes to the left column, odd Sindex to the right.
                            double x = 35 + (Sindex % 2) * (ImgServiceList[Sindex].WidthRequest + 35);
                            // Every even slot after the first starts a new row, so y drops by the
                            // tile height plus a 35-unit gap. Slots 0 and 1 share the first row at
                            // ImagesYPoint.
                            if (Sindex % 2 == 0 && Sindex != 0)
                            {
                                y = y + 35 + ImgServiceList[Sindex].HeightRequest;
                            }
                            var point = new Point(x, y);
                            Container.Children.Add(ImgServiceList[Sindex], point);
                            ImgServiceList[Sindex].GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(() => ImgServiceListClick(index))
                            });
                            Sindex++;
                        }
                    }
                }


            }
            // The extra tiles continue the two-column grid as if they were slots ServiceCount
            // onward, because (IconIndex - 2) starts at ServiceCount. This follows ServiceCount,
            // not Sindex, so it does not shrink when a service slot above was skipped. With
            // ServiceCount 4, the first extra tile is slot 4; that slot is even and non-zero, so
            // it opens a new row at x = 35.
            int IconIndex = ServiceCount + 2;
            // Hides service tile 2 and pulls tile 3 left by one column width plus the gutter, so
            // tile 3 takes the left cell of the same row. With w = 400 it moves from x = 217 to x
            // = 35. This indexes [2] and [3] directly, so it holds only when all four customer
            // tiles were placed; Exp2 != "0" rules out the one customer skip.
            if (Settings.cash.user.Exp4 == "User" && Settings.cash.user.UserRole == "Customer" && Settings.cash.user.Exp2 != "0")
            {
                ImgServiceList[2].IsVisible = false;
                ImgServiceList[3].TranslationX = 0 - (35 + ImgServiceList[3].WidthRequest);
            }
            if (Settings.cash.user.Exp3 == "Supervisor" && Settings.cash.user.Exp5 != "false")
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.LocationTracker.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1000))
                });
                IconIndex++;
            }
            var addRequestStatus = await Settings.CheckSettingAsync("AddRequest");
            if (Settings.cash.user.UserType != "Customer" && addRequestStatus == ReturnStatus.Success)
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.SourtCut2Customer.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1001))
                });
                IconIndex++;
            }
            var serviceRequestStatus = await Settings.CheckSettingAsync("ServiceRequest");
            if (Settings.cash.user.UserType == "Customer" && Settings.cash.user.Exp4 == "1" && serviceRequestStatus == ReturnStatus.Success)
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.ServiceRequest.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1006))
                });
                IconIndex++;
            }
            //Account Settings
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.AccountSettingsMenu.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1003))
                });
                IconIndex++;
            }
            //Notifications
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.NotificationMenu.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1002))
                });
                IconIndex++;
            }
            if (Settings.cash.user.UserType == "Customer" && Settings.cash.user.Exp4 == "1")
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.PRELetters.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1009))
                });
                IconIndex++; int ImageWidth2 = (w - 105) / 2;
                var img2 = new CachedImage
                {
                    WidthRequest = ImageWidth2,
                    HeightRequest = ImageWidth2 * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.Survey.png")
                };
                double x2 = 35 + ((IconIndex - 2) % 2) * (ImageWidth2 + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point2 = new Point(x2, y);
                Container.Children.Add(img2, point2);
                img2.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1010))
                });
                IconIndex++;
                int ImageWidth3 = (w - 105) / 2;
                var img3 = new CachedImage
                {
                    WidthRequest = ImageWidth3,
                    HeightRequest = ImageWidth3 * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.Rules.png")
                };
                double x3 = 35 + ((IconIndex - 2) % 2) * (ImageWidth3 + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point3 = new Point(x3, y);
                Container.Children.Add(img3, point3);
                img3.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1011))
                });
                IconIndex++;
            }
            //Contact US
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.ContactUsMenu.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1004))
                });
                IconIndex++;
            }
            //FAQ
            {
                int ImageWidth = (w - 105) / 2;
                var img = new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.FAQMenu.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1005))
                });
                IconIndex++;
            }
            //About
            {
                int ImageWidth = (w - 105) / 2;
                var img= new CachedImage
                {
                    WidthRequest = ImageWidth,
                    HeightRequest = ImageWidth * 2 / 3.0,
                    Aspect = Aspect.AspectFill,
                    Source = ImageSource.FromResource("norroRex.Images.AboutMenu.png")
                };
                double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                {
                    y = y + 35 + img.HeightRequest;
                }
                var point = new Point(x, y);
                Container.Children.Add(img, point);
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ImgServiceListClick(1008))
                });
                IconIndex++;
            }
            var ppmStatus = await Settings.CheckSettingAsync("PPM");
            if (Settings.cash.user.UserType != "Customer" || Settings.cash.user.Exp4 == "User" || Settings.cash.user.Exp4 == "Manager")
            {
                if (ppmStatus == ReturnStatus.Success)
                {
                    int ImageWidth = (w - 105) / 2;
                    var img = new CachedImage
                    {
                        WidthRequest = ImageWidth,
                        HeightRequest = ImageWidth * 2 / 3.0,
                        Aspect = Aspect.AspectFill,
                        Source = ImageSource.FromResource("norroRex.Images.PPM.png")
                    };
                    double x = 35 + ((IconIndex - 2) % 2) * (ImageWidth + 35);
                    if ((IconIndex - 2) % 2 == 0 && (IconIndex - 2) != 0)
                    {
                        y = y + 35 + img.HeightRequest;
                    }
                    var point = new Point(x, y);
                    Container.Children.Add(img, point);
                    img.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => ImgServiceListClick(1007))
                    });
                    IconIndex++;
                }
            }
            AILoading.IsRunning = false;
            LBEmpty = new CustomLabel { HeightRequest = 10 };
            // A 10-unit spacer placed one tile height below the top of the last row. It makes the
            // scrollable content end under the last tile rather than at its top edge. It reads
            // ImgServiceList[0], which is always set once ServiceCount is at least 1, because slot
            // 0 is never skipped.
            Container.Children.Add(LBEmpty, new Point(0, y + ImgServiceList[0].HeightRequest));
        }
        /// <summary>
        /// Moves the indicator down by the scroll offset so it keeps the same place on screen while
        /// the tiles scroll under it.
        /// </summary>
        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Tap handler for every menu tile. index is either the service slot (0 to 3) or a fixed
        /// code for an extra tile: 1000 location tracker, 1001 add request, 1002 notifications,
        /// 1003 account settings, 1004 contact us, 1005 FAQ, 1006 service request, 1007 PPM, 1008
        /// about, 1009 PRE letters, 1010 survey, 1011 rules. The blocks are separate ifs that also
        /// test the role, so the same slot number leads to different screens for different roles.
        /// The method is async void because it runs from a Command; exceptions after an await reach
        /// no caller.
        /// </summary>
        public async void ImgServiceListClick(int index)
        {
            
            if (index == 0)
            {
                if (Settings.cash.user.UserRole == "Customer" || Settings.cash.user.UserRole == "Technician" || Settings.cash.user.UserRole == "Contractor")
                {
                    {
                        IsReady = false;
                        AILoading.IsRunning = true;
                        // AppData and CustomerData are fetched only when still null and then kept
                        // for later taps. If either is still null after loading, the connection
                        // message is shown.
                        if (Settings.AppData == null)
                        {
                            await Settings.LoadAppDataAsync();
                        }
                        if (Settings.CustomerData == null)
                        {
                            await Settings.LoadCustomerDataAsync();
                        }
                        AILoading.IsRunning = false;
                        IsReady = true;
                        if (Settings.AppData != null && Settings.CustomerData != null)
                        {
                            Settings.requestScreen.MoreFilters = await Settings.CheckSettingAsync("MoreFilters");
                            Settings.requestScreen.TaskCategoryFilter = await Settings.CheckSettingAsync("TaskCategoryFilter");
                            // Goes on when the customer has at least one property, or when
                            // MoreFilters is off. With MoreFilters on, an empty property list
                            // stops here with the "no units" message.
                            if (Settings.CustomerData.CustomerPropertyList.Count > 0 || Settings.requestScreen.MoreFilters != ReturnStatus.Success)
                            {
                                Settings.requestScreen.IsPPM = false;
                                var ShowDateSetting = await Settings.CheckSettingAsync("ExpandDate");
                                Settings.requestScreen.TaskFilter = await Settings.CheckSettingAsync("TaskFilter");
                                Settings.requestScreen.IsScheduleShown = ShowDateSetting == ReturnStatus.Success ? true : false;
                                home.Content = Settings.requestScreen.MainLayout;
                                // Customers whose Exp4 is neither "User" nor "Manager" see "Your
                                // Requests". Everyone else, including customers with Exp4 "User"
                                // or "Manager", sees "Your Tasks".
                                Settings.requestScreen.LBTop.Text =Settings.cash.user.UserType == "Customer" && Settings.cash.user.Exp4 != "User" && Settings.cash.user.Exp4 != "Manager"
                                    ? "Your Requests"
                                    : "Your Tasks";
                                // The content is swapped before ResetScreen runs. With ExpandDate
                                // off, the screen then opens straight on the pending list through
                                // BTPendingClick.
                                Settings.requestScreen.ResetScreen();
                                if (ShowDateSetting != ReturnStatus.Success)
                                {
                                    Settings.requestScreen.BTPendingClick();
                                }
                            }
                            else
                            {
                                Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                            }
                        }
                        else
                        {
                            Settings.Message = "Please check your internet connection";
                        }
                    }

                }
            }
            if (index == 0)
            {
                if (Settings.cash.user.UserRole == "Admin" || Settings.cash.user.UserRole == "Manager")
                {
                    LoadDashboardAsync();
                }
            }
            if (index == 1)
            {
                if (Settings.cash.user.UserRole == "Customer" || Settings.cash.user.UserRole == "Technician" || Settings.cash.user.UserRole == "Contractor")
                {
                    // Customer-type users get the new request form on this slot. Other user types
                    // with these roles get the dashboard.
                    if (Settings.cash.user.UserType == "Customer")
                    {

                        // Fast path: with both data sets already cached, the form opens at once,
                        // without touching IsReady or the indicator.
                        if (Settings.AppData != null && Settings.CustomerData != null)
                        {
                            if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                            {
                                Settings.sendRequest.OutOfScope = await Settings.CheckSettingAsync("OutOfScope");
                                Settings.sendRequest.WorkingHours = await Settings.CheckSettingAsync("WorkingHours");
                                Settings.sendRequest.MaterialRequest = await Settings.CheckSettingAsync("MaterialRequest");
                                Settings.sendRequest.AvailabilityNoteSetting = await Settings.CheckSettingAsync("AvailabilityNote");
                                Settings.sendRequest.AddAssetsSetting = await Settings.CheckSettingAsync("AddAssets");
                                // Every opening of the form starts a fresh "Add" in the "Pending"
                                // state.
                                Settings.sendRequest.Operation = "Add";
                                Settings.sendRequest.CurrentType = "Pending";
                                home.Content = Settings.sendRequest.MainLayout;
                            }
                            else
                            {
                                Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                            }
                        }
                        else
                        {
                            if (IsReady)
                            {
                                IsReady = false;
                                AILoading.IsRunning = true;
                                if (Settings.AppData == null)
                                {
                                    await Settings.LoadAppDataAsync();
                                }
                                if (Settings.CustomerData == null)
                                {
                                    await Settings.LoadCustomerDataAsync();
                                }
                                AILoading.IsRunning = false;
                                IsReady = true;
                                if (Settings.AppData != null && Settings.CustomerData != null)
                                {
                                    if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                                    {
                                        Settings.sendRequest.OutOfScope = await Settings.CheckSettingAsync("OutOfScope");
                                        Settings.sendRequest.WorkingHours = await Settings.CheckSettingAsync("WorkingHours");
                                        Settings.sendRequest.MaterialRequest = await Settings.CheckSettingAsync("MaterialRequest");
                                        Settings.sendRequest.AvailabilityNoteSetting = await Settings.CheckSettingAsync("AvailabilityNote");
                                        Settings.sendRequest.AddAssetsSetting = await Settings.CheckSettingAsync("AddAssets");
                                        Settings.sendRequest.Operation = "Add";
                                        Settings.sendRequest.CurrentType = "Pending";
                                        home.Content = Settings.sendRequest.MainLayout;
                                    }
                                    else
                                    {
                                        Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                                    }
                                }
                                else
                                {
                                    Settings.Message = "Please check your internet connection";
                                }
                            }
                        }
                    }
                    else
                    {
                        LoadDashboardAsync();
                    }


                }
            }
            if (index == 2)
            {
                // For customers, slot 2 opens lease agreements. For Technician and Contractor,
                // slot 2 is handled by the asset screen block below.
                if (Settings.cash.user.UserRole == "Customer")
                {
                    if (Settings.AppData != null && Settings.CustomerData != null)
                    {
                        if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                        {
                            Settings.leaseAgreementsScreen.ResetScreen();
                            home.Content = Settings.leaseAgreementsScreen.MainLayout;
                        }
                        else
                        {
                            Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                        }
                    }
                    else
                    {
                        if (IsReady)
                        {
                            IsReady = false;
                            AILoading.IsRunning = true;
                            if (Settings.AppData == null)
                            {
                                await Settings.LoadAppDataAsync();
                            }
                            if (Settings.CustomerData == null)
                            {
                                await Settings.LoadCustomerDataAsync();
                            }
                            AILoading.IsRunning = false;
                            IsReady = true;
                            if (Settings.AppData != null && Settings.CustomerData != null)
                            {
                                if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                                {
                                    Settings.leaseAgreementsScreen.ResetScreen();
                                    home.Content = Settings.leaseAgreementsScreen.MainLayout;
                                }
                                else
                                {
                                    Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                                }
                            }
                            else
                            {
                                Settings.Message = "Please check your internet connection";
                            }
                        }
                    }
                }
            }
            // && binds tighter than ||, so this reads as (index 1 for Admin or Manager) or (index
            // 2 for Contractor or Technician). Both cases open the asset screen.
            if (index == 1 && (Settings.cash.user.UserRole == "Admin" || Settings.cash.user.UserRole == "Manager") || index == 2 && (Settings.cash.user.UserRole == "Contractor" || Settings.cash.user.UserRole == "Technician"))
            {
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    // Empties the asset list, collapses row 2 and resets the record stack to the
                    // single "Current" entry before loading. This keeps the screen from showing
                    // the list or stack left by an earlier visit.
                    Settings.assetScreen.AssetList = new AssetDetails[0];
                    Settings.assetScreen.MainLayout.RowDefinitions[2].Height = 0;
                    Settings.assetScreen.RecordIdStack.Clear();
                    Settings.assetScreen.RecordIdStack.Push("Current");
                    if (await Settings.assetScreen.LoadAssets(true))
                    {
                        home.Content = Settings.assetScreen.MainLayout;
                    }
                    else
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    AILoading.IsRunning = false;
                    IsReady = true;
                }
            }
            if (index == 3)
            {
                if (Settings.cash.user.UserRole == "Customer")
                {
                    LoadDashboardAsync();
                }
            }

            // The Supervisor test matches the one that created the tracker tile, so code 1000
            // opens the tracker only for users who would be shown that tile.
            if (index == 1000 && Settings.cash.user.Exp3 == "Supervisor" && Settings.cash.user.Exp5 != "false")
            {
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    Settings.employeesLocationScreen.EmployeesLocationList = new EmployeeLocation[0];
                    if (await Settings.employeesLocationScreen.LoadEmployeesLocations(true))
                    {
                        home.Content = Settings.employeesLocationScreen.MainLayout;
                    }
                    else
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    AILoading.IsRunning = false;
                    IsReady = true;
                }
            }

            if (index == 1001)
            {
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    if (Settings.AppData == null)
                    {
                        await Settings.LoadAppDataAsync();
                    }
                    if (Settings.CustomerData == null)
                    {
                        await Settings.LoadCustomerDataAsync();
                    }
                    AILoading.IsRunning = false;
                    IsReady = true;
                    if (Settings.AppData != null && Settings.CustomerData != null)
                    {
                        if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                        {
                            Settings.sendRequest.OutOfScope = await Settings.CheckSettingAsync("OutOfScope");
                            Settings.sendRequest.WorkingHours = await Settings.CheckSettingAsync("WorkingHours");
                            Settings.sendRequest.MaterialRequest = await Settings.CheckSettingAsync("MaterialRequest");
                            Settings.sendRequest.AvailabilityNoteSetting = await Settings.CheckSettingAsync("AvailabilityNote");
                            Settings.sendRequest.AddAssetsSetting = await Settings.CheckSettingAsync("AddAssets");
                            Settings.sendRequest.Operation = "Add";
                            Settings.sendRequest.CurrentType = "Pending";
                            home.Content = Settings.sendRequest.MainLayout;
                        }
                        else
                        {
                            Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                        }
                    }
                    else
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                }
            }
            if (index == 1002)
            {
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    // Collapses row 1 and seeds the time stack with the current time before
                    // loading, so the load does not start from a time left by an earlier visit.
                    Settings.notificationScreen.MainLayout.RowDefinitions[1].Height = 0;
                    Settings.notificationScreen.TimeStack.Clear();
                    Settings.notificationScreen.TimeStack.Push(DateTime.Now);
                    if (await Settings.notificationScreen.LoadNotifications(true))
                    {
                        home.Content = Settings.notificationScreen.MainLayout;
                        // Resets the control panel entry to its plain label, dropping any unread
                        // count shown there.
                        Settings.controlPanel.ControlPanelViewList[1].LBText.Text = "  Notifications";
                    }
                    else
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    IsReady = true;
                    AILoading.IsRunning = false;
                }
            }
            if (index == 1003)
            {
                Settings.accountSettings.ResetUserData();
                home.Content = Settings.accountSettings.MainLayout;
            }
            if (index == 1004)
            {
                Settings.contactUs.ResetUserData();
                home.Content = Settings.contactUs.MainLayout;
            }
            if (index == 1005)
            {
                home.Content = Settings.FAQScreen.MainLayout;
            }
            if (index == 1006)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                if (Settings.AppData == null)
                {
                    await Settings.LoadAppDataAsync();
                }
                if (Settings.CustomerData == null)
                {
                    await Settings.LoadCustomerDataAsync();
                }
                AILoading.IsRunning = false;
                IsReady = true;
                if (Settings.AppData != null && Settings.CustomerData != null)
                {
                    if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                    {
                        Settings.sendServiceRequestScreen.ResetScreen();
                        home.Content = Settings.sendServiceRequestScreen.MainLayout;
                    }
                    else
                    {
                        Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                    }
                }
            }
            if (index == 1007)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                if (Settings.AppData == null)
                {
                    await Settings.LoadAppDataAsync();
                }
                if (Settings.CustomerData == null)
                {
                    await Settings.LoadCustomerDataAsync();
                }
                AILoading.IsRunning = false;
                IsReady = true;
                if (Settings.AppData != null && Settings.CustomerData != null)
                {
                    Settings.requestScreen.MoreFilters = await Settings.CheckSettingAsync("MoreFilters");
                    Settings.requestScreen.TaskCategoryFilter = await Settings.CheckSettingAsync("TaskCategoryFilter");
                    if (Settings.CustomerData.CustomerPropertyList.Count > 0 || Settings.requestScreen.MoreFilters != ReturnStatus.Success)
                    {
                        // Opens the same request screen as slot 0, but flagged as PPM and titled
                        // "PPM Tasks".
                        Settings.requestScreen.IsPPM = true;
                        var ShowDateSetting = await Settings.CheckSettingAsync("ExpandDate");
                        Settings.requestScreen.TaskFilter = await Settings.CheckSettingAsync("TaskFilter");
                        Settings.requestScreen.IsScheduleShown = ShowDateSetting == ReturnStatus.Success ? true : false;
                        home.Content = Settings.requestScreen.MainLayout;
                        Settings.requestScreen.LBTop.Text = "PPM Tasks";
                        Settings.requestScreen.ResetScreen();
                        if (ShowDateSetting != ReturnStatus.Success)
                        {
                            Settings.requestScreen.BTPendingClick();
                        }
                    }
                    else
                    {
                        Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                    }
                }
                else
                {
                    Settings.Message = "Please check your internet connection";
                }
            }
            if (index == 1008)
            {
                home.Content = Settings.AboutScreen.MainLayout;
            }
            if (index == 1009)
            {
                if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    Settings.PRELetters.MainLayout.RowDefinitions[1].Height = 0;
                    Settings.PRELetters.TimeStack.Clear();
                    Settings.PRELetters.TimeStack.Push(DateTime.Now);
                    if (await Settings.PRELetters.LoadNotifications(true))
                    {
                        home.Content = Settings.PRELetters.MainLayout;
                    }
                    else
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    IsReady = true;
                    AILoading.IsRunning = false;
                }
            }
            if (index == 1010)
            {
                if (Settings.cash.user.UserRole == "Customer")
                {
                    if (Settings.AppData != null && Settings.CustomerData != null)
                    {
                        if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                        {
                            home.Content = Settings.SurveyScreen.MainLayout;
                            Settings.SurveyScreen.ResetScreen();
                        }
                        else
                        {
                            Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                        }
                    }
                    else
                    {
                        if (IsReady)
                        {
                            IsReady = false;
                            AILoading.IsRunning = true;
                            if (Settings.AppData == null)
                            {
                                await Settings.LoadAppDataAsync();
                            }
                            if (Settings.CustomerData == null)
                            {
                                await Settings.LoadCustomerDataAsync();
                            }
                            AILoading.IsRunning = false;
                            IsReady = true;
                            if (Settings.AppData != null && Settings.CustomerData != null)
                            {
                                if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                                {
                                    home.Content = Settings.SurveyScreen.MainLayout;
                                    Settings.SurveyScreen.ResetScreen();
                                }
                                else
                                {
                                    Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                                }
                            }
                            else
                            {
                                Settings.Message = "Please check your internet connection";
                            }
                        }
                    }

                }


            }
            if (index == 1011)
            {
                home.Content = Settings.RulesScreen.MainLayout;
            }
        }
        /// <summary>
        /// Called without await from the click handler, so it runs on its own. Manager and Admin
        /// get the manager selection row (row 1) and need both AppData and TechnicianList. Other
        /// roles have that row collapsed and go straight to the dashboard.
        /// </summary>
        private async Task LoadDashboardAsync()
        {
            if (IsReady)
            {
                if (Settings.cash.user.UserRole == "Manager" || Settings.cash.user.UserRole == "Admin")
                {
                    Settings.dashboardScreen.MainLayout.RowDefinitions[1].Height = Settings.dashboardScreen.SLManagerSelection.HeightRequest;
                    if (Settings.AppData != null && Settings.TechnicianList != null)
                    {
                        OpenDashboardScreen();
                    }
                    else
                    {
                        if (IsReady)
                        {
                            IsReady = false;
                            AILoading.IsRunning = true;
                            if (Settings.AppData == null)
                            {
                                await Settings.LoadAppDataAsync();
                            }
                            if (Settings.TechnicianList == null)
                            {
                                await Settings.LoadTechnicianList();
                            }
                            AILoading.IsRunning = false;
                            IsReady = true;
                            if (Settings.AppData != null && Settings.TechnicianList != null)
                            {
                                OpenDashboardScreen();
                            }
                            else
                            {
                                Settings.Message = "Please check your internet connection";
                            }
                        }
                    }
                }
                else
                {
                    Settings.dashboardScreen.MainLayout.RowDefinitions[1].Height = 0;
                    OpenDashboardScreen();
                }
            }
        }
        /// <summary>
        /// async void, so callers cannot wait for it. IsReady stays false until LoadDashboard
        /// completes, which blocks the tiles that check it in the meantime.
        /// </summary>
        private async void OpenDashboardScreen()
        {
            IsReady = false;
            AILoading.IsRunning = true;
            Settings.dashboardScreen.ResetScreen();
            if (await Settings.dashboardScreen.LoadDashboard())
            {
                home.Content = Settings.dashboardScreen.MainLayout;
            }
            else
            {
                Settings.Message = "Please check your internet connection";
            }
            AILoading.IsRunning = false;
            IsReady = true;
        }
        /// <summary>
        /// Fetches the unread notification count, then opens the control panel. Any exception lands
        /// in the catch: building the request, a non-success HTTP status thrown by
        /// EnsureSuccessStatusCode, or reading the body. The catch still opens the panel, but with
        /// the plain label and no count.
        /// </summary>
        private async void ImgControlPanelClick()
        {
            if (IsReady)
            {
                try
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    var MyContent = JsonConvert.SerializeObject(new GetUnReadNotifications
                    {
                        CompanyId = Settings.cash.user.CompanyId,
                        UserType = Settings.cash.user.UserType,
                        UserId = Settings.cash.user.UserId,
                        AppKey = Settings.AppKey,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName
                    });
                    // The JSON travels as one form field named "Content" in a URL-encoded body,
                    // not as a JSON request body.
                    var httpContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("Content", MyContent)
                    });
                    var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetUnReadNotifications"), httpContent);
                    response.EnsureSuccessStatusCode();
                    var jsonResult = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    Settings.controlPanel.User = Settings.cash.user;
                    // The panel is shown before its notification label is built, so the label
                    // changes on the visible screen.
                    home.Content = Settings.controlPanel.MainLayout;
                    var FS = new FormattedString();
                    var Span = new Span
                    {
                        FontFamily = Settings.EnglishFontFamily,
                        FontSize = Settings.FontSize + 4,
                        FontAttributes = FontAttributes.Bold,
                        ForegroundColor = Color.FromRgb(46, 117, 182),
                        Text = "  Notifications "
                    };
                    // The count goes in a second, red span. A result of "0" leaves that span
                    // empty, so "  Notifications " appears alone; a result of "5" gives "
                    // Notifications (5)".
                    var Span2 = new Span
                    {
                        FontFamily = Settings.EnglishFontFamily,
                        FontSize = Settings.FontSize + 4,
                        FontAttributes = FontAttributes.Bold,
                        ForegroundColor = Color.IndianRed,
                        Text = jsonResult == "0" ? "" : "(" + jsonResult + ")"
                    };
                    FS.Spans.Add(Span);
                    FS.Spans.Add(Span2);

                    Settings.controlPanel.ControlPanelViewList[1].LBText.FormattedText = FS;
                    AILoading.IsRunning = false;
                    IsReady = true;
                }
                catch
                {
                    AILoading.IsRunning = false;
                    IsReady = true;
                    Settings.controlPanel.User = Settings.cash.user;
                    home.Content = Settings.controlPanel.MainLayout;
                    Settings.controlPanel.ControlPanelViewList[1].LBText.Text = "  Notifications";
                }
            }
        }
    }
}
