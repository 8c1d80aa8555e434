/*
 * Builds a page that fills a fixed-size area with a web view, with a back icon and a loading
 * spinner laid over it. The page is exposed through the one-row Grid in MainLayout, which the
 * caller shows. The constructor must store w, h and home and create Container before
 * InitializeComponents runs, because that method sizes and places every child from those fields.
 * Tapping the back icon hands control to the HomePage's back-button handling.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using AsNum.XFControls;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
namespace norroRex
{
    public class WebViewPage
    {
        /// <summary>
        /// Width and height of the page, taken from the constructor; they size the container and
        /// web view and centre the spinner.
        /// </summary>
        private int w;
        private int h;
        public Grid MainLayout;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        AbsoluteLayout Container;
        HomePage home;
        CachedImage ImgBack;
        public WebView webView;
        ActivityIndicator AILoading;
        /// <summary>
        /// Sets the home page background to black before the page's own layout is built.
        /// </summary>
        public WebViewPage(int w, int h,HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
             
            Container = new AbsoluteLayout
            {
                WidthRequest = w,
                HeightRequest = h,
                BackgroundColor = Settings.MainColor
            };             
             
            InitializeComponents();

            MainLayout = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Settings.MainColor
            };

            MainLayout.RowDefinitions.Add(new RowDefinition { });            
            
            MainLayout.Children.Add(Container, 0, 0);
        }
        void InitializeComponents()
        {
            // The web view is 50 taller than the container, so it extends past the container's
            // bottom edge.
            webView = new WebView
            {
                WidthRequest = w,
                HeightRequest = h + 50,
                BackgroundColor = Color.Transparent
            };
            // The web view is added first, and AbsoluteLayout draws later children above earlier
            // ones, so the back icon and spinner added after it stay visible over the page
            // content.
            Container.Children.Add(webView, new Point(0, 0));

            ImgBack = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
                DownsampleToViewSize = true,
                BitmapOptimizations = true,
            };
            // Square icon; with CustomLabelheight = 23 it is 28 by 28, placed 20 from the left and
            // 10 from the top.
            ImgBack.WidthRequest = ImgBack.HeightRequest = Settings.CustomLabelheight + 5;
            Container.Children.Add(ImgBack, new Point(20,10));

            // Created hidden and not running; nothing in this class turns it on.
            AILoading = new ActivityIndicator
            {
                WidthRequest = Settings.ButtonHeight,
                Color = Color.Blue,
                IsVisible = false,
                IsRunning = false,
                HeightRequest = Settings.ButtonHeight
            };

            // Centred on the screen. With w = 360, h = 640 and ButtonHeight = 45, the spinner sits
            // at (157.5, 297.5).
            Container.Children.Add(AILoading, new Point((w - Settings.ButtonHeight) / 2, (h - Settings.ButtonHeight) / 2));

            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    ImgBackClick();
                })
            });

            webView.Navigated += WebView_Navigated;
        }

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// Back navigation is delegated to the HomePage passed to the constructor, so this page
        /// keeps no history of its own.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
    }    
}
