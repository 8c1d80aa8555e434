/*
 * Builds a read-only Xamarin.Forms view of one lease receipt: a title bar with a back image, above
 * a framed column of eight text rows. The constructor calls InitializeComponents to create every
 * control and place each row at a fixed offset. It then stacks the title bar and the details stack
 * in a two-row Grid, exposed as MainLayout. Assigning LeaseReceipt later fills each row with a
 * prefix and a value through Settings.SetFormattedText. Tapping the back image forwards to the
 * HomePage given at construction.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace norroRex
{
    public class LeaseRecieptScreen
    {
        /// <summary>
        /// w and h are the size passed to the constructor, and width is w minus 20, which sets the
        /// width of each detail row. The local CustomLabelheight of 23 only sizes the title bar,
        /// while the detail rows use Settings.CustomLabelheight.
        /// </summary>
        int w, h, ButtonHeight, CustomLabelheight, width;
        public Grid MainLayout;
        AbsoluteLayout MenuBar, ALDetails;
        CachedImage ImgBack;
        HomePage home;
        public CustomLabel LBTop;
        CustomLabel LBReceiptNo, LBReceiptDate, LBPaymentDescription,LBPaymentType, LBChequeNo,LBChequeDate,  LBChequeStatus, LBPaidAmount;
        Frame FDetails;
        StackLayout SLDetails;
        LeaseReceipt leaseReceipt;
        /// <summary>
        /// Each assignment rewrites all eight rows from the given receipt. Later changes to that
        /// object's properties are not shown until it is assigned again. A null value throws,
        /// because its members are read directly.
        /// </summary>
        public LeaseReceipt LeaseReceipt
        {
            get { return leaseReceipt; }
            set
            {
                leaseReceipt = value;
                LBChequeDate.FormattedText = Settings.SetFormattedText("Cheque Date: ", value.ChequeDate, Color.Blue, Color.Black);
                LBChequeNo.FormattedText = Settings.SetFormattedText("Cheque No: ", value.ChequeNo, Color.Blue, Color.Black);
                // A ChequeStatus of "0" shows as an empty value.
                LBChequeStatus.FormattedText = Settings.SetFormattedText("Cheque Status: ", value.ChequeStatus != "0" ? value.ChequeStatus : "", Color.Blue, Color.Black);
                LBPaidAmount.FormattedText = Settings.SetFormattedText("Paid Amount: ", value.PaidAmount, Color.Blue, Color.Black);
                LBPaymentDescription.FormattedText = Settings.SetFormattedText("Description: ", value.PaymentDescription, Color.Blue, Color.Black);
                LBPaymentType.FormattedText = Settings.SetFormattedText("Payment Type: ", value.PaymentType, Color.Blue, Color.Black);
                LBReceiptDate.FormattedText = Settings.SetFormattedText("Receipt Date: ", value.Date, Color.Blue, Color.Black);
                LBReceiptNo.FormattedText = Settings.SetFormattedText("Receipt No: ", value.LeaseReceiptNo, Color.Blue, Color.Black);
            }
        }
        Color MainColor = Settings.MainColor, CustomLabelColor = Color.Black, ButtonColor = Settings.DarkColor;
        /// <summary>
        /// InitializeComponents has to run before the Grid is built, because both row heights are
        /// read from controls it creates (LBTop.HeightRequest and SLDetails.HeightRequest). The
        /// page behind is set to black, the value of CustomLabelColor.
        /// </summary>
        public LeaseRecieptScreen(int w, int h, HomePage home)
        {
            this.home = home;
            home.BackgroundColor = CustomLabelColor;
            this.w = w;
            this.h = h;
            InitializeComponents();
            MainLayout = new Grid { RowSpacing = 5, BackgroundColor = Settings.MainColor };
            // The double converts to an absolute GridLength. Row 0 holds MenuBar, but its height
            // is taken from LBTop: 23 + 20 = 43.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = SLDetails.HeightRequest });

            MainLayout.Margin = new Thickness(0, 0, 0, 0);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SLDetails, 0, 1);
            Settings.SetFont(ref MenuBar);
            Settings.SetFont(ref ALDetails);
        }
        /// <summary>
        /// Creates every control and places it by absolute coordinates. Sizes come from w and from
        /// Settings, so w must already be set.
        /// </summary>
        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
            ButtonHeight = 45;
            width = w - 20;
            CustomLabelheight = 23;
            MenuBar = new AbsoluteLayout { BackgroundColor = Settings.MainColor, WidthRequest = w };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = CustomLabelheight + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "Receipt details",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // The image side is 43 - 10 = 33. Placing it at (5, 5) leaves 5 above and 5 below
            // inside the 43-high bar.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // y is the running top offset of each row inside ALDetails.
            double y = 0;
            // The stack height is eight rows of Settings.CustomLabelheight + 5, plus 10 to match
            // the frame. For example, if Settings.CustomLabelheight were 25, each row is 30,
            // ALDetails is 240, and SLDetails and FDetails are 250.
            SLDetails = new StackLayout { WidthRequest = w, HeightRequest = (Settings.CustomLabelheight + 5) * 8 + 10, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            ALDetails = new AbsoluteLayout { WidthRequest = w - 20, HeightRequest = (Settings.CustomLabelheight + 5) * 8};
            // Each row is added at the current y, and y grows by one row height before the next
            // row is added. So the first row sits at 0 and the eighth at 7 row heights, all at x =
            // 5.
            LBReceiptNo = new CustomLabel { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            ALDetails.Children.Add(LBReceiptNo, new Point(5, y));
            LBReceiptDate = new CustomLabel { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = "", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBReceiptDate, new Point(5, y));
            LBPaymentDescription = new CustomLabel {  WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight+5, Text = "", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBPaymentDescription, new Point(5, y));
            LBPaymentType = new CustomLabel {  WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight+5, Text = "", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBPaymentType, new Point(5, y));
            // The "Select ..." text is only a placeholder. It is replaced once LeaseReceipt is
            // assigned.
            LBChequeNo = new CustomLabel {  WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = " Select ChequeNo", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBChequeNo, new Point(5, y));
            LBChequeDate = new CustomLabel {  WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight+5, Text = " Select ChequeDate", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBChequeDate, new Point(5, y));
            LBChequeStatus = new CustomLabel { WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = " Select ChequeStatus", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center};
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBChequeStatus, new Point(5, y));
            LBPaidAmount = new CustomLabel {  WidthRequest = width - 10, HeightRequest = Settings.CustomLabelheight + 5, Text = " Select PaidAmount", TextColor = Settings.UnFocusColor, FontSize = fontSize, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            y += Settings.CustomLabelheight + 5;
            ALDetails.Children.Add(LBPaidAmount, new Point(5, y));
            // Zero padding lets ALDetails fill the frame, and the extra 10 in height keeps the
            // frame equal to SLDetails.HeightRequest.
            FDetails = new Frame { Padding = new Thickness(0, 0, 0, 0), WidthRequest = w - 10, HeightRequest = ALDetails.HeightRequest + 10, OutlineColor = Color.Blue, HasShadow = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Content = ALDetails };
            SLDetails.Children.Add(FDetails);
            // The tap is wired last, once ImgBack has been created and placed in MenuBar.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ImgBackClick(); }) });

        }


        /// <summary>
        /// The screen does no navigation itself; it hands the back action to the HomePage passed to
        /// the constructor.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
    }
}
