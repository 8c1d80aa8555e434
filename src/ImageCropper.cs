/*
 * Shows a picked picture scaled into a square box of side w, with a translucent frame over its
 * largest centred square. On Crop it cuts that same square out of the full-size bytes and routes
 * the result by Type to the side menu's photo or to the asset form, then steps back through
 * HomePage. MediaFile must be set after construction, because its setter writes into controls the
 * constructor builds. It must also be set before Crop is tapped, because the crop reads the stored
 * file.
 */
using System;
using System.IO;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// Shows a picked picture with a square crop frame (the largest centred square). Crop cuts the
    /// square out and hands the bytes to the screen that asked, by Type: "UserImage" for the side
    /// menu's photo, "AssetImage" for the asset form; then goes back. Cancel goes back.
    /// </summary>
    public class ImageCropper
    {
        /// <summary>
        /// w is the side of the square picture box and the width of each row; the buttons sit w +
        /// 10 from the top so they clear the box.
        /// </summary>
        int w, h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        AbsoluteLayout MenuBar;
        private HomePage home;
        CustomLabel LBTop;
        CachedImage ImgPicture;
        BoxView BVFrame;
        Button BTCrop, BTCancel;
        CachedImage ImgBack;
        public string Type { get; set; }
        private MediaFile mediaFile;
        public MediaFile MediaFile
        {
            get { return mediaFile; }
            set
            {
                mediaFile = value;
                // MemoryStream.ToArray copies the whole buffer whatever its position, and the
                // lambda builds a fresh stream over those bytes each time the image source asks,
                // so a reload never meets an already-read stream.
                var bytes = value.Source.ToArray();
                ImgPicture.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
                // The picture is fitted into a w x w box; the frame is its shorter side, centred.
                var scale = Math.Min(w / (double)value.Width, w / (double)value.Height);
                // Example: w = 360 and a 1200 x 800 picture give scale = min(0.3, 0.45) = 0.3 and
                // side = 240, so the frame lands at (60, 60, 240, 240) over the 360 x 240 fitted
                // picture.
                var side = Math.Min(value.Width, value.Height) * scale;
                AbsoluteLayout.SetLayoutBounds(BVFrame, new Rectangle((w - side) / 2, (w - side) / 2, side, side));
            }
        }

        public ImageCropper(int w, int h, HomePage home)
        {
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = Color.Black };
            InitializeComponents();
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing = 0 };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());
            MainLayout.Children.Add(new ScrollView { Content = Container }, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref MenuBar);
        }

        private void InitializeComponents()
        {
            var top = 45;
            var topMenu = 23;
            MenuBar = new AbsoluteLayout { BackgroundColor = Settings.DarkColor, WidthRequest = w, HeightRequest = topMenu + 20 };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = topMenu + 20,
                TextColor = Color.White,
                FontSize = Settings.FontSize + 2,
                Text = "CROP PICTURE",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { home.SendBackButtonPressed(); }) });
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            ImgPicture = new CachedImage { Aspect = Aspect.AspectFit, WidthRequest = w, HeightRequest = w };
            Container.Children.Add(ImgPicture, new Point(0, 0));
            BVFrame = new BoxView { Color = Color.White, Opacity = 0.3 };
            Container.Children.Add(BVFrame, new Rectangle(0, 0, w, w));
            // Each button is w/2 - 1 wide and the second starts at w/2 + 1, leaving a 2-unit gap;
            // with w = 360 they span 0 to 179 and 181 to 360.
            BTCrop = new Button { WidthRequest = w / 2.0 - 1, HeightRequest = top, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = Settings.FontSize, Text = "Crop", FontAttributes = FontAttributes.Bold };
            BTCrop.Clicked += BTCrop_Clicked;
            Container.Children.Add(BTCrop, new Point(0, w + 10));
            BTCancel = new Button { WidthRequest = w / 2.0 - 1, HeightRequest = top, TextColor = Color.White, BackgroundColor = Color.Black, FontSize = Settings.FontSize, Text = "Cancel", FontAttributes = FontAttributes.Bold };
            BTCancel.Clicked += (s, e) => home.SendBackButtonPressed();
            Container.Children.Add(BTCancel, new Point(w / 2.0 + 1, w + 10));
        }

        private void BTCrop_Clicked(object sender, EventArgs e)
        {
            // The square is cut from the full-size image, not the on-screen copy: 1200 x 800 gives
            // side 800 and the rectangle (200, 0, 800, 800); integer division drops the half
            // pixel, so 1201 x 800 also starts at x = 200.
            var side = Math.Min(mediaFile.Width, mediaFile.Height);
            var square = new Rectangle((mediaFile.Width - side) / 2, (mediaFile.Height - side) / 2, side, side);
            var cropped = DependencyService.Get<IImageResizer>().CropImage(mediaFile.Source.ToArray(), square, side, side);
            // Type is matched exactly; any other value, null included, hands the bytes nowhere but
            // still goes back.
            if (Type == "UserImage")
            {
                Settings.controlPanel.ImgUser.Source = ImageSource.FromStream(() => new MemoryStream(cropped));
                Settings.controlPanel.IsImageSetted = true;
            }
            else if (Type == "AssetImage")
            {
                Settings.updateAsset.Picture = cropped;
            }
            // HomePage's back handling pops this screen when another sits under it on the page
            // stack, and otherwise hides the app.
            home.SendBackButtonPressed();
        }
    }
}
