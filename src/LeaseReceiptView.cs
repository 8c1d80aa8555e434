/*
 * Lays out a receipt row as four stacked bold labels, each placed Settings.CustomLabelheight below
 * the one before, with a fixed plus image on the right. The labels bind FormattedText to
 * LeaseReceiptNo, Date, ChequeDate and PaidAmount, the same names LeaseReceiptViewItem declares,
 * so an item of that type can serve as the binding context. Positions come from running X and Y
 * values, so adding or moving a row means adjusting every Y increment after it.
 */
using System;
using Xamarin.Forms;

namespace norroRex
{
    public class LeaseReceiptViewItem
    {
        public FormattedString LeaseReceiptNo { get; set; }
        public FormattedString ChequeDate { get;  set; }
        public FormattedString Date { get; set; }
        public FormattedString PaidAmount { get; set; }
        public LeaseReceiptView Item { get; set; }
        public int Index { get; set; }
    }
    public class LeaseReceiptView : ViewCell
	{
		
		public CustomLabel LBLeaseReceiptNo = new CustomLabel();
		public CustomLabel LBDate = new CustomLabel();
		public Image ImgPlus = new Image();
		public CustomLabel LBChequeDate = new CustomLabel();
		public CustomLabel LBPaidAmount = new CustomLabel();
		public LeaseReceiptView()
		{
			AbsoluteLayout AbMain = new AbsoluteLayout
			{
				WidthRequest = Settings.LeaseReceiptViewWidth,
				HeightRequest = Settings.LeaseReceiptViewHeight,
				BackgroundColor = Color.Transparent
			};
			// X stays at 5 for every label. Y starts at 5 and grows by one label height per row.
			var X = 5.0;
			var Y = 5.0;
			LBLeaseReceiptNo = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontSize = Settings.FontSize + 1,
				FontAttributes = FontAttributes.Bold
			};
			LBLeaseReceiptNo.SetBinding(Label.FormattedTextProperty, "LeaseReceiptNo");
			AbMain.Children.Add(LBLeaseReceiptNo, new Point(X , Y));

			LBDate = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBDate.SetBinding(Label.FormattedTextProperty, "Date");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBDate, new Point(X, Y));
			// The plus image is 2×CustomLabelheight+5 tall and starts at the Date row's Y, so it
			// spans the Date and ChequeDate rows. With a label height of 20 and a cell width of
			// 300 it is 45×45 at x=300-45-20=235.
			ImgPlus = new Image {
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.Plus.png"),
				HeightRequest = Settings.CustomLabelheight *2 + 5,
				WidthRequest = Settings.CustomLabelheight * 2 + 5
			};
			AbMain.Children.Add(ImgPlus, new Point(Settings.LeaseReceiptViewWidth - ImgPlus.WidthRequest - 20, Y));

			LBChequeDate = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBChequeDate.SetBinding(Label.FormattedTextProperty, "ChequeDate");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBChequeDate, new Point(X , Y));

			LBPaidAmount = new CustomLabel
			{
				WidthRequest = AbMain.WidthRequest-5,
				HeightRequest = Settings.CustomLabelheight,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = Settings.FontSize + 1
			};
			LBPaidAmount.SetBinding(Label.FormattedTextProperty, "PaidAmount");
			Y += Settings.CustomLabelheight;
			AbMain.Children.Add(LBPaidAmount, new Point(X, Y));
			Settings.SetFont(ref AbMain);
			View = AbMain;
		}
	}

}
