// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: there is no Android runtime or Forms renderer
// for this SDK, so Init makes a headless platform whose main thread is the device's loop (stubs/AndroidHost).
using System;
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
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            var metrics = activity.Resources.DisplayMetrics;
            // This stub throws when no SynchronizationContext is current, unlike Xamarin.Forms,
            // which posts to Android's main looper.
            Device.PlatformServices = new HeadlessPlatformServices(SynchronizationContext.Current
                ?? throw new InvalidOperationException("Forms.Init must run on the device's main loop."));
            Device.Info = new HeadlessDeviceInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            // The idiom is fixed to Tablet in this stub, whereas Xamarin.Forms on Android picks
            // Phone or Tablet from the device's smallest screen width.
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            IsInitialized = true;
        }
    }

    class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo(int width, int height, float density)
        {
            PixelScreenSize = new Size(width, height);
            ScalingFactor = density;
            ScaledScreenSize = new Size(width / density, height / density);
            CurrentOrientation = width > height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize { get; }
        public override Size ScaledScreenSize { get; }
        public override double ScalingFactor { get; }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        readonly SynchronizationContext main;
        readonly int mainThread = Environment.CurrentManagedThreadId;

        public HeadlessPlatformServices(SynchronizationContext main)
        {
            this.main = main;
        }

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mainThread;
        /// <summary>
        /// Always Light here, whereas Xamarin.Forms reads the device's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // Android's sizes in dp for the named font sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium or NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Throws in this stub; Xamarin.Forms returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the URI here; Xamarin.Forms starts an Android view intent for it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[Launcher] open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        // No renderer measures views.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    class HeadlessTicker : Ticker
    {
        readonly SynchronizationContext main;
        Timer timer;

        public HeadlessTicker(SynchronizationContext main)
        {
            this.main = main;
        }

        protected override void EnableTimer() => timer = new Timer(_ => main.Post(__ => SendSignals(), null), null, 0, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }
}
