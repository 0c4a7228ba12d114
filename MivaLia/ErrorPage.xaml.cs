using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivaLia
{
	//오류안내 페이지입니다.
	//블로킹 현상으로 인한 네트워크 미통신을 표시하려면 [실행시] 에서 먼저 오류창이 보여지도록 구현해야합니다.
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorPage : ContentPage
    {
		//현재 정보
		private string Page = string.Empty, ErrMsg = string.Empty, Uid = string.Empty, Depart = string.Empty;

		//정보 가져오기
		public ErrorPage(bool p_internetcheck, string p_page, string p_err = null, string p_uid = null, string p_depart = null)
		{
			InitializeComponent();
			Common_Datas.B_InError = true;
			Page = p_page;
			// A null message becomes empty so Contains in Network_True never sees null.
			ErrMsg = p_err ?? string.Empty;
			Uid = p_uid;
			if (string.IsNullOrEmpty(Uid))
			{
				Uid = Common_Datas.Uid;
			}
			Depart = p_depart;
			if (string.IsNullOrEmpty(Depart))
			{
				Depart = Common_Datas.Udept;
			}
			if (p_internetcheck)
			{
				Network_True();
			}
			else
			{
				Network_False();
			}

		}

		//인터넷 연결 되있음.
		public void Network_True()
		{
			// Only errors whose text lacks this exact phrase are logged, so a network failure
			// already recorded as a save error is not logged again; a change in the exception
			// wording would stop the filter from matching.
			if (!ErrMsg.Contains("Network subsystem is down."))
			{//네트워크 문제도 저장에러 로그에 기록됨. 그래서 로그에 안쌓이게 조건 생성
				// The log call is not awaited, so a failure there cannot block the error screen.
				_ = LogActivity.Insert_Log(Page, ErrMsg, Uid, Depart);
			}

			L_ErrMsg.Text = Page + "\n  " + ErrMsg;
		}

		//인터넷 연결 안 되있음.
		public void Network_False()
		{
			L_ErrT.Text = "인터넷 연결을 찾을 수 없습니다.";
			L_ErrMsg.Text = "네트워크 케이블, 모뎀, 라우터 또는 Wi-Fi를 확인하여 인터넷을 연결 하고 다시 시도해주세요.";
			Android.Widget.Toast.MakeText(Android.App.Application.Context, "인터넷을 연결하고 눌러주세요.", Android.Widget.ToastLength.Short).Show();
		}

		//로그인 페이지로 이동하기
		private async void B_BeforePage_Clicked(object sender, EventArgs e)
		{
			if (Common_Datas.Network_Check())
			{//인터넷이 연결 되있으면, 로그인 페이지로 이동
				// The flag is cleared only once the network check passes, so it stays set while
				// offline.
				Common_Datas.B_InError = false;
				await Navigation.PushAsync(new LoginPage());
			}
			else
			{//인터넷 연결 안 되있으면,
				Network_False();
			}
		}

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so leaving this page works only through the
            // button.
            return true; //하드웨어 백버튼 방지, true면 버튼 막힘.
        }
    }
}
