/*
 * Shows a splash layout with a centered image and a spinner, and meanwhile loads the saved Cash
 * state on a worker task and then builds every screen on the main thread. A 500 ms timer polls
 * until a minimum delay has passed and the screens exist, then swaps the home page content to the
 * login or main layout. After that it checks a store version number and offers to open the store
 * listing. The flag loadScreensCompleted and the counter are the shared state linking the timer to
 * the loading path.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using norroRex.Interfaces;
using Newtonsoft.Json;
using System.Threading;

namespace norroRex
{
    public class SplashScreen
    {
        /// <summary>
        /// Polls the splash state every 500 ms; it is disposed once navigation happens.
        /// </summary>
        Timer t;
        CachedImage img;
        int w, h;
        public AbsoluteLayout MainLayout;
        /// <summary>
        /// Counts timer ticks; starting at 1, the condition counter &gt; 4 first holds on the
        /// fourth tick, about two seconds after construction.
        /// </summary>
        int counter = 1;
        HomePage home;
        /// <summary>
        /// Set to true only after LoadScreens has assigned every screen, so the timer never
        /// navigates to a screen that is still null.
        /// </summary>
        bool loadScreensCompleted = false;

        Color MainColor = new Color(13 / 255.0, 22 / 255.0, 27 / 255.0);
        Color CustomLabelColor = new Color(116 / 255.0, 183 / 255.0, 26 / 255.0);

        public SplashScreen(int w, int h, HomePage home)
        {
            this.home = home;
            home.BackgroundColor = CustomLabelColor;
            this.w = w;
            this.h = h;
            MainLayout = new AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = h,
                BackgroundColor = Color.White
            };

            // Square image, 20 units narrower than the screen, leaving a 10-unit margin on each
            // side.
            img = new CachedImage()
            {
                WidthRequest = w - 20,
                HeightRequest = w - 20,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.1.png")
            };

            // The height is equal to the width, so WidthRequest centers the image vertically too.
            // For w=400 and h=800 the image is 380 wide and is placed at (10, 210).
            Point ImgPoint = new Point((w - img.WidthRequest) / 2, (h- img.WidthRequest) / 2);
            MainLayout.Children.Add(img, ImgPoint);

            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                Color = Color.Blue,
                IsRunning = true,
                WidthRequest = w
            };
            // The spinner spans the full width and sits 10 units above the vertical middle, over
            // the image.
            Point ActPoint = new Point(0, (h / 2) - 10);
            MainLayout.Children.Add(activityIndicator, ActPoint);

            // The Cash state is read off the UI thread. The screens are then built through
            // BeginInvokeOnMainThread because they create views, which belong on the main thread.
            var task = new Task(() =>
            {
                LoadCash();
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadScreens();
                });
            });
            task.Start();

            // The first tick comes after 500 ms and the next ones every 500 ms after that; the
            // state object is not used by TimerTick.
            t = new Timer(TimerTick, new object(), 500, 500);
            home.Content = MainLayout;
        }

        public void LoadScreens()
        {
            // The flag is cleared first so a repeated call hides the screens from the timer until
            // they are all rebuilt.
            loadScreensCompleted = false;
            Settings.logIn = new LogInScreen(w, h, home);
            Settings.mainPage = new MainPage(w, h, home);
            Settings.controlPanel = new ControlPanel(w, h, home);
            Settings.resetPassword = new ResetPassword(w, h, home);
            Settings.imageCropper = new ImageCropper(w, h, home);
            Settings.receiveCode = new ReceiveCode(w, h, home);
            Settings.sendCode = new SendCodeScreen(w, h, home);
            Settings.forgotPassword = new ForgotPassword(w, h, home);
            Settings.accountSettings = new AccountSettings(w, h, home);
            Settings.sendRequest = new SendRequestScreen(w, h, home);
            Settings.requestScreen = new RequestScreen(w, h, home);
            Settings.notificationScreen = new NotificationScreen(w, h, home);
            Settings.attachPhotosScreen = new AttachPhotosScreen(w, h, home);
            Settings.viewImageScreen = new ViewImageScreen(w, h, home);
            Settings.leaseAgreementsScreen = new LeaseAgreementsScreen(w, h, home);
            Settings.leaseRecieptScreen = new LeaseRecieptScreen(w, h, home);
            Settings.dashboardScreen = new DashboardScreen(w, h, home);
            Settings.rateEmployeeScreen = new RateEmployeeScreen(w, h, home);
            Settings.aboutUs = new AboutUs(w, h, home);
            Settings.contactUs = new ContactUs(w, h, home);
            Settings.signatureScreen = new SignatureScreen(w, h, home);
            Settings.assetScreen = new AssetScreen(w, h, home);
            Settings.updateAsset = new UpdateAsset(w, h, home);
            Settings.updateRequestScreen = new UpdateRequestScreen(w, h, home);
            Settings.employeesLocationScreen = new EmployeesLocationScreen(w, h, home);
            Settings.SPSaving = new SavingPopup(w, h, home);
            Settings.materialScreen = new MaterialScreen(w, h, home);
            Settings.updateMaterial = new UpdateMaterial(w, h, home);
            Settings.checkListScreen = new CheckListScreen(w, h, home);
            Settings.sendServiceRequestScreen = new SendServiceRequestScreen(w, h, home);
            Settings.workingHoursScreen = new WorkingHoursScreen(w, h, home);
            Settings.updateWorkingHours = new UpdateWorkingHours(w, h, home);
            Settings.FAQScreen = new FAQScreen(w, h, home);
            Settings.AboutScreen = new AboutScreen(w, h, home);
            Settings.RulesScreen = new RulesScreen(w, h, home);
            Settings.PRELetters = new PRELetters(w, h, home);
            Settings.SurveyScreen = new SurveyScreen(w, h, home);
            Settings.WebViewPage = new WebViewPage(w, h, home);
            loadScreensCompleted = true;
        }

        /// <summary>
        /// Fills Settings.cash from Cash.txt, falling back to a logged-out state when reading or
        /// parsing fails.
        /// </summary>
        public static void LoadCash()
        {
            try
            {
                string Cash = "";
                // Device.OnPlatform runs only the action for the current platform; the first two
                // read the file synchronously.
                Device.OnPlatform(() =>
                {
                    Cash = DependencyService.Get<ISaveAndLoad>().LoadText("Cash.txt");
                }, () =>
                {
                    Cash = DependencyService.Get<ISaveAndLoad>().LoadText("Cash.txt");
                },
                async () =>
                {
                    Cash = await DependencyService.Get<ISaveAndLoad>().LoadTextAsync("Cash.txt");
                });
                // A missing, empty or malformed file makes deserialization fail or return null; the
                // catch supplies a logged-out state for both.
                Settings.cash = JsonConvert.DeserializeObject<Cash>(Cash) ?? throw new JsonSerializationException("Cash.txt is empty");
            }
            catch
            {
                Settings.cash = new Cash()
                {
                    LoggedIn = false
                };
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so all the work is moved to the main thread, where counter
        /// and the screens are used.
        /// </summary>
        void TimerTick(object state)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                counter++;
                if (counter > 4 && loadScreensCompleted)
                {
                    // The timer is stopped before any await so later ticks do not repeat the
                    // navigation while app data loads.
                    t.Dispose();
                    if (!Settings.cash.LoggedIn)
                    {
                        home.Content = Settings.logIn.MainLayout;
                    }
                    else
                    {
                        // App data is loaded once, before the main page needs it; a value already
                        // present is reused.
                        if (Settings.AppData == null)
                        {
                            await Settings.LoadAppDataAsync();
                        }
                        // The user's role selects the image list shown on the main page.
                        Settings.mainPage.ResetImageListAsync(Settings.cash.user.UserRole);
                        home.Content = Settings.mainPage.MainLayout;
                    }
                    // Not awaited: the version check runs after the new page is already shown and
                    // does not delay it.
                    CheckCurrentVersionAsync();
                }
            });
        }

        async Task CheckCurrentVersionAsync()
        {
            // With no internet access the check is skipped silently.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                try
                {
                    // Both strings are parsed as System.Version, so a malformed or null value
                    // throws and is swallowed by the catch below.
                    Version version = new Version(await DependencyService.Get<IVersionChecker>().GetAppStoreAppVersion());
                    Version currentVersion = new Version(Xamarin.Essentials.VersionTracking.CurrentVersion);
                    // CompareTo is positive only when the store version is newer, for example 2.1
                    // compared with 2.0.
                    int difference = version.CompareTo(currentVersion);
                    if (difference > 0)
                    {
                        bool answer = await home.DisplayAlert("Update", "A new version of Northwind Properties is available on App Store. Do you want to update it now ?", "Yes", "No");
                        if (answer)
                        {
                            DependencyService.Get<IVersionChecker>().OpenAppOnAppStore();
                        }
                    }
                }
                catch (Exception)
                {
                }
        }
    }
}
