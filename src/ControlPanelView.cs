/*
 * Builds a list row with a square icon on the left and, to its right, a text label drawn over a
 * background image. The three elements bind to properties named Icon, Background and Text on the
 * cell's binding context. ControlPanelViewItem is a separate holder of an image source and a
 * string.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace norroRex
{
    public class ControlPanelViewItem
    {
        public ImageSource ImgSetting { get; set; }
        public string LBNameText { get; set; }
    }
    public class ControlPanelView : ViewCell
	{
		public CachedImage ImgIcon = new CachedImage();
		public CachedImage ImgBackground = new CachedImage();
		public CustomLabel LBText = new CustomLabel();
		public string Tag = "";
		public ControlPanelView(double Width, double Height)
		{
			AbsoluteLayout AbMain = new AbsoluteLayout
			{
				WidthRequest = Width,
				HeightRequest = Height,
				BackgroundColor = Color.Transparent
			};
			// The icon is Height-10 square at (5,5), which leaves a 5-unit margin inside the left
			// Height×Height square. With Width 300 and Height 60 it is 50×50, and the background
			// and label each take 240×60 at x=60.
			ImgIcon = new CachedImage
			{
				WidthRequest = Height-10,
				HeightRequest = Height-10,
				Aspect = Aspect.Fill
			};
			ImgIcon.SetBinding(CachedImage.SourceProperty, "Icon");
			AbMain.Children.Add(ImgIcon, new Point(5, 5));

			ImgBackground = new CachedImage
			{
				WidthRequest = Width - Height,
				HeightRequest = Height,
				Aspect = Aspect.Fill
			};
			ImgBackground.SetBinding(CachedImage.SourceProperty, "Background");
			AbMain.Children.Add(ImgBackground, new Point(Height , 0));

			LBText = new CustomLabel
			{
				WidthRequest = Width - Height,
				HeightRequest = Height,
				TextColor = Color.FromRgb(46, 117, 182),
				FontSize = Settings.FontSize + 4,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				BackgroundColor = Color.Transparent
			};
			LBText.SetBinding(Label.FormattedTextProperty, "Text");
			// Added after the background at the same point and size, so the label is drawn on top
			// of the image.
			AbMain.Children.Add(LBText , new Point(Height , 0));
			Settings.SetFont(ref AbMain);
			View = AbMain;
		}
	}
}
