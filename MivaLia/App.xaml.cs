/*
 * Compiles the XAML at build time and starts the app on a LoginPage inside a NavigationPage.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace MivaLia
{
    public partial class App : Application
    {
        // 화면 크기(dp), MainActivity에서 설정
        public static double ScreenWidth;
        public static double ScreenHeight;

        public App()
        {
            InitializeComponent();
            // The NavigationPage root lets later pages call Navigation.PushAsync, as MainPage does
            // to open JoinPage and PosCheckPage.
            MainPage = new NavigationPage(new LoginPage());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
