// The device stand-in: a console program standing in for the phone and for Xamarin.Forms' platform renderer,
// which can't be had here. It starts the app, prints its screen as text and reads a user's commands, one a line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AsNum.XFControls;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using norroRex.Interfaces;

namespace norroRex.Device
{
    public static class Program
    {
        public const int Width = 360, Height = 640;
        public const string EndOfScreen = "================================";
        public static bool Hidden;
        static MainThread main;
        static PlatformServices platform;
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static readonly ScreenText screen = new ScreenText();

        public static void Print(string line)
        {
            lock (screen) Console.WriteLine(line);
        }

        /// <summary>Does the host's part that Xamarin.Forms and the app need before App is created.</summary>
        public static void StartPlatform()
        {
            // Every thread formats with the invariant culture here, whereas a phone formats
            // numbers and dates by the user's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            main = new MainThread();
            SynchronizationContext.SetSynchronizationContext(main);
            platform = new PlatformServices(main);
            Xamarin.Forms.Device.PlatformServices = platform;
            Xamarin.Forms.Device.Info = new Screen();
            Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<ISaveAndLoad, SaveAndLoad>();
            DependencyService.Register<IMyToast, Toast>();
            DependencyService.Register<IImageResource, ImageResource>();
            DependencyService.Register<IImageResizer, ImageResizer>();
            DependencyService.Register<IAppHider, AppHider>();
            DependencyService.Register<IVersionChecker, VersionChecker>();
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            MessagingCenter.Subscribe<Page, AlertArguments>(screen, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
            // NORROREX_SERVICE is the address of the company's web service (the stand-in on this machine by default).
            Settings.BaseWebServiceUrl = Environment.GetEnvironmentVariable("NORROREX_SERVICE") ?? "http://127.0.0.1:5080/norroRexWebService.asmx";
        }

        public static void Main(string[] args)
        {
            StartPlatform();

            var app = new App(Width, Height);
            var home = (HomePage)app.MainPage;
            // A page whose platform is on sends its alerts at once.
            home.IsPlatformEnabled = true;
            Show(home);
            // The splash screen switches on a timer of its own: wait for it.
            var splash = home.Content;
            var stopwatch = Stopwatch.StartNew();
            while (home.Content == splash && stopwatch.ElapsedMilliseconds < 15000) Settle();
            Show(home);
            string line;
            while (!Hidden && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit") break;
                if (line == "") continue;
                if (Console.IsInputRedirected) Print("> " + line);
                try { Execute(home, line); }
                catch (Exception ex) { Print("error: " + ex.Message); }
                if (!Hidden) Show(home);
            }
            if (Hidden) Print("(the app went to the background)");
        }

        static void Show(HomePage home)
        {
            Settle();
            var popup = PopupPage.Stack.LastOrDefault();
            var text = screen.Print(home.Content, popup?.Content, alerts.FirstOrDefault());
            Print(text + EndOfScreen);
            if (!Console.IsInputRedirected) Console.Write("> ");
        }

        /// <summary>Lets the app's pending work finish: queued main-thread actions, due timers, HTTP replies.</summary>
        static void Settle()
        {
            var quiet = Stopwatch.StartNew();
            var total = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 300 && total.ElapsedMilliseconds < 60000)
            {
                bool busy = false;
                foreach (var popup in PopupPage.Stack) popup.IsPlatformEnabled = true;
                ScreenText.Realize(Settings.homePage.Content);
                if (PopupPage.Stack.Count > 0) ScreenText.Realize(PopupPage.Stack.Last().Content);
                while (main.RunOne()) busy = true;
                busy |= platform.RunDueTimers();
                // A handler that awaits the user's answer to an alert is not pending work.
                if (busy || main.Running > 0 && alerts.Count == 0 || HttpWatch.InFlight > 0) quiet.Restart();
                Thread.Sleep(5);
            }
        }

        static void Execute(HomePage home, string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Rest(int from) => string.Join(" ", line.Split(' ', from + 1, StringSplitOptions.RemoveEmptyEntries).Skip(from));
            object Target() => screen.Numbered[int.Parse(parts[1]) - 1];
            switch (parts[0])
            {
                case "tap":
                    Tap(Target());
                    break;
                case "type":
                    var text = parts.Length > 2 ? parts[2] : "";
                    switch (Target())
                    {
                        case InputView input when !input.IsEnabled: throw new InvalidOperationException("that field takes no typing");
                        // The whole text is set at once, so TextChanged fires a single time and no
                        // Completed event is raised, unlike typing on a phone keyboard and
                        // pressing return.
                        case InputView input: input.Text = text; break;
                        default: throw new InvalidOperationException("not a text field");
                    }
                    break;
                case "set":
                    switch (Target())
                    {
                        case DatePicker date: date.Date = DateTime.Parse(parts[2], CultureInfo.InvariantCulture); break;
                        case TimePicker time: time.Time = TimeSpan.Parse(parts[2], CultureInfo.InvariantCulture); break;
                        default: throw new InvalidOperationException("not a date or time picker");
                    }
                    break;
                case "draw":
                    var points = Rest(2).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
                        .Select(p => new Point(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture))).ToArray();
                    ((SignaturePadView)Target()).Draw(points);
                    break;
                case "back":
                    var popup = PopupPage.Stack.LastOrDefault();
                    if (popup == null) home.SendBackButtonPressed();
                    else if (!popup.SendBackButtonPressed()) home.Navigation.PopPopupAsync();
                    break;
                case "yes":
                case "no":
                case "ok":
                    if (alerts.Count == 0) throw new InvalidOperationException("no alert to answer");
                    var alert = alerts[0];
                    alerts.RemoveAt(0);
                    alert.SetResult(parts[0] == "yes");
                    break;
                case "picture":
                    Plugin.Media.CrossMedia.Current.NextPicture = Path.GetFullPath(Rest(1));
                    break;
                case "scan":
                    ZXing.Mobile.MobileBarcodeScanner.PointedAt = Rest(1);
                    break;
                case "position":
                    Plugin.Geolocator.CrossGeolocator.Current.Position = new Position(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
                    break;
                default:
                    throw new InvalidOperationException("commands: tap N, type N TEXT, set N VALUE, draw N x,y x,y ..., back, yes, no, ok, picture FILE, scan TEXT, position LAT LON, quit");
            }
        }

        static void Tap(object target)
        {
            switch (target)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case ListRow row:
                    row.List.NotifyRowTapped(row.Index, row.List.TemplatedItems[row.Index]);
                    break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    break;
                default:
                    throw new InvalidOperationException("that takes no tap");
            }
        }
    }
}
