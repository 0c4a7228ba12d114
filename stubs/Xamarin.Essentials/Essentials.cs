// Stand-in for Xamarin.Essentials: the served package is only a reference build here, so these are
// the few members MivaLia calls, made to work headless (preferences in a JSON file, a blank screenshot,
// secure storage in a JSON file that only the owner may read).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();

        internal static string FilePath =>
            Environment.GetEnvironmentVariable("MIVALIA_PREFS") is string p && p.Length > 0
                ? p
                // DoNotVerify: without it the path is "" when ~/.local/share does not exist yet (fresh CI machine).
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                    "MivaLia", "preferences.json");

        static Dictionary<string, string> Load(string path)
        {
            if (!File.Exists(path)) return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
                return Load(FilePath).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value) => Write(FilePath, key, value);

        internal static void Write(string path, string key, string value, UnixFileMode? mode = null)
        {
            lock (Gate)
            {
                var all = Load(path);
                all[key] = value;
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                if (mode != null && !File.Exists(path))
                    new FileStream(path, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = mode }).Dispose();
                File.WriteAllText(path, JsonSerializer.Serialize(all));
            }
        }
    }

    // Android keeps these values encrypted with a KeyStore key; there is no KeyStore here, so they are kept
    // apart from the preferences, in a file beside them that only the owner may read.
    public static class SecureStorage
    {
        public static Task SetAsync(string key, string value)
        {
            Preferences.Write(Path.ChangeExtension(Preferences.FilePath, ".secure.json"), key, value, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        // The real API has only the getter; the setter is the device's switch (the host's `network on|off`).
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum ScreenshotFormat { Png, Jpeg }

    public static class Screenshot
    {
        // There is no renderer, so the capture is a blank white screen of the device's size in pixels.
        public static Task<ScreenshotResult> CaptureAsync()
        {
            var metrics = global::Android.Content.Res.Resources.System.DisplayMetrics;
            return Task.FromResult(new ScreenshotResult(metrics.WidthPixels, metrics.HeightPixels));
        }
    }

    public class ScreenshotResult
    {
        internal ScreenshotResult(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png)
        {
            using var bitmap = new SKBitmap(Width, Height);
            bitmap.Erase(SKColors.White);
            using var image = SKImage.FromBitmap(bitmap);
            var skFormat = format == ScreenshotFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
            using var data = image.Encode(skFormat, 100);
            Stream stream = new MemoryStream(data.ToArray());
            return Task.FromResult(stream);
        }
    }

    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("MIVALIA_CACHE") is string p && p.Length > 0
                    ? p
                    : Path.Combine(Path.GetTempPath(), "mivalia-cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        // Android would hand the file to its installer; here the request is only reported.
        public static Task OpenAsync(OpenFileRequest request)
        {
            var path = request.File.FullPath;
            Console.WriteLine($"[Launcher] open {path} ({new FileInfo(path).Length} bytes)");
            return Task.CompletedTask;
        }
    }
}
