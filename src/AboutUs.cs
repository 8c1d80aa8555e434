/*
 * Builds a static about page as a Xamarin.Forms view tree, which a host page shows through the
 * public MainLayout grid. The constructor creates the scroll container and then calls
 * InitializeComponents to build the menu bar, banner image, formatted text and footer. Only after
 * that does it size the grid rows from the heights those controls received, so this order of calls
 * matters. The grid stacks the menu bar, banner, scrollable text and footer in four rows, and only
 * the text row scrolls. Tapping the back image hands navigation back to the HomePage through
 * SendBackButtonPressed.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Net.Http;
using Newtonsoft.Json;

namespace norroRex
{
    public class AboutUs
    {
        /// <summary>
        /// MainLayout is what callers place on screen; Scroll and Container sit inside its third
        /// row.
        /// </summary>
        public Grid MainLayout;
        AbsoluteLayout Container;
        public ScrollView Scroll = new ScrollView();
        public HomePage home;
        /// <summary>
        /// These are the screen width and height passed in by the caller; most control sizes below
        /// are derived from w.
        /// </summary>
        int w, h;
        Color MainColor = Color.White;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;

        CustomLabel LBTop;
        CachedImage ImgLogo, ImgBack,ImgBackground;
        CustomLabel LBAboutUs;
        AbsoluteLayout ALCopyRights, MenuBar;
        CustomLabel LBLeftCopyRights, LBRightCopyRights;

        public AboutUs(int w, int h, HomePage home)
        {
            this.home = home;
            this.w = w;
            this.h = h;
            // Container must exist before InitializeComponents runs, because that method adds the
            // text label to it.
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor};
            this.InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid
            {
                RowSpacing = 0,
                BackgroundColor=MainColor
            };
            // Row heights read HeightRequest from controls built in InitializeComponents, so these
            // lines would hit null references if moved before that call. The third row has no
            // height set and takes the remaining space for the scroll view.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ImgBackground.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALCopyRights.HeightRequest });
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ImgBackground, 0, 1);
            MainLayout.Children.Add(ALCopyRights, 0, 3);
            // SetFont takes the container by ref and runs after all children are added. LBTop
            // lives in MenuBar rather than Container, so its font is set separately right after.
            Settings.SetFont(ref Container);
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }
        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
            // top bar
            int BarHeight = 23;
            // The bar height is 23 * 2 + 20 = 66, and MenuBar and LBTop share it so the label
            // fills the bar.
            MenuBar = new AbsoluteLayout { BackgroundColor = Settings.AppColor, WidthRequest = w, HeightRequest = BarHeight * 2 + 20 };
            this.LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = BarHeight * 2 + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            // The logo is 20 units shorter than the bar (46 for a 66 bar) and 3.36 times as wide,
            // about 154.6. It is right-aligned by placing it at w minus that width, 13 units from
            // the top.
            this.ImgLogo = new CachedImage { HeightRequest = LBTop.HeightRequest - 20 };
            ImgLogo.WidthRequest = ImgLogo.HeightRequest * 3.36;
            ImgLogo.Aspect = Aspect.Fill;
            ImgLogo.Source = ImageSource.FromResource("norroRex.Images.Logo.png");
            Point LogoLocation = new Point(w - ImgLogo.WidthRequest, 13);
            MenuBar.Children.Add(ImgLogo, LogoLocation);

            //back img
            ImgBack = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The back image is square, and top centers it vertically in the bar. For example,
            // with CustomLabelheight 30 the image is 40 and top is (66 - 40) / 2 = 13.
            ImgBack.WidthRequest = ImgBack.HeightRequest = Settings.CustomLabelheight + 10;
            double top = (LBTop.HeightRequest - ImgBack.HeightRequest) / 2;
            MenuBar.Children.Add(ImgBack, new Point(5, top));


            // The banner height is 0.575 of the width, e.g. 230 for w = 400; this also becomes the
            // fixed height of the grid's second row.
            this.ImgBackground = new CachedImage
            {
                WidthRequest = w,
                HeightRequest = w * 0.575,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.AboutUsBackground.PNG")
            };
            // The label is 20 narrower than the container and placed at (10, 10), which leaves 10
            // units of margin on each side.
            this.LBAboutUs = new CustomLabel
            {
                WidthRequest = w-20,
                FontFamily = Settings.EnglishFontFamily,
                FontSize = Settings.FontSize,
                Text = "",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Container.Children.Add(LBAboutUs, new Point(10, 10));
            
            // Color takes components in the 0 to 1 range, so the byte values are divided by 255.
            Color color = new Color( 0/ 255.0, 18 / 255.0, 54 / 255.0);

            // The formatted spans replace the label's plain Text. Headings use FontSize + 1 and
            // body paragraphs FontSize - 1, and CRLF pairs leave blank lines between sections.
            LBAboutUs.FormattedText = new FormattedString
            {
                Spans =
                {
                    new Span
                    {
                        FontSize = Settings.FontSize+1,
                        FontFamily=Settings.EnglishFontFamily,
                        FontAttributes=FontAttributes.Bold,
                        ForegroundColor = color,
                        Text ="About Us\r\n\r\ncydeVel InfoTech "
                    },
                    new Span
                    {
                        FontSize = Settings.FontSize-1,
                        FontFamily=Settings.EnglishFontFamily,
                        FontAttributes=FontAttributes.Bold,
                        ForegroundColor = color,
                        Text = "is a leading provider of ERP Solutions worldwide. Since inception in 2002, it is one of the fastest growing software company with a global presence in US, UK, UAE, KSA, Qatar and India. More than 1500 customers worldwide of various industry segments and a team of 180+ professionals who are pioneers in providing initial consultation all the way to the finished software solution. We go above and beyond the ordinary by making the customer’s experience one that is dynamic and specialized. We not only deliver a complete software solution that provides efficiency and overall productivity, but we provide a high level of customization to help clients’ achieve their goals.\r\n\r\n"
                    },
                    new Span
                    {
                        FontSize = Settings.FontSize+1,
                        FontFamily=Settings.EnglishFontFamily,
                        FontAttributes=FontAttributes.Bold,
                        ForegroundColor = color,
                        Text = "Quality Standards\r\n\r\n"
                    },
                    new Span
                    {
                        FontSize = Settings.FontSize-1,
                        FontFamily=Settings.EnglishFontFamily,
                        FontAttributes=FontAttributes.Bold,
                        ForegroundColor = color,
                        Text = "The quality practices at Cydevel Infotech underlines the commitment of the management and workforce towards achieving quality in all areas resulting in total and consistent customer satisfaction and leadership in all areas of business. Employees at all levels in the organization are made aware of the importance of quality standards through continuous training."
                    }
                }
            };
            // The footer is split into a left third and a right two-thirds; with w = 400, integer
            // division gives 133 and 267.
            ALCopyRights = new AbsoluteLayout { WidthRequest = w, HeightRequest = Settings.CustomLabelheight};
            LBLeftCopyRights = new CustomLabel
            {
                WidthRequest = w / 3,
                HeightRequest = Settings.CustomLabelheight,
                TextColor = Color.White,
                FontSize = fontSize - 2,
                Text = "  www.facility-portal.example",
                BackgroundColor = Settings.AppColor,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Point LBLeftCopyRightsPoint = new Point(0, 0);
            ALCopyRights.Children.Add(LBLeftCopyRights, LBLeftCopyRightsPoint);
            LBRightCopyRights = new CustomLabel
            {
                WidthRequest = w - (w / 3),
                HeightRequest = BarHeight,
                TextColor = Color.White,
                FontSize = fontSize - 2,
                Text = "ePMS™ © 2018. All rights reserved  ",
                BackgroundColor = Settings.AppColor,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            // The right label starts at the left label's width, so the two labels meet with no
            // gap.
            Point LBRightCopyRightsPoint = new Point(LBLeftCopyRights.WidthRequest, 0);
            ALCopyRights.Children.Add(LBRightCopyRights, LBRightCopyRightsPoint);
            // Tapping the back image runs ImgBackClick through a Command.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { this.ImgBackClick(); })
            });

        }

        

        /// <summary>
        /// Navigation is delegated to HomePage; this class keeps no state to reset when leaving.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

    }
}
