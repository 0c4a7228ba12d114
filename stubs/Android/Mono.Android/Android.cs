// Stand-in for Mono.Android (the Android runtime), which this SDK cannot have: only the members that
// MivaLia and its other stand-ins call. The device it describes is a landscape tablet of 1280 x 800 dp.
using System;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = 2560;
        public int HeightPixels { get; set; } = 1600;
        public float Density { get; set; } = 2f;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        // The device's resources, shared by every context.
        public static Resources System { get; } = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Content
{
    public class Context
    {
        public Res.Resources Resources => Res.Resources.System;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Content.Context
    {
        // Called by the device when it starts the activity.
        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }
    }

    public class Application : Content.Context
    {
        public static Content.Context Context { get; } = new Application();
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The app has no resource ids of its own to renumber.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);

        // The device shows a toast as a line of its output.
        public void Show() => Console.WriteLine("[Toast] " + text);
    }
}
