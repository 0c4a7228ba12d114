/*
 * When the page appears, downloads the file that Common_Datas.INI_OTAURL points to into the app
 * cache, then asks the platform to open it. If any step fails, the main page is replaced with an
 * ErrorPage that gets the network state, the method name and the error text. The activity
 * indicator stops either way.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivaLia.CommonPage
{
    // 새 버전 파일을 받아 설치 화면으로 넘긴다
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoUpdateView : ContentPage
    {
        public AutoUpdateView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The cached file takes the last segment of the URL path as its name, e.g.
                // .../app/mivalia.apk gives mivalia.apk; a query string is not part of it.
                string path = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(new Uri(Common_Datas.INI_OTAURL).LocalPath));
                using (HttpClient httpClient = new HttpClient())
                {
                    File.WriteAllBytes(path, await httpClient.GetByteArrayAsync(Common_Datas.INI_OTAURL));
                }
                await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) });
            }
            catch (Exception ex)
            {
                bool NetYN = Common_Datas.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(NetYN, MethodBase.GetCurrentMethod().DeclaringType.FullName + "."
                                                                                  + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
            }
            activityIndicator.IsRunning = false;
        }
    }
}
