/*
 * Shows one image full-screen under a header bar that has a back icon. The constructor builds
 * every view, then places the header in row 0 and the framed image in row 1 of MainLayout. Callers
 * set the picture through ImgViewedImageSource and the link through ImageLink. A tap on the back
 * icon is handed to the home page, and a tap on the picture opens ImageLink through the device.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using SignaturePad.Forms;
using FFImageLoading.Forms;

namespace norroRex {
    public class ViewImageScreen {
       
        int w, h;
        public Grid MainLayout;
        Frame Container;
        HomePage home;
        AbsoluteLayout MenuBar;
        FFImageLoading.Forms.CachedImage ImgBack;
        CustomLabel LBTop;
        FFImageLoading.Forms.CachedImage ImgViewedImage;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        double currentScale = 1;
        double length = 0, startScale;
        public string ImageLink;



        /// <summary>
        /// Sets the host page background to black, the value of CustomLabelColor.
        /// </summary>
        public ViewImageScreen(int w, int h, HomePage home) {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            // This must run before the row definitions, which read the heights of LBTop and
            // Container.
            InitializeComponents();
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing =0 };
            // Row heights are taken from the views, so the header row is 43 and the image row
            // fills the rest of h.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = Container.HeightRequest });
            MainLayout.Children.Add(Container, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }

        /// <summary>
        /// Passes straight through to the cached image, so it holds nothing of its own.
        /// </summary>
        public ImageSource ImgViewedImageSource { set { ImgViewedImage.Source = value; }  get{ return ImgViewedImage.Source; } }


        //Methods
        private void InitializeComponents() {
            double font = Settings.FontSize;
            // The header is 23 + 20 = 43 high.
            int width = w, height = 23;

            MenuBar = new AbsoluteLayout { WidthRequest = width, HeightRequest = height + 20 };
            LBTop = new CustomLabel
            {
                WidthRequest = width,
                HeightRequest = height + 20,
                TextColor = Color.White,
                FontSize = font + 2,
                Text = "",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new FFImageLoading.Forms.CachedImage { Aspect = Aspect.Fill, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            // The icon is 43 - 10 = 33 square, so placing it at (5, 5) leaves 5 on each side
            // vertically.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));


            Container = new Frame
            {
                WidthRequest = width,
                HeightRequest = h - LBTop.HeightRequest,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                OutlineColor = Color.Blue,
                HasShadow = true

            };

            ImgViewedImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = Container.WidthRequest - 10,
                HeightRequest = Container.HeightRequest - 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Container.Content = ImgViewedImage;


            //Events
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgBackClick()) });
            ImgViewedImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ImgViewedImageClick()) });

        }

        void ImgViewedImageClick() {
            // With no link set, the tap does nothing.
            if (!string.IsNullOrEmpty(ImageLink)) {
                try {
                // A malformed link throws in the Uri constructor, and the catch below turns that
                // into a silent no-op.
                Device.OpenUri(new Uri(ImageLink));
                } catch (Exception ex) {

                }

            }
        }

        private void ImgBackClick() {
            // Going back is left to the host page's own back handling.
            home.SendBackButtonPressed();
        }

    }
}
