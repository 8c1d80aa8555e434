/*
 * Builds a contact page as one seven-row Grid sized from the given screen height. It has a navy
 * header with a logo and a back image, a block of two stacked pictures, two tappable navy section
 * bars each followed by a picture row, and a footer. The constructor stores the size and the
 * HomePage and builds every view once; callers take the result from MainLayOut. After that, taps
 * drive the page: the back image asks home to go back, and each section label toggles row heights
 * so that its picture row opens, the other section's row closes and the top picture block halves.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using SignaturePad.Forms;

namespace norroRex
{
    public class Contact_Us
    {
        public Grid MainLayOut;
        public AbsoluteLayout background_layout, white_layout, Headoffice_layout, Headoffice_expended_layout, MiddleEast_layout, MiddleEast_expended_layout, footer_layout;
        /// <summary>
        /// h is raised by 16 during construction, and that raised value sizes every row and is used
        /// by both toggle checks, so h must not change after construction.
        /// </summary>
        public int h, w;
        HomePage home;
        public int slider;
        public int cell_size;
        CustomLabel LBLeftCopyRights, LBRightCopyRights;
        public CachedImage logoimg;
        CachedImage ImgBack;
        public Label Contactus, Head_office_name, email, rightsreserved, middleEast_label;
        public CachedImage mainimage1, mainimage2, mainimage3, mainimage4;


        public Contact_Us(int w, int h, HomePage home)
        {
            this.w = w;
            this.h = h;
            this.home = home;
            InstializeComponents();
        }

        void InstializeComponents()
        {
            MainLayOut = new Grid();
            MainLayOut.BackgroundColor = Color.White;
            MainLayOut.RowSpacing =2;
			// Example: a passed h of 784 becomes 800, giving rows of 96, 524, 56, 0.08, 56, 0.08
			// and 24.
			h += 16;
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.12 });
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.655 });
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.07 });
			// Rows 3 and 5 get h * 0.0001, a near-zero height that hides their content and that
			// the tap handlers compare against to tell a closed row from an open one.
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.0001 });
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.07 });
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.0001 });
			MainLayOut.RowDefinitions.Add(new RowDefinition { Height = h * 0.03 });

            //Background_layout
            background_layout = new AbsoluteLayout();
            background_layout.BackgroundColor = Color.FromRgb(0, 18, 54);
            // The header asks for h * 0.1, less than its 0.12 row; with h 800 that is 80 inside a
            // 96 row.
            background_layout.HeightRequest = h * 0.1;
            background_layout.WidthRequest = w;


            logoimg = new CachedImage
            {

                Source = ImageSource.FromResource("norroRex.Images.Logo.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 1 * background_layout.HeightRequest,
                WidthRequest = 3 * background_layout.HeightRequest
            };

            // Right-aligns the logo: its width is three times the header height, so with a header
            // of 80 the 240-wide logo starts at w - 240, 12 from the top.
            Point pointlogoimg = new Point(w - logoimg.WidthRequest, 0 + 12);//screenwidth- imagewidth
            background_layout.Children.Add(logoimg, pointlogoimg);

            ImgBack = new CachedImage()
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            ImgBack.WidthRequest = ImgBack.HeightRequest = Settings.CustomLabelheight + 10;
            // Top offset that centres the back image vertically in the header: (header height -
            // image height) / 2.
            double messageheight = (background_layout.HeightRequest - ImgBack.HeightRequest) / 2;
            background_layout.Children.Add(ImgBack, new Xamarin.Forms.Point(5, messageheight));




            //white_layout
            white_layout = new AbsoluteLayout();
            white_layout.BackgroundColor = Color.White;
            white_layout.HeightRequest = h * 0.655;
            white_layout.WidthRequest = w;

            mainimage1 = new CachedImage
            {

                Source = ImageSource.FromResource("norroRex.Images.main1.png"),
                HeightRequest = h * 0.3275,
                WidthRequest = w,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };
            white_layout.Children.Add(mainimage1, new Point(0, 0));

           
            mainimage2 = new CachedImage
            {

                Source = ImageSource.FromResource("norroRex.Images.main2.PNG"),
                HeightRequest = h * 0.3275,
                WidthRequest = w,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };
            // Placed one image height down so mainimage2 sits directly below mainimage1; the two
            // 0.3275 halves together fill the 0.655 row.
            white_layout.Children.Add(mainimage2, new Point(0, mainimage2.HeightRequest));


            Contactus = new Label
            {
                Text = "Contact Us",
                TextColor = Color.FromRgb(0, 18, 54),
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
            };
            // Added after mainimage1 at the same origin, so the title is drawn over the top-left
            // of the first picture.
            white_layout.Children.Add(Contactus, new Point(10, 0));




            //Headoffice_layout
            Headoffice_layout = new AbsoluteLayout();
            Headoffice_layout.BackgroundColor = Color.FromRgb(0, 18, 54);
            Headoffice_layout.HeightRequest = h * 0.07;
            Headoffice_layout.WidthRequest = w;



            Head_office_name = new Label
            {
                Text = "Corporate Head Quarters",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Starts a quarter of the width in and 8 down; the tap is on this label, not on the
            // bar, and it opens or closes row 3.
            Headoffice_layout.Children.Add(Head_office_name, new Point(w / 4, 8));
            Head_office_name.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { ImgControlPanelClick(); })
            });

            //Headoffice_expended_layout
            Headoffice_expended_layout = new AbsoluteLayout();
            Headoffice_expended_layout.BackgroundColor = Color.White;
            // The expanded layout starts as collapsed as its grid row.
            Headoffice_expended_layout.HeightRequest = h * 0.0001;
            Headoffice_expended_layout.WidthRequest = w;


            mainimage3 = new CachedImage
            {
                Source = ImageSource.FromResource("norroRex.Images.main3.PNG"),
                Aspect = Aspect.AspectFit,
                HeightRequest = h * 0.3275,
                WidthRequest = w,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };
            Headoffice_expended_layout.Children.Add(mainimage3, new Point(0, 0));




            //MiddleEast_layout
            MiddleEast_layout = new AbsoluteLayout();
            MiddleEast_layout.BackgroundColor = Color.FromRgb(0, 18, 54);


            middleEast_label = new Label
            {
                Text = "Middle East & Africa",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Sits 15 further right than the head-office label; tapping it toggles row 5 through
            // ImgControlPanelClick2.
            MiddleEast_layout.Children.Add(middleEast_label, new Point(w / 4 + 15, 8));
            middleEast_label.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { ImgControlPanelClick2(); })
            });



            // mainimage4 goes straight into grid row 5 rather than into a layout, so that row's
            // height alone decides whether it shows.
            mainimage4 = new CachedImage
            {
                Source = ImageSource.FromResource("norroRex.Images.main4.PNG"),
                Aspect = Aspect.AspectFit,
                HeightRequest = h * 0.3275,
                WidthRequest = w,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            //footer_layout
            footer_layout = new AbsoluteLayout();
            footer_layout.BackgroundColor = Color.FromRgb(0, 18, 54);
            footer_layout.HeightRequest = h * 0.03;
            footer_layout.WidthRequest = w;

            LBLeftCopyRights = new CustomLabel { WidthRequest = w / 3, HeightRequest = footer_layout.HeightRequest, TextColor = Color.White, FontSize = 11, Text = "  www.facilityapp.example", BackgroundColor = Settings.AppColor, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
            Point pLeftCopyRights = new Point(0, 0);
            footer_layout.Children.Add(LBLeftCopyRights, pLeftCopyRights);

            LBRightCopyRights = new CustomLabel { WidthRequest = w - w / 3, HeightRequest = footer_layout.HeightRequest, TextColor = Color.White, FontSize = 11, Text = "jalneTra™ © 2018. All rights reserved  ", BackgroundColor = Settings.AppColor, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End };
            // The right label takes the rest of the width and starts where the left one ends; with
            // w 1000 integer division makes the left 333 wide and the right 667, starting at 333.
            Point pRightCopyRights = new Point(LBLeftCopyRights.WidthRequest, 0);
            footer_layout.Children.Add(LBRightCopyRights, pRightCopyRights);


            // These row indexes are the ones the tap handlers resize: 1 is the picture block, 3
            // the head-office picture and 5 the Middle East picture.
            MainLayOut.Children.Add(background_layout, 0, 0);
            MainLayOut.Children.Add(white_layout, 0, 1);
            MainLayOut.Children.Add(Headoffice_layout, 0, 2);
            MainLayOut.Children.Add(Headoffice_expended_layout, 0, 3);
            MainLayOut.Children.Add(MiddleEast_layout, 0, 4);
            MainLayOut.Children.Add(mainimage4, 0, 5);
            MainLayOut.Children.Add(footer_layout, 0, 6);


            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { ImgBackClick(); })
            });
        }

        private void ImgBackClick()
        {
            // No row heights are reset here, so the page keeps whichever section was open.
            home.SendBackButtonPressed();
        }


        /// <summary>
        /// Toggles the Middle East picture in row 5. Opening with h 800 sets row 1 to 264, closes
        /// row 3 and sets row 5 to 264, so at most one section picture shows; mainimage2 is placed
        /// at the top of the shrunk block and the title text is cleared. Closing restores row 1 to
        /// 528, puts both block pictures back at their first positions and brings back the title.
        /// </summary>
        void ImgControlPanelClick2()
        {

            // Exact equality holds because the closed height is always computed the same way, h *
            // 0.0001, from the same h.
            if (MainLayOut.RowDefinitions[5].Height.Value == h * 0.0001)
            {
                MainLayOut.RowDefinitions[1].Height = h * 0.33;
                MainLayOut.RowDefinitions[3].Height = h * 0.0001;
                MainLayOut.RowDefinitions[5].Height = h * 0.33;

                white_layout.Children.Add(mainimage2, new Point(0, 0));

                Contactus.Text = "";
            }
            else
            {
                MainLayOut.RowDefinitions[1].Height =h * 0.66;
                MainLayOut.RowDefinitions[3].Height = h * 0.0001;
                MainLayOut.RowDefinitions[5].Height = h * 0.0001;
                white_layout.Children.Add(mainimage1, new Point(0, 0));
                white_layout.Children.Add(mainimage2, new Point(0, mainimage2.HeightRequest));

                Contactus.Text = "Contact Us";
            }
        }

        /// <summary>
        /// Same toggle for the head-office picture, keyed on row 3's height; opening also closes
        /// row 5.
        /// </summary>
        void ImgControlPanelClick()
        {

            if (MainLayOut.RowDefinitions[3].Height.Value == h * 0.0001)
            {
                MainLayOut.RowDefinitions[1].Height = h * 0.33;
                MainLayOut.RowDefinitions[3].Height = h * 0.33;
                MainLayOut.RowDefinitions[5].Height = h * 0.0001;

                white_layout.Children.Add(mainimage2, new Point(0, 0));

                Contactus.Text = "";
            }
            else
            {
                // Row 5 need not be set here: row 3 is open only when the last handler to run was
                // this method's open branch, and that branch set row 5 to the closed height.
                MainLayOut.RowDefinitions[1].Height = h * 0.66;
                MainLayOut.RowDefinitions[3].Height = h * 0.0001;
                white_layout.Children.Add(mainimage1, new Point(0, 0));
                white_layout.Children.Add(mainimage2, new Point(0, mainimage2.HeightRequest));

                Contactus.Text = "Contact Us";
            }
        }

    }
}
