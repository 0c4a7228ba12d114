/*
 * Lets a user replace their initial password. The page shows the user's ID and phone number from
 * Common_Datas, checks the typed password, and then calls the App_Login stored procedure in
 * ChangePW mode. Pressing the button or completing the entry both run the same check and update
 * path. On success, the ID and new password are saved on the device, the event is logged, and the
 * main page becomes the app's root. Any exception instead makes an error page the root, passing it
 * the network state and the exception text.
 */
using Android.OS;
using Android.Runtime;
using Android.Widget;
using MySqlConnector;
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MivaLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePW : ContentPage
    {
        public ChangePW()
        {
            InitializeComponent();
            // The labels are filled once from shared static session values, and ValidityCheck
            // later reads the phone label's text.
            L_Name.Text = Common_Datas.Uid;
            L_Phone.Text = Common_Datas.Uphone;
        }

        // Upw 입력창 포커스시 라벨 색상 변경
        void Upw_Focused(object sender, FocusEventArgs e)
        {
            L_Upw.TextColor = Color.Red;
        }

        // Upw 입력창 포커스 해제시 라벨 색상 변경
        void Upw_Unfocused(object sender, FocusEventArgs e)
        {
            L_Upw.TextColor = Color.White;
        }

        // Upw 입력후 완료시 입력확인 처리
        private void E_Upw_Completed(object sender, EventArgs e)
        {
            // Pressing done on the keyboard reuses the button handler, so both paths go through
            // the same validation.
            ChangePwBtn_Clicked(sender, e);
        }

        // 비밀번호 변경 버튼 클릭
        private void ChangePwBtn_Clicked(object sender, EventArgs e)
        {
            if(ValidityCheck())
            {
                MySqlConnection loginConn = new MySqlConnection(Common_Datas.connStr);
                try
                {
                    loginConn.Open();
                    // The procedure gets a fixed mode string, two bound parameters and two empty
                    // strings.
                    string query = "CALL `App_Login`('ChangePW', @Upw, @Uid, '', '')";

                    MySqlCommand cmd = new MySqlCommand(query , loginConn);
                    cmd.Parameters.AddWithValue("@Upw", E_Upw.Text);
                    cmd.Parameters.AddWithValue("@Uid", Common_Datas.Uid);
                    cmd.ExecuteReader();

                    // Saves the credentials for a later login, putting the new password in
                    // SecureStorage rather than plain preferences.
                    Preferences.Set("LoginID", Common_Datas.Uid);
                    SecureStorage.SetAsync("LoginPW", E_Upw.Text);
                    LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, "로그인 성공 - 초기 비밀번호 변경", Common_Datas.Uid, Common_Datas.Udept);
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                    loginConn.Close();
                }
                catch (Exception ex)
                {
                    bool NetYN = Common_Datas.Network_Check();
                    // Single quotes in the exception text are replaced with spaces before it
                    // reaches the error page.
                    App.Current.MainPage = new NavigationPage(new ErrorPage(NetYN, MethodBase.GetCurrentMethod().DeclaringType.FullName + "."
                                                                                      + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                }
                loginConn.Close();
            }
        }

        // 입력내용 체크
        public bool ValidityCheck()
        {
            // Stays false unless every check passes, and each failing branch shows a toast and
            // puts focus back on the entry.
            bool retval = false;

            // 비밀번호 입력확인
            if (string.IsNullOrEmpty(E_Upw.Text))
            {
                Toast.MakeText(global::Android.App.Application.Context, "비밀번호를 작성해주세요.", Android.Widget.ToastLength.Short).Show();
                E_Upw.Focus();
            }
            // 비밀번호 4자리 확인
            else if (E_Upw.Text.Length < 4)
            {
                Toast.MakeText(global::Android.App.Application.Context, "4자리 비밀번호를 작성해주세요.", Android.Widget.ToastLength.Short).Show();
                E_Upw.Focus();
            }

            // 초기비밀번호와 다른 숫자 확인
            else if (E_Upw.Text.Equals(L_Phone.Text.Substring(9,4)))
            {
                Toast.MakeText(global::Android.App.Application.Context, "초기 비밀번호와 다르게 작성해주세요.", Android.Widget.ToastLength.Short).Show();
                E_Upw.Text = "";
                E_Upw.Focus();
            }
            else
            {
                retval = true;
            }

            return retval;
        }

        // 화면에 들어갔을 때 기초 세팅
        protected override void OnAppearing()
        {
            base.OnAppearing();
            E_Upw.Focus();
        }

        // 하드웨어 BackButton을 눌렀을 때 이벤트
        protected override bool OnBackButtonPressed()
        {
            // 로그인 화면으로 이동
            Application.Current.MainPage = new NavigationPage(new LoginPage());

            // Returning true stops the default back navigation, because the root page has already
            // been replaced.
            return true;
        }
    }
}
