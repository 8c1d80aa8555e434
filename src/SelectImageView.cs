/*
 * Shows one picked image inside a framed cell, with a small delete icon in its top right corner.
 * Nothing is bound. The public fields hold per-image state: whether it is uploaded, whether it is
 * a signature, and two strings that start empty; the constructor leaves all of them at their
 * defaults.
 */
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace norroRex
{
    public class SelectImageView : ViewCell
    {
        public CachedImage ImgSelectedPicture;
        public CachedImage ImgDelete;
        public bool IsUploaded;
        public bool IsSignature;
        public string StringImage = "";
        public string ImageLink = "";
        public SelectImageView()
        {
            AbsoluteLayout AbMain = new AbsoluteLayout
            {
                WidthRequest = Settings.SelectImageViewWidth-5,
                HeightRequest = Settings.SelectImageViewHeight-5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // AspectFit keeps the picture's proportions within the inner layout, which is 5 units
            // smaller than the frame in each direction.
            ImgSelectedPicture = new CachedImage
            {
                WidthRequest = AbMain.WidthRequest,
                HeightRequest = AbMain.HeightRequest,
                Aspect = Aspect.AspectFit
            };
            AbMain.Children.Add(ImgSelectedPicture, new Point(0, 0));
            ImgDelete = new CachedImage
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.delete.png")
            };
                // Placed at the inner layout's right edge minus the icon's own 20-unit width. With
                // a SelectImageViewWidth of 105 it sits at x=80.
                AbMain.Children.Add(ImgDelete, new Point(AbMain.WidthRequest - 20, 0));
			Frame ContentView = new Frame
			{
				Padding = new Thickness(0, 0, 0, 0),
				WidthRequest = Settings.SelectImageViewWidth,
				HeightRequest = Settings.SelectImageViewHeight,
				OutlineColor = Color.Blue,
				HasShadow = true,
				Content = AbMain
			};

			View = ContentView;

        }
    }
}
