/*
 * Builds a customer-signature screen: a fixed title bar with a back image sits above a scrolling
 * area that holds a square signature pad and Cancel and Save buttons. The constructor builds the
 * views in InitializeComponents, wraps Container in Scroll, then puts MenuBar and Scroll in the
 * two rows of MainLayout, which callers display. Cancel and the back image clear the pad and ask
 * home to go back. Save turns the drawing into a PNG stream, hands it to
 * Settings.attachPhotosScreen and then goes back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Microcharts;
using Microcharts.Forms;
using System.IO;
using System.Net.Http;
using FFImageLoading.Forms;
using SignaturePad;
using SignaturePad.Forms;


namespace norroRex
{
    public class SignatureScreen
    {
        int w, h;
        public ScrollView Scroll = new ScrollView();
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;


        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;
        public SignaturePadView SPVCustomerSignature;

        int width;

        CustomLabel BTCancel;
        CustomLabel BTContinue;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;

        public SignatureScreen(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;

            Container = new AbsoluteLayout()
            {
                WidthRequest = w,
                BackgroundColor = MainColor
            };
            // Must run before the grid is built: LBTop and MenuBar are created there, and the
            // first row reads LBTop.HeightRequest.
            InitializeComponents();

            Scroll.Content = Container;

            MainLayout = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Settings.MainColor,
            };

            // The title row matches the label height: 23 + 20 = 43.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            // An empty definition defaults to a star height, so the scroll row takes all the
            // remaining height.
            MainLayout.RowDefinitions.Add(new RowDefinition { });


            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);

            Settings.SetFont(ref Container);
            // LBTop lives in MenuBar, outside Container, so its font family is set on its own.
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }

        private void InitializeComponents()
        {

            double FontSize = Settings.FontSize;
            int ButtonHeight = 45;
            // The pad uses width + 10, which is w - 10, and is placed at x 5, leaving 5 on each
            // side; with w 400 the pad is 390 square.
            width = w - 20;
            int MenuBarheight = 23;

            MenuBar = new AbsoluteLayout
            {
                BackgroundColor = Settings.DarkColor,
                WidthRequest = w,
                HeightRequest = (MenuBarheight + 20)
            };

            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = (MenuBarheight + 20),
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "Customer Signature",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));




            ImgBack = new CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            // A 33-square image in the 43-tall bar, so placing it at (5, 5) leaves 5 above and
            // below.
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));



            double ControlHeight = 10;

            SPVCustomerSignature = new SignaturePadView
            { 
                WidthRequest = width + 10,
                HeightRequest = width + 10,
                BackgroundColor = Color.White,
                StrokeColor = Color.Black,
                StrokeWidth = 3,
                ClearTextColor = Settings.UnFocusColor

            };


            Container.Children.Add(SPVCustomerSignature, new Point(5, ControlHeight ));
            



            BTCancel = new CustomLabel { WidthRequest = (width + 10) / 2 - 2.5, HeightRequest = ButtonHeight - 5, TextColor = Color.White,BackgroundColor=Settings.DarkColor, FontSize = FontSize, Margin = new Thickness(0, 0, 0, 0), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, Text = "Cancel", FontAttributes = FontAttributes.Bold };
            // The buttons go 10 below the pad: 10 + 390 + 10 = 410 with w 400. Each is half the
            // pad width less 2.5, which is 192.5, so Cancel at x 5 and Save at 202.5 end at 395,
            // the pad's right edge, with a gap of 5 between them.
            ControlHeight += SPVCustomerSignature.HeightRequest + 10;
            Point BTCancelPoint = new Point(5, ControlHeight);
            Container.Children.Add(BTCancel, BTCancelPoint);

            BTContinue = new CustomLabel { WidthRequest = (width + 10) / 2 - 2.5, HeightRequest = ButtonHeight - 5, TextColor = Color.White,BackgroundColor=Settings.AppColor, FontSize = FontSize, Margin = new Thickness(0, 0, 0, 0), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, Text = "Save", FontAttributes = FontAttributes.Bold };
            Point BTContinuePoint = new Point(5 + BTCancel.WidthRequest + 5, ControlHeight);
            Container.Children.Add(BTContinue, BTContinuePoint);


            BTContinue.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { BTContinue_Clicked(); })
            });

            BTCancel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { BTCancel_Clicked(); })
            });

            // The back image shares Cancel's handler, so it also wipes the pad before leaving.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { BTCancel_Clicked(); })
            });
        }



        private void BTCancel_Clicked()
        {
            SPVCustomerSignature.Clear();
            home.SendBackButtonPressed();


        }

        private async void BTContinue_Clicked()
        {

            using Stream imageStream = await SPVCustomerSignature.GetImageStreamAsync(SignatureImageFormat.Png);

            // A null stream counts as no signature: the message is set on Settings and the screen
            // stays open. The using declaration disposes imageStream when the method ends.
            if (imageStream == null)
            {
                Settings.Message ="Please sign before saving";
                return;
            }
            // The PNG bytes are copied into a MemoryStream so the data outlives imageStream, which
            // is disposed on return.
            MemoryStream memoryStream = new MemoryStream();
            imageStream.CopyTo(memoryStream);
            Settings.attachPhotosScreen.AddPhoto(memoryStream, "", true);
            // The screen goes back only after the photo has been handed to the attach-photos
            // screen.
            home.SendBackButtonPressed();

        }

        /// <summary>
        /// Goes back without clearing the pad, unlike BTCancel_Clicked.
        /// </summary>
        private void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
    }
}
