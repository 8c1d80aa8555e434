/*
 * Builds a screen where the user attaches an ID or passport photo, fills in contact fields and
 * sends them as an update request. The constructor calls InitializeComponents to lay out every
 * control and wire its handlers. The photo labels lead through BTSelectPhoto_ClickedAsync to
 * AddPhoto, which fills StringImage and shows the picture. Send and Retry both reach
 * SendImagesAsync, which validates the form and uploads StringImage in 50000-character parts in
 * order, stopping at the first failed part. The IsReady flag blocks overlapping uploads, and the
 * ImgAddImage instance marks that no photo is attached yet.
 */
using System;
using Plugin.Media;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using AsNum.XFControls;
using System.Collections.Generic;
using Plugin.Media.Abstractions;

namespace norroRex
{
    /// <summary>
    /// A plain class rather than a page: the host shows MainLayout in a HomePage, and the screen
    /// uses that page for alerts and navigation.
    /// </summary>
    public class UpdateRequestScreen
    {
        public ScrollView Scroll = new ScrollView();
        /// <summary>
        /// Screen width and height from the constructor; every position in InitializeComponents is
        /// derived from them.
        /// </summary>
        int w, h;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        /// <summary>
        /// This one instance is the "no photo" marker: ImgSelectedPictureClick and SendImagesAsync
        /// compare ImgID.Source to it by reference, and ResetUserData assigns it back, so it must
        /// not be replaced by an equal new source.
        /// </summary>
        ImageSource ImgAddImage = ImageSource.FromResource("norroRex.Images.ID.png");
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;
        AbsoluteLayout MenuBar;
        CachedImage ImgBack;
        CustomLabel LBTop;
        CachedImage ImgID;
        CustomLabel LBInstruction;
        CustomLabel BTTakePhoto;
        CustomLabel BTSelectPhoto;
        Entry EUserName;
        Entry EPhone;
        Entry EEmail;
        Entry EAddress;
        Entry ERemarks;
        Button BTSave;
        Button BTCancel;
        /// <summary>
        /// Kept so the Send and Cancel buttons can be placed at a known point; AILoadingLocation
        /// serves RedrawAILoading the same way.
        /// </summary>
        Point BTSaveLocation;
        Point BTCancelLocation;
        ActivityIndicator AILoading;
        Point AILoadingLocation;
        /// <summary>
        /// True while no upload is running; SendImagesAsync clears it before the first part and
        /// sets it back on each exit path of the sending branch.
        /// </summary>
        bool IsReady = true;
        AbsoluteLayout ALUploadStatus;
        CustomLabel LBStatus;
        CustomLabel LBDetails;
        CustomLabel BTRetry;
        /// <summary>
        /// The compressed form of the attached photo made by AddPhoto; SendImagesAsync uploads this
        /// string, not the displayed image.
        /// </summary>
        public string StringImage = "";

