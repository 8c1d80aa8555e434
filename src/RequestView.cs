/*
 * Builds a request row whose background colour and fields come from bindings to names that
 * RequestViewItem declares, and lets a tap on the map image open directions. The first two rows
 * are split into halves: request number and task code, then date and created-on. Property, unit
 * and problem type each take a full row below, and the map image sits at the right, centred
 * vertically. The request number label also receives the item's Tag, and the tap handler reads it
 * back from that label as the destination of a Google Maps directions link.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace norroRex
{
    public class RequestViewItem
    {
        public FormattedString RequestNo { get; set; }
        public FormattedString TaskCode { get; set; }
        public FormattedString Property { get; set; }
        public FormattedString UnitNo { get; set; }
        public FormattedString Date { get;  set; }
        public FormattedString ProblemType { get;  set; }
        public ImageSource Map { get; set; }
		public string Tag { get; set; }
		public RequestView Item { get; set; }
		public Color RequestColor { get; set; }
        public int Index { get; set; }
        public FormattedString CreatedOn { get; set; }
    }

    public class RequestView : ViewCell
	{
		
		public CustomLabel LBRequestNo = new CustomLabel();
		public CustomLabel LBTaskCode = new CustomLabel();
		public CustomLabel LBProperty = new CustomLabel();
		public CustomLabel LBUnitNo = new CustomLabel();
		public CustomLabel LBDate = new CustomLabel();
		public CustomLabel LBCreatedOn = new CustomLabel();
		public CustomLabel LBProblemType = new CustomLabel();
		public CachedImage ImgMap = new CachedImage();
		public RequestView()
		{
			AbsoluteLayout AbMain = new AbsoluteLayout
			{
				WidthRequest = Settings.RequestViewWidth,
				HeightRequest = Settings.RequestViewHeight
			};
			// The row's colour comes from the item's RequestColor, so each request can be tinted
			// on its own.
			AbMain.SetBinding(VisualElement.BackgroundColorProperty, "RequestColor");
			var X = 5.0;
			var Y = 5.0;
			var HeightRequest = AbMain.HeightRequest;
			// Half-width labels use (width-10)/2 so that two fit side by side after the 5-unit
			// left margin. With a RequestViewWidth of 350 each is 170 wide, and the right column
			// starts at x=175.
			LBRequestNo = new CustomLabel
			{
				WidthRequest = (AbMain.WidthRequest - 10) /2,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontSize = Settings.FontSize + 1,
				FontAttributes = FontAttributes.Bold
			};
			LBRequestNo.SetBinding(Label.FormattedTextProperty, "RequestNo");
            // ImgMapClick uses the Tag bound here as the map destination, so this binding has to
            // stay on LBRequestNo.
            LBRequestNo.SetBinding(CustomLabel.TagProperty, "Tag");
			AbMain.Children.Add(LBRequestNo, new Point(X , Y));
			LBTaskCode = new CustomLabel
			{
				WidthRequest = (AbMain.WidthRequest - 10) / 2,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontSize = Settings.FontSize + 1,
				FontAttributes = FontAttributes.Bold
			};
			LBTaskCode.SetBinding(Label.FormattedTextProperty, "TaskCode");
			LBTaskCode.SetBinding(CustomLabel.TagProperty, "Tag");
			AbMain.Children.Add(LBTaskCode, new Point(X + LBRequestNo.WidthRequest, Y));
			LBDate = new CustomLabel
			{
				WidthRequest = (AbMain.WidthRequest - 10) / 2,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBDate.SetBinding(Label.FormattedTextProperty, "Date");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBDate, new Point(X, Y));
			LBCreatedOn = new CustomLabel
			{
				WidthRequest = (AbMain.WidthRequest - 10) / 2,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontSize = Settings.FontSize + 1,
				FontAttributes = FontAttributes.Bold
			};
			LBCreatedOn.SetBinding(Label.FormattedTextProperty, "CreatedOn");
			LBCreatedOn.SetBinding(CustomLabel.TagProperty, "Tag");
			AbMain.Children.Add(LBCreatedOn, new Point(X + LBDate.WidthRequest, Y));
			LBProperty = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBProperty.SetBinding(Label.FormattedTextProperty, "Property");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBProperty, new Point(X, Y));
			LBUnitNo = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBUnitNo.SetBinding(Label.FormattedTextProperty, "UnitNo");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBUnitNo, new Point(X, Y));
			LBProblemType = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest - 5,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBProblemType.SetBinding(Label.FormattedTextProperty, "ProblemType");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBProblemType, new Point(X, Y));
			ImgMap = new CachedImage
			{
				HeightRequest = 2* Settings.CustomLabelheight,
				WidthRequest = 2 * Settings.CustomLabelheight,
				Aspect = Aspect.Fill
			};
			ImgMap.SetBinding(CachedImage.SourceProperty, "Map");
			ImgMap.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => ImgMapClick())
			});
			// Right-aligned with a 5-unit margin and centred vertically. With width 350, height
			// 120 and label height 20, the 40×40 image lands at (305, 40).
			AbMain.Children.Add(ImgMap, new Point(AbMain.WidthRequest - (X + ImgMap.WidthRequest), (HeightRequest - ImgMap.HeightRequest)/2));
			Settings.SetFont(ref AbMain);
			View = AbMain;
		
		
		}


        /// <summary>
        /// Does anything only for users whose type is "Employee"; for others a tap does nothing. A
        /// null tag becomes an empty destination, and the value is URL-escaped before it is
        /// appended as daddr.
        /// </summary>
        void ImgMapClick()
        {
            if (Settings.cash.user.UserType == "Employee")
            {
                string query = "saddr=Your location&daddr=" + Uri.EscapeDataString(LBRequestNo.Tag ?? "");
                // The first action passed to Device.OnPlatform is the iOS one, so only on iOS does
                // the space in the start address become a plus. The other actions leave the query
                // unchanged.
                Device.OnPlatform(
                    () =>
                    {
                        query = query.Replace("Your ", "Your+");
                    },
                    () =>
                    {
                    },
                    () =>
                    {

                    });
                // On platforms other than Android and iOS the url stays empty, so new Uri("")
                // throws. The catch below swallows that, along with any failure to open the link.
                string url = "";
                Device.OnPlatform(
                    Android: () =>
                    {
                        // Android Stuff
                        url = string.Format("http://maps.google.com/maps?{0}", query);

                    },
                    iOS: () =>
                    {
                        // iOS Stuff
                        url = string.Format("http://maps.google.com/maps?{0}", query);
                    });

                try
                {
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

    }
}
