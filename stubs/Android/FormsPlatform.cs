// Stands in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init installs
// the platform services a phone gives Xamarin.Forms (the main thread, timers, sizes, resources) and
// FormsAppCompatActivity.LoadApplication starts the app. Nothing is drawn: TextScreen shows the pages.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            MainThread.Begin();
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            // Fixed to Phone here; Xamarin.Forms on Android picks Phone or Tablet from the
            // screen's smallest width.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
        }
    }

    /// <summary>The phone's main thread: one thread running the posted work in order.</summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread;
        static int pending;

        static MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>When the main thread last ran something, and whether work is waiting.</summary>
        public static DateTime LastWork { get; private set; } = DateTime.UtcNow;
        public static bool IsIdle => Volatile.Read(ref pending) == 0;

        /// <summary>The app's async void methods started on the main thread and not yet finished.</summary>
        public static int Operations => Volatile.Read(ref context.Operations);
        static MainThreadContext context = new MainThreadContext();

        /// <summary>A new app's context on the main thread, so what a former app left waiting is not counted.</summary>
        internal static void Begin() => SynchronizationContext.SetSynchronizationContext(context = new MainThreadContext());

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public static T Run<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine("main thread: " + ex); }
                LastWork = DateTime.UtcNow;
                Interlocked.Decrement(ref pending);
            }
        }

        class MainThreadContext : SynchronizationContext
        {
            public int Operations;

            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return true; });
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref Operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref Operations);
        }
    }

    class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, whereas Xamarin.Forms on Android reads the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        // Android's text sizes, in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Body: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// The cancellation token is ignored here, while Xamarin.Forms on Android passes it on to
        /// the download.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage();
        public void OpenUriAction(Uri uri) => Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
        public void QuitApplication() => Android.Runtime.Phone.Log.Add("app closed");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        // Nothing is drawn, so every view measures as one line of text.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, 20));
    }

    /// <summary>The app's private storage, in the phone's folder.</summary>
    class PhoneStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class PhoneTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen at a factor of 3, where Xamarin.Forms reads the real
        /// display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class PhoneSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here; on Android the provider fills in the Device.Styles entries such as the title
        /// and body styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>Starts the app; the screen enables its pages as it shows them.</summary>
        protected void LoadApplication(Application application) => application.SendStart();
    }
}
