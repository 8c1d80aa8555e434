// Stand-in for the phone's Xamarin.Forms platform, which can't be had here: one main-thread queue that
// async continuations return to, timers, named font sizes, system resources, and OpenUri printed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace norroRex.Device
{
    /// <summary>The main thread's queue; async void handlers running are counted as pending work.</summary>
    public class MainThread : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public readonly int ThreadId = Environment.CurrentManagedThreadId;
        public int Running;

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId) d(state);
            else { var done = new ManualResetEventSlim(); Post(s => { d(s); done.Set(); }, state); done.Wait(); }
        }
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref Running);
        public override void OperationCompleted() => Interlocked.Decrement(ref Running);

        public bool RunOne()
        {
            if (!queue.TryDequeue(out var item)) return false;
            // An exception that would end the app on a phone is printed, and the phone goes on.
            try { item.Item1(item.Item2); }
            catch (Exception ex) { Program.Print("error: " + ex.GetBaseException().Message); }
            return true;
        }
        public bool IsEmpty => queue.IsEmpty;
    }

    class StoppedTicker : Ticker
    {
        // Animations finish at once when the system ticker is off.
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class Screen : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Program.Width, Program.Height);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    /// <summary>The app's private storage (Xamarin.Forms keeps its image cache there): a folder under the temp folder.</summary>
    class Storage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "norroRex-storage");
        static string Full(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class PlatformServices : IPlatformServices
    {
        readonly MainThread main;
        readonly List<(DateTime due, TimeSpan interval, Func<bool> callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        public PlatformServices(MainThread main) { this.main = main; }

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != main.ThreadId;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        /// <summary>
        /// Always Light here, whereas on a phone it follows the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);
        public Ticker CreateTicker() => new StoppedTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: case NamedSize.Header: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();
        public void OpenUriAction(Uri uri) => Program.Print("open: " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Timers here fire only when the console loop calls RunDueTimers, not on their own,
            // unlike a phone where the system runs them on schedule.
            lock (timers) timers.Add((DateTime.Now + interval, interval, callback));
        }
        public void QuitApplication() { }
        /// <summary>
        /// The size given is just the requested size, with an unset request of -1 treated as 0,
        /// instead of a measurement of a native control, so a view with no WidthRequest or
        /// HeightRequest measures 0 by 0 here, while on a phone its text or content gives it a
        /// size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Max(view.WidthRequest, 0), Math.Max(view.HeightRequest, 0)));

        /// <summary>Runs the timers that are due, on the main thread; a callback that answers true runs again.</summary>
        public bool RunDueTimers()
        {
            (DateTime due, TimeSpan interval, Func<bool> callback)[] due;
            lock (timers) { due = timers.FindAll(t => t.due <= DateTime.Now).ToArray(); timers.RemoveAll(t => t.due <= DateTime.Now); }
            foreach (var t in due)
                if (t.callback()) StartTimer(t.interval, t.callback);
            return due.Length > 0;
        }
    }

    /// <summary>Counts the HTTP requests in flight, so that the screen is printed once their replies are in.</summary>
    class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int InFlight;
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => true);
        }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
