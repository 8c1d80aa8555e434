/*
 * Builds a screen where the user takes or picks photos, or opens a signature screen, for a
 * request, then uploads them. Each image becomes a SelectImageView tile in a two-column grid
 * inside a scrolling AbsoluteLayout, and its place comes from its index in SelectedImageList. Save
 * and Retry both lead to SendImagesAsync. SendImagesAsync first posts the request update once,
 * then sends each image not yet uploaded in 50000-character parts, keeping Sent and Failed counts
 * across retries. IsReady is the shared flag that stops a second upload or a tile deletion while
 * one is running. ResetScreen clears tiles and counters after a fully successful send.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace norroRex
{
    public class AttachPhotosScreen
    {
        /// <summary>
        /// Holds Container, the absolute layout where the photo tiles sit; it fills the flexible
        /// middle row of MainLayout.
        /// </summary>
        public ScrollView Scroll = new ScrollView();
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        /// <summary>
        /// Order in this list fixes each tile's place: entry n goes to column n % 2 and row n / 2,
        /// so removing one entry means laying out the whole grid again.
        /// </summary>
        List<SelectImageView> SelectedImageList = new List<SelectImageView>();
        /// <summary>
        /// False while SendImagesAsync runs; this blocks a second upload from Save or Retry and
        /// blocks deleting tiles mid-upload.
        /// </summary>
        private bool IsReady = true;

        ImageSource ImgSourcePause = ImageSource.FromResource("norroRex.Images.pause.png");
        ImageSource ImgSourceResum = ImageSource.FromResource("norroRex.Images.Resum.png");
        ImageSource ImgSourceLoading = ImageSource.FromResource("norroRex.Images.Loading.png");
        ImageSource ImgSourceTrue = ImageSource.FromResource("norroRex.Images.true.png");
        ImageSource ImgSourceFailed = ImageSource.FromResource("norroRex.Images.Failed.png");
        ImageSource ImgSourceDelete = ImageSource.FromResource("norroRex.Images.delete.png");

        int w;
        int h;
        public Grid MainLayout;
        AbsoluteLayout Container;
        HomePage home;
        /// <summary>
        /// AddPhoto appends each taken or picked image stream here; the TaskImageList setter
        /// empties it.
        /// </summary>
        public List<Stream> StreamList = new List<Stream>();

        AbsoluteLayout MenuBar;
        CachedImage ImgBack;

        CustomLabel LBTop;

        AbsoluteLayout ALAttachPhoto;
        CustomLabel BTakePhoto;
        CustomLabel BTSelectPhoto;

        AbsoluteLayout ALUploadStatus;
        CustomLabel LBStatus;
        CustomLabel LBDetails;
        CustomLabel BTRetry;

        AbsoluteLayout ALSubmitButtons;
        CustomLabel BTContinue;
        CustomLabel BTCancel;

        ActivityIndicator AILoading;
        Point AILoadingLocation;
        int width;
        /// <summary>
        /// Set once the UpdateRequest call answers "true", so a retry skips that call and only
        /// resends images; ResetScreen clears it.
        /// </summary>
        public bool RequestUpdated;


        public Request request;
        /// <summary>
        /// Setting Request also rearranges the attach buttons by user type and ISSelect, so
        /// ISSelect must already hold its value, and the constructor must already have built
        /// MainLayout and the buttons.
        /// </summary>
        public Request Request
        {
            get
            {
                return request;
            }
            set
            {
                request = value;
                // Row 1 first drops to Settings.ButtonHeight; only the non-customer NonUpdated
                // branch makes it tall enough for two button rows again.
                MainLayout.RowDefinitions[1].Height = Settings.ButtonHeight;
                if (Settings.cash.user.UserType == "Customer")
                {
                    if (ISSelect == ReturnStatus.NonUpdated)
                    {
                        // TranslateTo animates over 250 ms as an offset from the place the button
                        // got in ALAttachPhoto, so (0, 0) puts it back in its layout position.
                        BTakePhoto.TranslateTo(0, 0, 250);
                        BTSelectPhoto.IsVisible = true;
                        BTCustomerSignature.IsVisible = false;
                    }
                    else
                    {
                        BTSelectPhoto.IsVisible = false;
                        BTCustomerSignature.IsVisible = false;
                        // Centres Take Photo: with w = 400 the button is 187.5 wide at x = 10, and
                        // the shift (400 - 207.5) / 2 = 96.25 puts it at 106.25, which is (400 -
                        // 187.5) / 2.
                        BTakePhoto.TranslateTo((w - (20 + BTakePhoto.WidthRequest)) / 2, 0, 250);
                    }
                }
                else
                {
                    if(ISSelect== ReturnStatus.NonUpdated)
                    {
                        BTSelectPhoto.IsVisible = true;
                        BTCustomerSignature.IsVisible = true;
                        BTakePhoto.TranslateTo(0, 0, 250);
                        // Moves the signature button from the right column into a second row: down
                        // by its height 40 plus 5, and left by 96.25 when w = 400, from 202.5 to
                        // 106.25, centred under the first row.
                        BTCustomerSignature.TranslateTo(-(w - (20 + BTakePhoto.WidthRequest)) / 2, BTCustomerSignature.HeightRequest + 5, 250);
                        // Two button rows need RowHeight * 2 + 5 = 95.
                        MainLayout.RowDefinitions[1].Height = ALAttachPhoto.HeightRequest;
                    }
                    else
                    {
                        BTSelectPhoto.IsVisible = false;
                        BTCustomerSignature.IsVisible = true;
                        BTCustomerSignature.TranslateTo(0, 0, 250);
                        BTakePhoto.TranslateTo(0, 0, 250);
                    }
                }
            }
        }
        TaskImage[] taskImageList;
        /// <summary>
        /// Shows images the request already has as finished tiles. The tick icon, IsUploaded = true
        /// and an empty StringImage mean the upload loop skips them and ImgDeleteClickAsync will
        /// not remove them.
        /// </summary>
        public TaskImage[] TaskImageList
        {
            get
            {
                return taskImageList;
            }
            set
            {
                taskImageList = value;
                StreamList.Clear();
                // Tile side is half the content width less the 5-unit gap; width is an int, so
                // with width 380 this gives 375 / 2 = 187.
                Settings.SelectImageViewHeight = (width - 5) / 2;
                Settings.SelectImageViewWidth = (width - 5) / 2;
                for (int i = 0; i < value.Length; i++)
                {
                    SelectImageView selectImageView = new SelectImageView();
                    selectImageView.StringImage = "";
                    selectImageView.ImgSelectedPicture.Source = value[i].ImagePath;
                    selectImageView.ImageLink = value[i].ImagePath;
                    selectImageView.IsUploaded = true;
                    selectImageView.ImgDelete.Source = ImgSourceTrue;
                    SelectedImageList.Add(selectImageView);
                    selectImageView.ImgDelete.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () => await ImgDeleteClickAsync(selectImageView))
                    });
                    selectImageView.ImgSelectedPicture.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() => ImgSelectedPictureClick(selectImageView))
                    });

                    // The index in the given array picks the cell: i = 3 gives x = 1, y = 1, so
                    // left = 10 + 187 + 5 = 202 and top = 187 + 5 = 192.
                    int x = (i) % 2;
                    int y = (i) / 2;
                    double left = 10 + x * Settings.SelectImageViewWidth + x * 5;
                    double top = y * (Settings.SelectImageViewWidth + 5d);
                    Container.Children.Add(SelectedImageList[i].View, new Point(left, top));
                }

            }
        }
        /// <summary>
        /// Compared with ReturnStatus.NonUpdated in the Request setter; any other value hides
        /// Select Photo.
        /// </summary>
        public ReturnStatus ISSelect { get; set; }
        /// <summary>
        /// When true, a fully successful send drops this request from
        /// Settings.requestScreen.RequestList and goes back; ResetScreen sets it to false.
        /// </summary>
        public bool RemoveTheRequest
        {
            get;set;

        }
        public CustomLabel BTCustomerSignature;

        /// <summary>
        /// w and h give the screen size. The grid row indices set here are used later: 0 menu bar,
        /// 1 attach buttons, 2 scrolling tiles, 3 upload status, 4 Previous and Save.
        /// </summary>
        public AttachPhotosScreen(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };
            // Must run before the rows are defined, as the row heights read HeightRequest from
            // controls built here.
            InitializeComponents();
            Scroll.Content = Container;
            MainLayout = new Grid { BackgroundColor = Settings.MainColor, RowSpacing = 10 };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALAttachPhoto.HeightRequest });
            // A RowDefinition with no Height is star-sized, so the tile area takes the space the
            // fixed rows leave.
            MainLayout.RowDefinitions.Add(new RowDefinition { });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALUploadStatus.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALSubmitButtons.HeightRequest });

            // Arguments after the view are column and row.
            MainLayout.Children.Add(Scroll, 0, 2);
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(ALAttachPhoto, 0, 1);
            MainLayout.Children.Add(ALUploadStatus, 0, 3);
            MainLayout.Children.Add(ALSubmitButtons, 0, 4);
            Settings.SetFont(ref Container);
            Settings.SetFont(ref ALAttachPhoto);
            Settings.SetFont(ref ALUploadStatus);
            Settings.SetFont(ref ALSubmitButtons);
            LBTop.FontFamily = Settings.EnglishFontFamily;
        }
        void InitializeComponents()
        {
            double FontSize = Settings.FontSize;
            int RowHeight = 45;
            // Leaves a 10-unit margin on each side; two buttons of width / 2 - 2.5 with a 5 gap
            // fill it exactly. With w = 400 they are 187.5 wide at x = 10 and x = 202.5, ending at
            // 390.
            width = w - 20;
            int labelHeight = 23;
            MenuBar = new AbsoluteLayout { WidthRequest = w, HeightRequest = labelHeight + 20 };
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = labelHeight + 20,
                TextColor = Color.White,
                FontSize = FontSize + 2,
                Text = "",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            double top = (h - LBTop.HeightRequest - (7 * RowHeight + 5)) / 2;
            top = top > 20 ? top : 20;
            ALAttachPhoto = new AbsoluteLayout { WidthRequest = w, HeightRequest = RowHeight * 2 + 5 };
            BTakePhoto = new CustomLabel
            {
                WidthRequest = width / 2 - (2.5),
                HeightRequest = RowHeight - 5,
                TextColor = Color.White,
                BackgroundColor = Settings.DarkColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Take Photo"
            };
            ALAttachPhoto.Children.Add(BTakePhoto, new Point(10, 0));
            StartLocation = new Point(10, 0);

            MiddleLocation = new Point((w - BTakePhoto.WidthRequest) / 2, 0);

            BTSelectPhoto = new CustomLabel
            {
                WidthRequest = width / 2 - (2.5),
                HeightRequest = RowHeight - 5,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Select Photo",
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
                
            };
            // The second column starts after the left margin, one button width and the 5 gap.
            ALAttachPhoto.Children.Add(BTSelectPhoto, new Point(10 + BTSelectPhoto.WidthRequest + 5, 0));

            BTCustomerSignature = new CustomLabel
            {
                WidthRequest = width / 2 - (2.5),
                HeightRequest = RowHeight - 5,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Add Signature",
                FontAttributes = FontAttributes.Bold
            };
            ALAttachPhoto.Children.Add(BTCustomerSignature, new Point(10 + BTCustomerSignature.WidthRequest + 5, 0));


            //Status
            ALUploadStatus = new AbsoluteLayout { WidthRequest = width,VerticalOptions = LayoutOptions.Center,HorizontalOptions = LayoutOptions.Center, HeightRequest = 2 * Settings.CustomLabelheight };

            LBStatus = new CustomLabel
            {
                WidthRequest = width,
                HeightRequest = labelHeight,
                Text = "",
                TextColor = Color.Blue,
                FontSize = FontSize,
                VerticalTextAlignment = TextAlignment.Center,
            };
            ALUploadStatus.Children.Add(LBStatus, new Point(0, 0));
            LBDetails = new CustomLabel
            {
                WidthRequest = width,
                HeightRequest = labelHeight,
                Text = "",
                TextColor = Color.Black,
                FontSize = FontSize,
                VerticalTextAlignment = TextAlignment.Center,
            };
            ALUploadStatus.Children.Add(LBDetails, new Point(0, Settings.CustomLabelheight));


            BTRetry = new CustomLabel
            {
                WidthRequest = 3 * Settings.CustomLabelheight + 2,
                HeightRequest = 2 * Settings.CustomLabelheight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "Retry"
            };

            // Right-aligned in the status area, over the end of the status line; it stays hidden
            // until an upload fails or a send throws.
            ALUploadStatus.Children.Add(BTRetry, new Point(ALUploadStatus.WidthRequest- (3 * Settings.CustomLabelheight + 2), 0));
            BTRetry.IsVisible = false;



            ALSubmitButtons = new AbsoluteLayout { WidthRequest = w, HeightRequest = RowHeight };
            BTCancel = new CustomLabel
            {
                WidthRequest = width / 2 - (2.5),
                HeightRequest = RowHeight - 5,
                TextColor = Color.White,
                BackgroundColor = Settings.DarkColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Previous",
                FontAttributes = FontAttributes.Bold
            };
            Point pointCancel = new Point(10, 0);
            ALSubmitButtons.Children.Add(BTCancel, pointCancel);

            BTContinue = new CustomLabel
            {
                WidthRequest = width / 2 - (2.5),
                HeightRequest = RowHeight - 5,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = FontSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Save",
                FontAttributes = FontAttributes.Bold
            };
            Point pointContinue = new Point(10 + BTCancel.WidthRequest + 5, 0);
            ALSubmitButtons.Children.Add(BTContinue, pointContinue);

            Scroll.Scrolled += Scroll_Scrolled;

            // The indicator lives inside Container, so it scrolls with the tiles; Scroll_Scrolled
            // offsets it, and every Children.Clear on Container must add it back.
            AILoading = new ActivityIndicator() { Color = Color.Blue, WidthRequest = w, IsRunning = false };
            AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
            Container.Children.Add(AILoading, AILoadingLocation);

            BTContinue.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => BTContinue_Clicked())
            });
            BTCancel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => BTCancel_Clicked())
            });
            BTCustomerSignature.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => BTCustomerSignature_Clicked())
            });
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ImgBackClick())
            });

            // Both buttons share one handler; the label passed in tells camera from gallery.
            BTakePhoto.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => BTSelectPhoto_ClickedAsync(BTakePhoto))
            });
            BTSelectPhoto.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => BTSelectPhoto_ClickedAsync(BTSelectPhoto))
            });
            BTRetry.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await BTRetryClickedAsync())
            });
        }

        /// <summary>
        /// Empties the signature pad before showing the signature screen in place of this one.
        /// </summary>
        private void BTCustomerSignature_Clicked()
        {
            Settings.signatureScreen.SPVCustomerSignature.Clear();
            home.Content = Settings.signatureScreen.MainLayout;
        }

        /// <summary>
        /// Save and Retry both come here. Failed restarts at 0, so the counter shows only this
        /// attempt's failures, while Sent keeps counting.
        /// </summary>
        async Task BTRetryClickedAsync()
        {
            if (IsReady)
            {
                Failed = 0;
                BTRetry.IsVisible = false;
                await SendImagesAsync();
            }
        }
        async Task ImgCancelClickedAsync()
        {
            if (await home.DisplayAlert("Potential", "Are you sure you want to cancel process?", "Yes", "No"))
            {
                BTRetry.IsVisible = true;
            }
        }
        /// <summary>
        /// The camera check only stops Take Photo; Select Photo still opens the picker. A null file
        /// means the user backed out, and nothing is added.
        /// </summary>
        async void BTSelectPhoto_ClickedAsync(object sender)
        {
            try
            {
                CustomLabel button = (CustomLabel)sender;

                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    if (button != BTSelectPhoto)
                    {
                        await home.DisplayAlert("No Camera", ":( No camera available.", "OK");
                        return;
                    }
                }

                Plugin.Media.Abstractions.MediaFile file;
                if (button == BTSelectPhoto)
                {
                    file = await CrossMedia.Current.PickPhotoAsync();
                }
                else
                {
                    // The captured photo is saved at compression quality 20 before it is read.
                    file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                    {
                        Directory = "Sample",
                        Name = "test.jpg"
                        ,
                        CompressionQuality = 20
                    });
                }

                if (file == null) return;
              
                MemoryStream ms = new MemoryStream();
                
                // Copying into a MemoryStream keeps the image data after file.Dispose.
                using (var stream = file.GetStream()) stream.CopyTo(ms);
                AddPhoto(ms, file.Path, false);
                file.Dispose();
            }
            catch(Exception)
            {

            }
        }
        /// <summary>
        /// Adds one image tile. Source is rewound so CompressImage reads from the start, and that
        /// result is the string later uploaded. The display source builds a new MemoryStream over a
        /// byte copy on each call, so redrawing never moves Source's position.
        /// </summary>
        public void AddPhoto(MemoryStream Source, string ImageLink,bool IsSignature)
        {
            try
            {
                StreamList.Add(Source);
                Settings.SelectImageViewHeight = (width - 5) / 2;
                Settings.SelectImageViewWidth = (width - 5) / 2;
                Source.Position = 0;
                SelectImageView selectImageView = new SelectImageView() {
                    StringImage = Settings.CompressImage(Source),
                    IsSignature = IsSignature
                };
                Source.Position = 0;
                var ImgBytes = Source.ToArray();
                selectImageView.ImgSelectedPicture.Source = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(ImgBytes);
                });
                Source.Position = 0;
                SelectedImageList.Add(selectImageView);
               selectImageView.ImgDelete.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await ImgDeleteClickAsync(selectImageView))
                });
                selectImageView.ImgSelectedPicture.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => ImgSelectedPictureClick(selectImageView))
                });
                // The new tile takes index Count - 1: a fifth image has index 4, giving column 0,
                // row 2, left 10, top 2 * 192 = 384.
                int x = (SelectedImageList.Count -1) % 2;
                int y = (SelectedImageList.Count - 1) / 2;
                double left = 10 + x * Settings.SelectImageViewWidth + x * 5;
                double top = y * (Settings.SelectImageViewWidth + 5d);
                selectImageView.ImageLink = ImageLink;
                Container.Children.Add(selectImageView.View, new Point(left, top));
                // Scrolls to the row of the new tile; the call is not awaited.
                Scroll.ScrollToAsync(0, top, true);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Opens the shared viewer on this tile's image source with an empty ImageLink.
        /// </summary>
        void ImgSelectedPictureClick(SelectImageView selectImageView)
        {
            Settings.viewImageScreen.ImgViewedImageSource = selectImageView.ImgSelectedPicture.Source;
            Settings.viewImageScreen.ImageLink = "";
            home.Content = Settings.viewImageScreen.MainLayout;
        }
        /// <summary>
        /// Only tiles not yet uploaded, and only while no upload runs, are removed; otherwise a
        /// "Yes" changes nothing. The rest are placed again because positions come from list
        /// indices.
        /// </summary>
        async Task ImgDeleteClickAsync(SelectImageView selectImageView)
        {
            if (await home.DisplayAlert("Potential", "Do you want to remove this picture?", "Yes", "No"))
            {
                if (!selectImageView.IsUploaded && IsReady)
                {
                    SelectedImageList.Remove(selectImageView);
                    // Clearing Container also removes the loading indicator, which was added to
                    // the same layout, so it is added back after the tiles.
                    Container.Children.Clear();
                    for (int i = 0; i < SelectedImageList.Count; i++)
                    {
                        int x = (i) % 2;
                        int y = (i) / 2;
                        double left = 10 + x * Settings.SelectImageViewWidth + x * 5;
                        double top = y * (Settings.SelectImageViewWidth + 5d);
                        Container.Children.Add(SelectedImageList[i].View, new Point(left, top));
                    }
                    Container.Children.Add(AILoading, AILoadingLocation);
                }
            }
        }
        /// <summary>
        /// The indicator is inside the scrolled content, so shifting it by ScrollY keeps it at the
        /// same visible height.
        /// </summary>
        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            AILoading.TranslationY = e.ScrollY;
        }
        /// <summary>
        /// Removing and re-adding puts the indicator last among Container's children, at its first
        /// point, so it draws above tiles added after it; nothing happens if it is not present.
        /// </summary>
        void RedrawAILoading()
        {
            if (Container.Children.Contains(AILoading))
            {
                Container.Children.Remove(AILoading);
                Container.Children.Add(AILoading, AILoadingLocation);
            }

        }
        /// <summary>
        /// Back arrow and Previous both act as the device back button.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }
        void BTCancel_Clicked()
        {
            home.SendBackButtonPressed();
        }
        /// <summary>
        /// Save takes the same guarded path as Retry.
        /// </summary>
        async void BTContinue_Clicked()
        {
            await BTRetryClickedAsync();
        }
        /// <summary>
        /// Runs only when IsReady; order matters: the request update goes first, and the images are
        /// sent only if it did not throw.
        /// </summary>
        async Task SendImagesAsync()
        {
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                // Total is taken before the loop: the images already sent plus those not yet
                // uploaded when Save or Retry was pressed, as Sent counts on across retries.
                Total = Sent + CountTotal();
                Settings.Message = "";
                try
                {
                    // Stops with a message and sends nothing when no unsent photo exists
                    // (signatures excluded), the request is not yet updated, the first setting's
                    // Value is "1" and the user's Exp3 is not "Supervisor".
                    if (CountTotalImages() < 1 && !RequestUpdated && Settings.settingData != null && Settings.settingData.SettingList != null && Settings.settingData.SettingList.Length != 0 && Settings.settingData.SettingList[0].Value == "1" && Settings.cash.user.Exp3 != "Supervisor")
                    {
                        Settings.Message = "Please add at least 1 picture";
                    }
                    else
                    {
                        if (!RequestUpdated)
                        {
                            // The request fields go as one form field, "Content", holding the
                            // UpdateRequest serialised to JSON.
                            var content = new FormUrlEncodedContent(new[]
                                        {
                                new KeyValuePair<string, string>("Content", JsonConvert.SerializeObject(new UpdateRequest
                                {
                                    CompanyId = Settings.cash.user.CompanyId,
                                    Technicians=Request.Technicians,
                                    Status = Request.Status,
                                    Remarks = Request.Remarks,
                                    RecordId = Request.TaskRecordId,
                                    AssetName = Request.AssetName,
                                    AssetNo = Request.AssetNo,
                                    CustomerNo = Request.CustomerNo,
                                    UserName = Settings.cash.user.UserName,
                                    RequestNo = Request.RequestNo,
                                    AppKey = Settings.AppKey,
                                    BaseDBName=Settings.cash.BaseDBName,
                                    DBName=Settings.cash.DBName
                                }))
                            });
                            var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/UpdateRequest"), content);
                            // A non-success status throws here; the catch below shows Retry and
                            // the connection message.
                            response.EnsureSuccessStatusCode();
                            // The reply goes through Settings.GetJson before the comparisons; a
                            // reply other than "true" or "false" leaves RequestUpdated false but
                            // still goes on to the uploads, so the next retry posts the update
                            // again.
                            string contentResult = Settings.GetJson(await response.Content.ReadAsStringAsync());
                            Settings.Message = "";
                            // A "false" reply is turned into an exception so the outer catch shows
                            // Retry. The outer catch keeps this message and shows the connection
                            // message only when no other was set.
                            if (contentResult == "false")
                            {
                                Settings.Message = "An error occured please try again later";
                                throw new Exception(contentResult);
                            }
                            else if (contentResult == "true")
                            {
                                RequestUpdated = true;
                            }

                        }
                        // The status row opens only when there is something to count.
                        if (Total != 0)
                        {
                            MainLayout.RowDefinitions[3].Height = ALUploadStatus.HeightRequest;
                        }
                        for (int j = 0; j < SelectedImageList.Count; j++)
                        {
                            if (!SelectedImageList[j].IsUploaded)
                            {
                                SelectedImageList[j].ImgDelete.Source = ImgSourceLoading;
                                string Pic = SelectedImageList[j].StringImage;
                                string PicType = SelectedImageList[j].IsSignature ?"Signature":"Photo";
                                // Parts of 50000 characters, rounded up: a 120000-character string
                                // gives 3 parts.
                                int Parts = (int)Math.Ceiling((double)Pic.Length / 50000);

                                LBDetails.Text = "Sent : " + Sent.ToString() + "   Failed : " + Failed.ToString();
                                bool IsFailed = false;
                                for (int i = 0; i < Parts; i++)
                                {
                                    bool IsLast;
                                    string ImagePart = "";
                                    try
                                    {
                                        // For 120000 characters, part 2 asks for 50000 from
                                        // 100000, which throws; the catch takes the 20000 left. An
                                        // exact multiple never reaches the catch.
                                        ImagePart = Pic.Substring(i * 50000, 50000);
                                    }
                                    catch
                                    {
                                        ImagePart = Pic.Substring(i * 50000);
                                    }
                                    IsLast = i + 1 == Parts;
                                    // Sent + 1 is the number of the image in progress; the percent
                                    // counts finished parts: i = 1 of 3 shows 33%.
                                    LBStatus.Text = ("Uploading photos sending " + (Sent + 1) + " of " + Total + "  " + (int)(((double)i / Parts) * 100) + "% ");
                                    

                                    // Each part carries its index and an IsLast flag. The first
                                    // failed part stops the rest of that image, adds one to Failed
                                    // and leaves IsUploaded false so Retry resends the whole
                                    // image.
                                    if (!await Settings.UploadImagePartAsync(Request.RequestNo, Request.TaskRecordId, i, IsLast, ImagePart, Request.Status, PicType))
                                    {
                                        Failed++;
                                        IsFailed = true;
                                        break;
                                    }
                                }
                                if (!IsFailed)
                                {
                                    LBStatus.Text = ("Uploading photos sending " + (Sent + 1) + " of " + Total + "  100% ");
                                    SelectedImageList[j].ImgDelete.Source = ImgSourceTrue;
                                    SelectedImageList[j].IsUploaded = true;
                                    Sent++;
                                }
                                else
                                {
                                    SelectedImageList[j].ImgDelete.Source = ImgSourceFailed;
                                    SelectedImageList[j].IsUploaded = false;
                                }
                            }
                        }
                        
                        LBDetails.Text = "Sent : " + Sent.ToString() + "   Failed : " + Failed.ToString();
                        // Any failure keeps the user here with Retry shown; only a run with no
                        // failures shows the success alert and leaves.
                        if (Failed > 0)
                        {
                            BTRetry.IsVisible = true;
                        }
                        else
                        {
                            await home.DisplayAlert("Potential", "Data was sent successfully", "Ok");
                            if (!RemoveTheRequest)
                                home.Content = Settings.mainPage.MainLayout;
                            else
                            {
                                List<Request> requestlist = new List<Request>();
                                // Keeps every request whose TaskRecordId differs from this one.
                                for (int i = 0; i < Settings.requestScreen.RequestList.Count; i++)
                                {
                                    if (Settings.requestScreen.RequestList[i].TaskRecordId != Request.TaskRecordId)
                                        requestlist.Add(Settings.requestScreen.RequestList[i]);
                                }
                                Settings.requestScreen.RequestList = requestlist;
                                    // Pops the page stack, then acts as a back press.
                                    Settings.PageStack.Pop();
                                
                                    ImgBackClick();
                            }
                                // Runs after both ways of leaving, clearing tiles and counters.
                                ResetScreen();

                        }
                    };
                }
                catch (Exception)
                {
                    // Keeps a message set earlier, such as the "false" reply one, and shows the
                    // connection message only when none was set.
                    BTRetry.IsVisible = true;
                    if (Settings.Message == "")
                        Settings.Message = "Please check your internet connection";
                }
                // Reached after success, failure or a caught exception, so Save, Retry and
                // deleting work again.
                IsReady = true;
                AILoading.IsRunning = false;
            }
        }
        /// <summary>
        /// Total is the "of" figure in the progress text; Sent and Failed carry across retries
        /// until ResetScreen.
        /// </summary>
        int Total = 0;
        int Sent = 0;
        int Failed = 0;
        Point MiddleLocation;
        Point StartLocation;

        /// <summary>
        /// Counts unsent tiles, signatures included; this sets Total. CountTotalImages below leaves
        /// out signatures and is used only for the at-least-one-picture rule.
        /// </summary>
        int CountTotal()
        {
            int count = 0;
            for (int i = 0; i < SelectedImageList.Count; i++)
            {
                if (!SelectedImageList[i].IsUploaded)
                    count++;
            }
            return count;
        }
        int CountTotalImages()
        {
            int count = 0;
            for (int i = 0; i < SelectedImageList.Count; i++)
            {
                if ((!SelectedImageList[i].IsUploaded)&&(!SelectedImageList[i].IsSignature))
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Hides the status row by setting its height to 0, removes all tiles and adds the
        /// indicator back. Total is left as is, since the next send computes it again.
        /// </summary>
        public void ResetScreen()
        {
            RemoveTheRequest = false;
            RequestUpdated = false;
            Sent = 0;
            Failed = 0;
            MainLayout.RowDefinitions[3].Height = 0;
            Container.Children.Clear();
            Container.Children.Add(AILoading, AILoadingLocation);
            SelectedImageList.Clear();
        }
    }
}