        public UpdateRequestScreen(int w, int h, HomePage home)
        {
            // Sets the host page's background to black (CustomLabelColor).
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            // Must run before the grid is built, because the row height and the grid children read
            // LBTop and MenuBar, which it creates.
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing = 0 };
            // Row 0 is as tall as the title bar (labelHeight + 20 = 43), and row 1 takes the rest,
            // so MenuBar stays fixed while only Scroll moves.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
            Settings.SetFont(ref Container);
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }
        void InitializeComponents()
        {
            var FontSize = Settings.FontSize;
            var btnh = 45;
            // Leaves a 10-unit margin each side; with w = 360 the box width is 340.
            var BoxWidth = w - 20;

            var labelHeight = 23;
            MenuBar = new AbsoluteLayout { WidthRequest = w, HeightRequest = labelHeight + 20 };
            LBTop = new CustomLabel { WidthRequest = w, HeightRequest = labelHeight + 20, TextColor = Color.White, FontSize = FontSize + 2, Text = "Update Details Request", FontAttributes = FontAttributes.Bold, BackgroundColor = Settings.AppColor, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage { Aspect = Aspect.Fill, Source = ImageSource.FromResource("norroRex.Images.Back.png") };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            // y is a running vertical cursor: each control is added at the current y, and y then
            // grows by that control's height plus any gap.
            var y = (h - LBTop.HeightRequest - (7 * btnh + 5)) / 2;
            y = y > 20 ? y : 20;y = 10;
            LBInstruction = new CustomLabel { WidthRequest = BoxWidth, HeightRequest = Settings.CustomLabelheight, FontFamily = Settings.EnglishFontFamily, FontSize = Settings.FontSize, TextColor = Color.Black, Text = "Please attach your ID or Passport picture" };
            Container.Children.Add(LBInstruction, new Point(10, y));
            // Two half-width labels with a 5-unit gap: with BoxWidth 340 each is 167.5 wide, and
            // the second starts at 10 + 167.5 + 5 = 182.5.
            BTTakePhoto = new CustomLabel { WidthRequest = BoxWidth / 2 - 2.5, HeightRequest = btnh - 5, TextColor = Color.White, BackgroundColor = Settings.DarkColor, FontSize = FontSize, Margin = new Thickness(0, 0, 0, 0), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, Text = "Take Photo" };
            y += Settings.CustomLabelheight + 5;
            Container.Children.Add(BTTakePhoto, new Point(10, y));
            BTSelectPhoto = new CustomLabel { WidthRequest = BoxWidth / 2 - 2.5, HeightRequest = btnh - 5, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = FontSize, Margin = new Thickness(0, 0, 0, 0), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, Text = "Select Photo", FontAttributes = FontAttributes.Bold };
            Container.Children.Add(BTSelectPhoto, new Point(10 + BTSelectPhoto.WidthRequest + 5, y));
            // w is an int, so w / 3 truncates (400 gives 133); the image is centred, at x = (360 -
            // 120) / 2 = 120 for w = 360.
            ImgID = new CachedImage { WidthRequest = w / 3, HeightRequest = w / 3, Aspect = Aspect.Fill, Source = ImgAddImage };
            y += Settings.ButtonHeight;
            Container.Children.Add(ImgID, new Point((w - ImgID.WidthRequest) / 2, y));
            EUserName = new Entry { WidthRequest = BoxWidth, HeightRequest = btnh, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "First Name", BackgroundColor = Color.White };
            y += ImgID.HeightRequest + 15;
            Container.Children.Add(EUserName, new Point(10, y));
            EPhone = new Entry { WidthRequest = BoxWidth, HeightRequest = btnh, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "Mobile Number", Keyboard = Keyboard.Telephone, BackgroundColor = Color.White };
            y += btnh;
            Container.Children.Add(EPhone, new Point(10, y));
            EEmail = new Entry { WidthRequest = BoxWidth, HeightRequest = btnh, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "Email address", Keyboard = Keyboard.Email, BackgroundColor = Color.White };
            y += btnh;
            Container.Children.Add(EEmail, new Point(10, y));
            EAddress = new Entry { WidthRequest = BoxWidth, HeightRequest = btnh, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "Address", BackgroundColor = Color.White };
            y += btnh;
            Container.Children.Add(EAddress, new Point(10, y));
            ERemarks = new Entry { WidthRequest = BoxWidth, HeightRequest = btnh, TextColor = CustomLabelColor, FontSize = FontSize, Text = "", Placeholder = "Remarks", BackgroundColor = Color.White };
            y += btnh;
            Container.Children.Add(ERemarks, new Point(10, y));
            // Each button is BoxWidth / 2 - 1 wide, and Cancel starts 2 units after Send, so the
            // pair spans BoxWidth exactly (169 + 2 + 169 = 340).
            BTSave = new Button { WidthRequest = BoxWidth / 2 - 1, HeightRequest = btnh, TextColor = Color.White, FontAttributes = FontAttributes.Bold, BackgroundColor = Settings.AppColor, FontSize = FontSize, Text = "Send" };
            y += btnh + 5;
            BTSaveLocation = new Point(10, y);
            Container.Children.Add(BTSave, BTSaveLocation);
            BTCancel = new Button { WidthRequest = BoxWidth / 2 - 1, HeightRequest = btnh, TextColor = Color.White, BackgroundColor = CustomLabelColor, FontAttributes = FontAttributes.Bold, FontSize = FontSize, Text = "Cancel" };
            BTCancelLocation = new Point(10 + BTCancel.WidthRequest + 2, y);
            Container.Children.Add(BTCancel, BTCancelLocation);

            // Starts hidden and is shown only once validation passes in SendImagesAsync; it holds
            // the progress line, the sent/failed counts and the Retry label.
            ALUploadStatus = new AbsoluteLayout { WidthRequest = BoxWidth, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HeightRequest = 2 * Settings.CustomLabelheight, IsVisible = false };
            y += Settings.ButtonHeight + 5;
            Container.Children.Add(ALUploadStatus, new Point(10, y));
            LBStatus = new CustomLabel { WidthRequest = BoxWidth, HeightRequest = labelHeight, Text = "", TextColor = Color.Blue, FontSize = FontSize, VerticalTextAlignment = TextAlignment.Center };
            ALUploadStatus.Children.Add(LBStatus, new Point(0, 0));
            LBDetails = new CustomLabel { WidthRequest = BoxWidth, HeightRequest = labelHeight, Text = "", TextColor = Color.Black, FontSize = FontSize, VerticalTextAlignment = TextAlignment.Center };
            ALUploadStatus.Children.Add(LBDetails, new Point(0, Settings.CustomLabelheight));
            BTRetry = new CustomLabel { WidthRequest = 3 * Settings.CustomLabelheight + 2, HeightRequest = Settings.CustomLabelheight * 2, TextColor = Color.White, BackgroundColor = Settings.AppColor, FontSize = FontSize, Margin = new Thickness(0, 0, 0, 0), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, Text = "Retry" };
            // Right-aligns Retry in the status panel by subtracting its own width from the panel
            // width.
            ALUploadStatus.Children.Add(BTRetry, new Point(ALUploadStatus.WidthRequest - (3 * Settings.CustomLabelheight + 2), 0));
            BTRetry.IsVisible = false;
            // Pairs with Scroll_Scrolled so the activity indicator, a child of the scrolled
            // Container, stays at the same visible height.
            Scroll.Scrolled += Scroll_Scrolled;
            AILoading = new ActivityIndicator { Color = Color.Blue, IsRunning = false, WidthRequest=w };
            // Placed near mid-screen, allowing for the title bar and a further 60 units.
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest+ 60));
            Container.Children.Add(AILoading, AILoadingLocation);

