/*
 * Builds a static FAQ page in code. A grid puts a fixed menu bar in its top row, holding a centred
 * title and a tappable back image, above a scroll view. The scroll view holds a single label whose
 * formatted text alternates bold question spans with answer spans. The constructor stores the size
 * and host page and runs InitializeComponents before building the grid, because the grid reads the
 * menu bar's height. Tapping the back image forwards to the host page's back-button handling.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using ZXing;
using ZXing.Common;
namespace norroRex
{
    public class FAQScreen
    {
        /// <summary>
        /// Page width and height used to size the bar, container and label.
        /// </summary>
        int w, h;
        public ScrollView Scroll;
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;
        Color MainColor;
        Color CustomLabelColor;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;
        CustomLabel LBFAQ;
        public FAQScreen(int w,int h, HomePage home) {
            Scroll = new ScrollView { BackgroundColor = Settings.MainColor };
            MainColor = Settings.MainColor;
            CustomLabelColor = Color.Black;
            // Changes the host page's own background to black, not just this screen's.
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = Settings.MainColor };
            InitializeComponents();
            Scroll.Content = Container;

            MainLayout = new Grid { RowSpacing = 0 ,BackgroundColor = Settings.MainColor};
            // The top row height matches the menu bar exactly. For example, a CustomLabelheight of
            // 30 gives a bar and row of 50.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = MenuBar.HeightRequest });
            // A row with no height set takes the remaining star-sized space, so the scroll view
            // fills everything below the bar.
            MainLayout.RowDefinitions.Add(new RowDefinition());
            // Row indices, not the order of adding, decide placement: the scroll view goes in row
            // 1 and the bar in row 0.
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
        }
        void InitializeComponents() {
            // The bar is 20 taller than a standard label, which leaves room for the inset back
            // image.
            MenuBar = new AbsoluteLayout { BackgroundColor = Settings.AppColor, WidthRequest = w, HeightRequest = Settings.CustomLabelheight + 20 };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = MenuBar.HeightRequest,
                TextColor = Color.White,
                FontSize = Settings.FontSize + 5,
                Text = "FAQ",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The title covers the whole bar. The back image is added after it, so it draws above
            // the title and receives taps.
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
                DownsampleToViewSize = true,
                BitmapOptimizations = true
            };
            // Keeps the image square and 10 smaller than the bar. Placed at (5,5), it has a 5-unit
            // margin on every side, e.g. a 40×40 image in a 50-high bar.
            ImgBack.WidthRequest = ImgBack.HeightRequest = MenuBar.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // A width of w - 40 combined with the x offset of 20 gives equal 20-unit side margins.
            LBFAQ = new CustomLabel
            {
                WidthRequest = w - 40,
                TextColor = Color.Black,
                FontSize = Settings.FontSize + 2,
                Text = "",
                BackgroundColor = Settings.MainColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Container.Children.Add(LBFAQ, new Point(20, 20));

            // Repeats the alignment already set in the initializer above.
            LBFAQ.HorizontalTextAlignment = TextAlignment.Start;
            // Question spans use base size + 4 in bold, while answer spans use base size + 1. Each
            // answer ends with a blank line to separate it from the next question.
            Span Q1 = new Span {
                FontSize = Settings.FontSize + 4,
                ForegroundColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Q1) Who we are?\n"
            };
            Span Q1A = new Span
            {
                FontSize = Settings.FontSize + 1,
                ForegroundColor = Color.Black,
                FontFamily = Settings.EnglishFontFamily, 
                Text = "At Horizon Property Group we see things differently. Where others see land and buildings, we see strategic assets that can help our clients Build Value. That is our mission. We look at the world through our clients’ eyes with their specific image, culture and requirements in mind. We look beyond to examine all of the alternatives and then we develop solutions that enrich the way people work, live and learn.\n\n"
            };
            Span Q2 = new Span
            {
                FontSize = Settings.FontSize + 4,
                ForegroundColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Q2) What we do?\n"
            };
            Span Q2A = new Span
            {
                FontSize = Settings.FontSize + 1,
                ForegroundColor = Color.Black,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Across all sectors we provide a range of integrated services, working collaboratively to deliver solutions for our customers.\n\n"
            };
            Span Q3 = new Span
            {
                FontSize = Settings.FontSize + 4,
                ForegroundColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Settings.EnglishFontFamily,
                Text = "Q3) Why Horizon?\n"
            };
            Span Q3A = new Span
            {
                FontSize = Settings.FontSize + 1,
                ForegroundColor = Color.Black,
                FontFamily = Settings.EnglishFontFamily,
                Text = "At Horizon we distinguish ourselves with industry leading standards across our business.  We strive to do better by acknolowging challenges and put in place solutions that address them in the right way.\n\n"
            };

            // The order of the Spans.Add calls is the order shown on screen.
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(Q1);
            formattedString.Spans.Add(Q1A);
            formattedString.Spans.Add(Q2);
            formattedString.Spans.Add(Q2A);
            formattedString.Spans.Add(Q3);
            formattedString.Spans.Add(Q3A);
            // The formatted text is what the label displays, rather than the empty Text set in its
            // initializer.
            LBFAQ.FormattedText = formattedString;

            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ImgBackClick())
            });
        }
        /// <summary>
        /// Navigation is left to the host page rather than handled here.
        /// </summary>
        void ImgBackClick() {
            home.SendBackButtonPressed();
        }
    }
}
