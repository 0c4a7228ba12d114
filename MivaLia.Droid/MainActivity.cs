/*
 * Starts the app on Android: sets up the base activity and Xamarin.Forms, stores the screen size
 * in dp on App, then loads a new App.
 */
using Android.App;
using Android.OS;

namespace MivaLia.Droid
{
    [Activity(Label = "MivaLia", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // 화면 크기(dp)
            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            // Pixels divided by density give dp, e.g. 1080 px at density 2.625 is about 411 dp.
            App.ScreenHeight = Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;

            LoadApplication(new App());
        }
    }
}