            // Both photo labels share one handler, which tells them apart by the sender reference.
            BTTakePhoto.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BTSelectPhoto_ClickedAsync(BTTakePhoto);
                })
            });
            BTSelectPhoto.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BTSelectPhoto_ClickedAsync(BTSelectPhoto);
                })
            });
            ImgID.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgSelectedPictureClick(ImgID);
                })
            });
            BTSave.Clicked += BTSave_Clicked;
            BTCancel.Clicked += BTCancel_Clicked;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgBackClick();
                })
            });
            BTRetry.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BTRetryClickedAsync();
                })
            });
        }
        /// <summary>
        /// The sender decides the source: the Select Photo label picks from the gallery, any other
        /// sender takes a camera photo. Camera availability is checked only for the camera path.
        /// The media file is disposed when the method ends, so its bytes are copied into a
        /// MemoryStream first.
        /// </summary>
        async void BTSelectPhoto_ClickedAsync(object sender)
        {
            try
            {
                var button = (CustomLabel)sender;
                await CrossMedia.Current.Initialize();

                // Either no camera or no photo capture support stops the take-photo path with an
                // alert; picking from the gallery skips this check.
                if ((!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) && button != BTSelectPhoto)
                {
                    await home.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }
                // The camera photo is saved with CompressionQuality 20 under the given directory
                // and name.
                using var file = button == BTSelectPhoto ? await CrossMedia.Current.PickPhotoAsync() : await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    CompressionQuality = 20
                });
                // The media plugin returns null when the user cancels, which leaves the current
                // photo unchanged.
                if (file == null) return;
                MemoryStream ms1 = new MemoryStream();
                // CopyTo leaves ms1 positioned at its end; AddPhoto rewinds it before reading.
                using (var stream = file.GetStream()) stream.CopyTo(ms1);
                AddPhoto(ms1, file.Path);
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Opens the full-screen viewer only once a real photo replaces the placeholder; the
        /// reference check against ImgAddImage makes a tap on the placeholder do nothing.
        /// </summary>
        void ImgSelectedPictureClick(CachedImage Img)
        {
            if (Img.Source != ImgAddImage)
            {
                Settings.viewImageScreen.ImgViewedImageSource = Img.Source;
                Settings.viewImageScreen.ImageLink = "";
                // Swaps the host page content to the shared viewer's layout, with the tapped
                // image's source and an empty link.
                home.Content = Settings.viewImageScreen.MainLayout;
            }
        }
        public void AddPhoto(MemoryStream Source, string ImageLink)
        {
            try
            {
                // Rewinds the stream because the caller has just written to it, so CompressImage
                // can read from the start.
                Source.Position = 0;
                StringImage = Settings.CompressImage(Source);
                // ToArray returns the whole buffer whatever the Position, so the bytes are
                // complete even after CompressImage has read the stream.
                byte[] bytes = Source.ToArray();
                // The factory builds a new MemoryStream from the byte array each time, because the
                // image source may read its stream more than once and a stream that has already
                // been consumed would give no data. It is shown only once StringImage holds it.
                ImgID.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Offsets the indicator by the scroll amount so it stays in the same spot on screen while
        /// the form scrolls.
        /// </summary>
        void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Re-inserts the indicator at its original location, and only when it is already a child
        /// of Container.
        /// </summary>
        void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }
        }
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
        /// <summary>
        /// Pops Settings.PageStack and then refreshes the host, while the back image goes through
        /// SendBackButtonPressed instead.
        /// </summary>
        void BTCancel_Clicked(object sender, EventArgs e)
        {
            Settings.PageStack.Pop();
            home.RefreshContent();
        }
        /// <summary>
        /// Send goes through the Retry path, so both share the IsReady guard and both hide Retry
        /// before starting.
        /// </summary>
        async void BTSave_Clicked(object sender, EventArgs e)
        {
            BTRetryClickedAsync();
        }
        async void BTRetryClickedAsync()
        {
            if (IsReady)
            {
                BTRetry.IsVisible = false;
                await SendImagesAsync();
            }
        }
        /// <summary>
        /// Checks name, phone, email and then the photo, and the first failure sets
        /// Settings.Message and sends nothing. With all valid, it uploads StringImage part by part
        /// and stops at the first part that fails. Success shows an alert and goes back, while a
        /// failure shows Retry.
        /// </summary>
        async Task SendImagesAsync()
        {
            // The status panel is hidden on every attempt and shown again only when validation
            // passes.
            ALUploadStatus.IsVisible = false;
            bool ContinueSending = false;
            Settings.Message = "";
            if (EUserName.Text == "" || EUserName.Text == null)
            {
                Settings.Message = "Please enter your name.";
            }
            else if (EPhone.Text == "" || EPhone.Text == null)
            {
                Settings.Message = "Please enter your mobile number.";
            }
            else if (!Settings.IsValidEmail(EEmail.Text))
            {
                Settings.Message = "Please make sure that you entered your email correctly.";
            }
            else if (ImgID.Source == ImgAddImage)
            {
                Settings.Message = "Please attach your ID or passport picture";
            }
            else
            {
                ContinueSending = true;
                ALUploadStatus.IsVisible = true;
            }
            // IsReady is checked again here, as the method also reads it before calling in.
            if (ContinueSending && IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    Settings.Message = "";
                    try
                    {
                        int Sent = 0, Failed = 0, Total=1;
                        var Pic = StringImage;
                        // Rounds up so a short final part still gets its own request: 120000
                        // characters give Math.Ceiling(2.4) = 3 parts.
                        int Parts = (int)Math.Ceiling(Pic.Length / 50000d);
                        LBDetails.Text = "Sent : " + Sent.ToString() + "   Failed : " + Failed.ToString();

                        bool IsFailed = false;
                        for (int i = 0; i < Parts; i++)
                        {
                            var ImagePart = "";
                            // For the final short part Substring(start, 50000) throws, and the
                            // catch takes the remainder: with 120000 characters, part 2 gets
                            // characters 100000 to 119999. An exact multiple such as 100000 never
                            // reaches the catch.
                            try { ImagePart = Pic.Substring(i * 50000, 50000); }
                            catch { ImagePart = Pic.Substring(i * 50000); }
                            // Only the final part is flagged "true", along with its zero-based
                            // index.
                            bool IsLastPart = (i + 1) == Parts;
                            // The percentage counts parts started and is truncated: 3 parts show
                            // 0%, 33% and 66%, and the 100% line appears only after all parts
                            // succeed.
                            LBStatus.Text = "Uploading photos sending " + (Sent + 1).ToString() + " of " + Total.ToString() + "  " + ((int)(i / (double)Parts * 100)).ToString() + "% ";
                            var requestPart = new SendUpdateRequest { AppKey = Settings.AppKey, UserId = Settings.cash.user.UserId, UserName = EUserName.Text, ContactNo = EPhone.Text, Email = EEmail.Text, UserType = Settings.cash.user.UserType, Address = EAddress.Text, Remarks = ERemarks.Text, ImagePart = ImagePart, IsLastPart = IsLastPart ? "true" : "false", ImagePartIndex = i.ToString(), BaseDBName = Settings.cash.BaseDBName, DBName = Settings.cash.DBName, };
                            // Email, remarks, address and contact number ride only on the last
                            // part, while the user name and account fields go with every part.
                            if (!IsLastPart)
                            {
                                requestPart.Email = requestPart.Remarks =requestPart.Address = requestPart.ContactNo = "";
                            }
                            bool success = await Settings.UploadImagePartAsync(requestPart);
                            // The first failed part ends the loop, so later parts are not sent on
                            // this attempt, and a retry starts again from part 0.
                            if (!success) { Failed++; IsFailed = true; break; }
                        }
                        if (!IsFailed)
                        {
                            LBStatus.Text = "Uploading photos sending " + (Sent + 1).ToString() + " of " + Total.ToString() + "  100% ";
                            Sent++;
                        }
                        LBDetails.Text = "Sent : " + Sent.ToString() + "   Failed : " + Failed.ToString();
                        // A failed part shows Retry and frees IsReady so the user can send again.
                        if (Failed > 0)
                        {
                            BTRetry.IsVisible = true;
                            IsReady = true;
                            AILoading.IsRunning = false;
                            return;
                        }
                        // IsReady is restored before the alert is awaited, so the screen is usable
                        // again once the alert is closed.
                        IsReady = true;
                        AILoading.IsRunning = false;
                        await home.DisplayAlert("Potential", "Your request was sent successfully. once we process your request we will notify you soon", "Ok");
                        home.SendBackButtonPressed();
                        return;
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown while sending shows Retry as well; control then
                        // falls through to reset IsReady and stop the indicator.
                        BTRetry.IsVisible = true;
                        Settings.Message = "Please check your internet connection";
                    }
                }
                catch
                {
                    Settings.Message = "Please check your internet connection";
                }
                IsReady = true;
                AILoading.IsRunning = false;
            }
        }
        /// <summary>
        /// Reloads name, phone and email from the cached user, clears the other fields and the
        /// stored image string, and puts back the placeholder instance, so the photo check fails
        /// until a new photo is added.
        /// </summary>
        public void ResetUserData()
        {
            EUserName.Text = Settings.cash.user.UserName;
            EPhone.Text = Settings.cash.user.ContactNo;
            EEmail.Text = Settings.cash.user.Email;
            EAddress.Text = ERemarks.Text = StringImage = "";
            ImgID.Source = ImgAddImage;
        }
    }
}
