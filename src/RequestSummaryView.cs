/*
 * Builds a framed summary card with a centred header, an "Avg Rating:" caption beside a rating
 * bar, a details line and a chart at the bottom. None of these elements is bound, so their content
 * goes in through the public fields. The inner layout is 5 units smaller than the frame in each
 * direction, and rows are placed with a running Y.
 */
using Xamarin.Forms;

namespace norroRex
{
    public class RequestSummaryView : ViewCell
	{

		public CustomLabel LBHead;
		public CustomLabel LBRating;
		public RatingBar RBRating;
		public CustomLabel LBDetails;
		public Microcharts.Forms.ChartView Chart;
        public RequestSummaryView()
		{
			AbsoluteLayout AbMain = new AbsoluteLayout
			{
				WidthRequest = Settings.RequestSummaryViewWidth - 5,
				HeightRequest = Settings.RequestSummaryViewHeight - 5,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			double Y = 0;
			LBHead = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = Settings.CustomLabelheight,
				FontSize = Settings.FontSize + 2,
				FontFamily = Settings.EnglishFontFamily,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black
			};
			AbMain.Children.Add(LBHead, new Point(0,Y));
			LBRating = new CustomLabel
			{
				WidthRequest = 62,
				HeightRequest = Settings.ButtonHeight,
				TextColor = Color.Blue,
				FontSize = Settings.FontSize - 1,
				FontAttributes = FontAttributes.Bold,
				Text = "Avg Rating:",
				IsVisible = true,
				IsEnabled = true,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The rating row starts 5 units below the header. With a label height of 20 it sits at
			// Y=25, the details row at 25+ButtonHeight, and the chart one ButtonHeight lower.
			Y += Settings.CustomLabelheight + 5;
			AbMain.Children.Add(LBRating, new Point(0 , Y));
			// The rating bar takes the width left after the 62-unit caption and is placed at x=62,
			// right after it. Its ALRating view is what goes into the layout.
			RBRating = new RatingBar(AbMain.WidthRequest - 62, Settings.ButtonHeight)
			{
				IsIndicator = true,
			};
			AbMain.Children.Add(RBRating.ALRating, new Point(LBRating.WidthRequest , Y));
			LBDetails = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest - 5,
				HeightRequest = Settings.ButtonHeight,
				Text = "",
				VerticalTextAlignment = TextAlignment.Center
			};
			Y += Settings.ButtonHeight;
			AbMain.Children.Add(LBDetails,new Point(0,Y));
			Chart = new Microcharts.Forms.ChartView {
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = AbMain.HeightRequest - (Settings.CustomLabelheight +5 + Settings.ButtonHeight*2), 
				BackgroundColor = Color.White,
			};
			// Replaces the height computed above, which was the space left under the three rows,
			// with the width, so the chart is square.
			Chart.HeightRequest = Chart.WidthRequest;
			Y += Settings.ButtonHeight;
			AbMain.Children.Add(Chart, new Point(0, Y));
			Frame ContentView = new Frame
			{
				Padding = new Thickness(0, 0, 0, 0),
				WidthRequest = Settings.RequestSummaryViewWidth,
				HeightRequest = Settings.RequestSummaryViewHeight,
				OutlineColor = Color.Blue,
				HasShadow = true,
				Content = AbMain
			};

			View = ContentView;

        }

    }
}
