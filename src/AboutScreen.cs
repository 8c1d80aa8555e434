/*
 * Builds a fixed "about" screen in code: a colored menu bar with a centered title and a back image
 * sits above a scroll area. The scroll area holds a formatted block of company text and a tappable
 * website line. The constructor creates the padded stack first, then lets InitializeComponents
 * fill both the menu bar and the stack, and finally places both in a two-row grid exposed as the
 * public MainLayout. Only the two taps do anything afterwards: one hands the site address to the
 * platform, the other forwards a back press to the HomePage passed in.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;

namespace norroRex
{
    /// <summary>
    /// Most colors, font sizes and the bar height come from Settings, so editing those values
    /// restyles this screen as well.
    /// </summary>
    public class AboutScreen
    {
        /// <summary>
        /// w sets the widths of the bar, the title, the stack and the labels; h is stored alongside
        /// it.
        /// </summary>
        int w, h;

        /// <summary>
        /// Created at field initialization, so it exists before the constructor runs; the
        /// constructor only assigns its Content once the stack has been built.
        /// </summary>
        public ScrollView Scroll = new ScrollView() { BackgroundColor = Settings.MainColor };
    
        /// <summary>
        /// Holds two rows: the menu bar at a fixed height in row 0 and the scroll view filling the
        /// rest in row 1.
        /// </summary>
        public Grid MainLayout; 
        
        StackLayout Container;

        /// <summary>
        /// Kept so the back image can forward a back press to this page.
        /// </summary>
        HomePage home;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;

        AbsoluteLayout MenuBar;

        FFImageLoading.Forms.CachedImage ImgBack;
        CustomLabel LBTop, LBAbout;

        public AboutScreen(int w,int h, HomePage home) {
            this.home = home;
            // Sets the host page's background, not this screen's; the grid and scroll view carry
            // their own Settings.MainColor background.
            home.BackgroundColor = CustomLabelColor;
            this.w = w;
            this.h = h;
            
            // Must exist before InitializeComponents, which adds both labels to it; the 20-unit
            // padding on each side is why the labels request w - 40, e.g. 320 when w is 360.
            Container = new StackLayout {
                WidthRequest = w,
                BackgroundColor = Settings.MainColor,
                Padding = new Thickness(20,20,20,20),
                Spacing = 20
            };
             
            // Must also run before the grid rows are defined, because the first row's height is
            // read from MenuBar.HeightRequest, and MenuBar is null until this call.
            InitializeComponents();

            Scroll.Content = Container;

            MainLayout = new Grid { RowSpacing = 0, BackgroundColor = Settings.MainColor };
            // The double converts to an absolute GridLength, so the top row is exactly as tall as
            // the bar; e.g. Settings.CustomLabelheight 30 gives 50. The default row below is
            // star-sized and takes the remaining height.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = MenuBar.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());

            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
        }

        private void InitializeComponents() { 
            // The bar is the label height plus 20, which leaves room for the back image's 5-unit
            // inset above and below.
            MenuBar = new AbsoluteLayout {
                BackgroundColor = Settings.AppColor,
                WidthRequest = w,
                HeightRequest = Settings.CustomLabelheight + 20
            };

            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = MenuBar.HeightRequest,
                TextColor = Color.White,
                FontSize = Settings.FontSize + 5,
                Text = "About Us",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor, 
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The title spans the whole bar; the back image added afterwards is drawn over it at
            // the left, so a tap there reaches the image.
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,

                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
                DownsampleToViewSize = true,
                BitmapOptimizations = true
            };
            // Makes a square icon 10 units smaller than the bar; placed at (5,5) it has a 5-unit
            // margin top and bottom, e.g. a 50-high bar gives a 40x40 image spanning 5 to 45.
            ImgBack.WidthRequest = ImgBack.HeightRequest = MenuBar.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5 , 5 ));

            // Text starts empty because the content comes from FormattedText below, whose spans
            // set their own size, color and font.
            LBAbout = new CustomLabel
            {
                WidthRequest = w - 40,                
                TextColor = Color.Black,
                FontSize = Settings.FontSize + 2,
                Text = "",
                BackgroundColor = Settings.MainColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Container.Children.Add(LBAbout);

            LBAbout.HorizontalTextAlignment = TextAlignment.Start;
            // Two spans: a bold heading four points above the base size, then a body one point
            // above it. The body's leading line breaks add blank lines after the heading, and the
            // runs of no-break spaces pad the bullet indents.
            LBAbout.FormattedText = new FormattedString
            {
                Spans ={
                    new Span { Text = "About Harborview Properties\n", 
                        FontSize = Settings.FontSize + 4,
                        ForegroundColor = Color.Black,  
                        FontAttributes = FontAttributes.Bold ,
                        FontFamily = Settings.EnglishFontFamily
                    },
                    new Span { Text = "\r\n\r\nEstablished in 2006, Harborview Properties aims to provide the best services in the property and real estate sector in the United Arab Emirates. Our Vision is to create a friendly, professional company working as a unified team to surpass clients expectations of service. Our objective is achieving clients for life!\r\n" +
                            "\u00A0\r\n" +
                            "At Harborview Properties we see things differently. Where others see Lands and Buildings, we see strategic assets that can help our clients Build Value. That is Our Mission. We look at the world through our clients’ eyes with their specific image, culture and requirements in mind. We look beyond to examine all of the alternatives and then we develop solutions that enrich the way people work, live and learn. \r\n" +
                            "We can structure our role according to your needs because our focus is on doing what is right for you. Because we want to take you where you want to be. \r\n" +
                            "\u00A0\r\n" +
                            "OUR DEPARTMENTS \r\n" +
                            "\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 PROPERTY MANAGEMENT DEPARTMENT.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 FINANCIAL DEPARTMENT.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 LEGAL DEPARTMENT.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 MAINTENANCE DEPARTMENT.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 PROPERTY EVALUATION DEPARTMENT.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 PROPERTY AUDITING DEPARTMENT. \r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 I.T.\u00A0AND MARKETING DEPARTMENT.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 BUSINESS DEVELOPMENT DEPARTMENT.\r\n" +
                            "\u00A0\r\n" +
                            "\u00A0\r\n" +
                            "OUR CERTIFICATES\r\n" +
                            "\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 ISO 9001:2008 Certified company under certificate No. 671277.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 Authorized Company in Real Estate Registration Directorate - Sharjah Government.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 Registered Company under the Registration No. 398, in Real Estate Regulatory Agency\u00A0 - Land Department -\u00A0 Dubai Government.\r\n" +
                            "*\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0 Harborview Properties is an independent agency, locally owned and operated since 2006 with an influential position in the U.A.E market. \r\n" +
                            "\u00A0\r\n" +
                            "\u00A0\r\n" +
                            "As our name suggests, we cater for all of your Real Estate needs.", 
                        FontSize = Settings.FontSize + 1 ,
                        ForegroundColor = Color.Black,
                        FontFamily = Settings.EnglishFontFamily
                    },
                }
            };

            // A local variable is enough, since nothing touches this label once its tap handler is
            // attached; the blue text is the only visual cue that it can be tapped.
            var LBVisitWebsite = new CustomLabel
            {
                WidthRequest = w - 40,
                TextColor = Color.Blue,
                FontSize = Settings.FontSize + 2,
                Text = "Please visit our website http://www.harborview-properties.example/",
                BackgroundColor = Settings.MainColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
            };
            Container.Children.Add(LBVisitWebsite);
            // The recognizer wraps the handler in a Command, so each tap calls
            // LBVisitWebsiteClick.
            LBVisitWebsite.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    LBVisitWebsiteClick();
                })
            }

            );

            // The back image's tap is wired last; until this line the image is drawn but does not
            // respond.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ImgBackClick();
                })
            });
        }
        
        private void LBVisitWebsiteClick() {
            // Hands the address to the platform's default handler via Device.OpenUri. The same
            // address also appears in the label text, so the two must be edited together.
            Device.OpenUri(new Uri("http://www.harborview-properties.example/"));
        }

        private void ImgBackClick()
        {
            // Delegates to the host page's back handling instead of navigating here, so that page
            // decides where the user goes next.
            home.SendBackButtonPressed();
        }
    }
}
