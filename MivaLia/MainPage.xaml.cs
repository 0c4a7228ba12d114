/*
 * Menu page that shows Common_Datas.Udept and opens JoinPage or PosCheckPage. Both buttons are
 * disabled on a tap and enabled again in OnAppearing, so a second tap cannot push another page
 * before the user returns. The back button asks for confirmation before closing.
 */
using System;
using Xamarin.Forms;

namespace MivaLia
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            L_Udept.Text = Common_Datas.Udept;
        }

        // 인원정보 개인정보수집 동의
        private void Join_Clicked(object sender, EventArgs e)
        {
            B_Join.IsEnabled = false;
            B_Pos.IsEnabled = false;

            // The push is not awaited, so the handler returns at once with the buttons still
            // disabled.
            Navigation.PushAsync(new JoinPage());
        }


        // 위치정보 개인정보수집 동의
        private void Pos_Clicked(object sender, EventArgs e)
        {
            B_Join.IsEnabled = false;
            B_Pos.IsEnabled = false;

            Navigation.PushAsync(new PosCheckPage());
        }

        // 다시 메인 화면으로 돌아왔을 때
        protected override void OnAppearing()
        {
            base.OnAppearing();

            B_Join.IsEnabled = true;
            B_Pos.IsEnabled = true;
            
        }

        protected override bool OnBackButtonPressed()
        {
            END_APP();
            // Returning true stops the default back action; the app closes only if the user
            // confirms in END_APP.
            return true;
        }

        public async void END_APP()
        {
            if (await DisplayAlert(Common_Datas.GetAppName, "프로그램을 종료합니다.", "확인", "취소"))
            {
                System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
            }
        }
    }
}
