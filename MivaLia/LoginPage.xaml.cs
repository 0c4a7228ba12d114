using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using MivaLia;
using MivaLia.CommonCS;
using MivaLia.CommonPage;



namespace MivaLia
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// Restores the last saved login id and warehouse from Preferences, so the user normally
		/// only types the password. Common_Datas.Uid is set here because the method labels built in
		/// the query methods read it.
		/// </summary>
		public LoginPage ()
		{
			InitializeComponent ();
			Uid.Text = Preferences.Get("LoginID", "");
			Common_Datas.Uid = Uid.Text;
            Common_Datas.Selected_WH = Preferences.Get("LastWH", "본사_main");

            Upw.Focus ();
		}

		/// <summary>
		/// Shared static list that Get_GNames rebuilds on each call, so the fixed default entry
		/// appears only once.
		/// </summary>
		public static List<string> G_Snames = new List<string>();

		public static string local_str = string.Empty;


        public async Task<int> Set_VersionSTR ()
		{

            int l_ret = 0;
            bool bRet = false;

            var assemblyName = typeof(LoginPage).Assembly.GetName();

			LAppName.Text = assemblyName.Name;
			LFileVersion.Text = assemblyName.Version.ToString ();
			LCopyright.Text = AssemblyCopyright ();

			Common_Datas.GetAppName = LAppName.Text;
			Common_Datas.GetAppRev = LFileVersion.Text;



            
            // Warehouse names are read only after settings load, so a failed settings read returns
            // 0 without a second query.
            bRet = await Check_app_init ();
            if (bRet.Equals(true))
            {
                bRet = await Get_GNames ();
                if (bRet.Equals(true))
                {
					l_ret = 1;

		            if (!LFileVersion.Text.Contains(Common_Datas.INI_Version.Substring(0,3)))
					{
						await this.DisplayAlert(Common_Datas.GetAppName, "업그레이드를 시작합니다..\r\n" + "설치 버전 : " + LFileVersion.Text + " \r\n" + "최신 버전 : " + Common_Datas.INI_Version, "OK");
						var page = new AutoUpdateView();
						await App.Current.MainPage.Navigation.PushModalAsync(page);
						l_ret = 2;
					}
                }
            }

			return l_ret;
		}

		public string AssemblyCopyright()
		{
			object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			if (attributes.Length == 0){return "";}
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }

		void Uid_Completed(object sender, EventArgs e)
		{
			// Enter in a non-empty id box moves focus on to the password box.
			if (!String.IsNullOrEmpty(Uid.Text))
			{
				Uid.Text.Trim();
				Upw.Focus();
			}
		}

		void Upw_Completed(object sender, EventArgs e)
		{
			// Enter in a non-empty password box submits just like the login button.
			if (!String.IsNullOrEmpty(Upw.Text))
			{
				Upw.Text.Trim();
				LoginBtn_Clicked(sender, e);
			}
		}
		//로그인 버튼 클릭
		void LoginBtn_Clicked(object sender, EventArgs e)
		{
			var uid = Uid.Text;
			var upw = Upw.Text;

			// An empty id or password stops here with a short toast, and no query is sent.
			if (String.IsNullOrEmpty(uid) || String.IsNullOrEmpty(upw))
			{
				DependencyService.Get<IMessage>().ShortAlert("아이디 또는 비밀번호 오류입니다.");
				return;
			}
			else
			{
				uid = uid.Trim();
				upw = upw.Trim();
			}
			Get_LoginData(uid, upw);
		}

		//SQL 문자열 값 이스케이프
		static string Escape_SqlValue(string p_value)
		{
			if (p_value == null)
			{
				return null;
			}
			// Doubles backslashes and single quotes, so O'B\x becomes O''B\\x. Null comes back as
			// null.
			return p_value.Replace("\\", "\\\\").Replace("'", "''");
		}

		//로그인 데이터 받기 
		public async void Get_LoginData(string p_id, string p_pw)
		{
			// The label carries the Uid held before this login and is passed to ExeSQL for
			// logging.
			var method = "[" + Common_Datas.Uid + "] "
						+ MethodBase.GetCurrentMethod().DeclaringType.FullName + "."
						+ MethodBase.GetCurrentMethod().Name;

			string l_sqlStr = String.Empty;

			// 로그인		
			l_sqlStr = "CALL `App_Login`('Login', '" + Escape_SqlValue(p_id) + "', '" + Escape_SqlValue(p_pw) + "', '', '')";
			var reader = await Common_Datas.ExeSQL(method,l_sqlStr, Common_Datas.LOG_TYPES.LOG_QUERY);

			// If several rows come back, the loop keeps the last row's values. No rows is treated
			// as a wrong id or password.
			if (reader.HasRows)
			{
                while (reader.Read())
				{
					Common_Datas.Uid = reader["user"].ToString();
					Common_Datas.Uphone = reader["phone"].ToString();
					Common_Datas.Upw = reader["pw"].ToString();
					Common_Datas.Uchange = reader["check_pw"].ToString();
					Common_Datas.Ugroup = reader["cgroup"].ToString();
					Common_Datas.Udept = reader["department"].ToString();
					Common_Datas.Ugb = reader["gb"].ToString();
				}
				// Only the exact string "TRUE" sends the user to ChangePW. In that case the id is
				// not saved and no warehouse is chosen.
				if (Common_Datas.Uchange.Equals("TRUE"))
				{
					await this.Navigation.PushAsync(new ChangePW());
				}
				else
				{
					Preferences.Set("LoginID", Common_Datas.Uid);
					SecureStorage.SetAsync("LoginPW", Common_Datas.Upw);

					// Manager-group users are tied to their department as warehouse, which
					// Check_Warehouse must accept. Other users get the last chosen warehouse, or
					// the default name when none was saved.
					if (Common_Datas.Ugroup.Equals("매니저"))
					{
						if (!Common_Datas.Check_Warehouse(Common_Datas.Udept))
						{
							DependencyService.Get<IMessage>().ShortAlert("매장 정보 오류입니다. 관리자에게 문의하세요");
							LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName,"로그인 실패 - 매장 정보 오류", Common_Datas.Uid, Common_Datas.Udept);
							return;
						}
						else
						{
							Common_Datas.Selected_WH = Common_Datas.Udept;
						}
					}
					else
					{
						Common_Datas.Selected_WH = Preferences.Get("LastWH", "본사_main");
					}

					LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName,"로그인 성공", Common_Datas.Uid, Common_Datas.Udept);
					// A new NavigationPage becomes the root, so the login page is no longer on the
					// stack.
					App.Current.MainPage = new NavigationPage(new MainPage());

				}
			}
			else
			{
				DependencyService.Get<IMessage>().ShortAlert("아이디 또는 비밀번호 오류입니다.");
				LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName,"아이디 또는 비밀번호 오류입니다.", p_id, null);
			}
		}

		//화면 초기설정
		public async Task<bool> Check_app_init()
		{
			var method = "[" + Common_Datas.Uid + "] "
						+ MethodBase.GetCurrentMethod().DeclaringType.FullName + "."
						+ MethodBase.GetCurrentMethod().Name;

			string l_sqlStr = string.Empty;
            bool l_ret = false;

			l_sqlStr = "SELECT * from 0_app_init where AppName = 'MivaLia' ";
			// If several settings rows match, the last one read wins. Any row at all makes the
			// method return true.
			var reader = await Common_Datas.ExeSQL(method,l_sqlStr, Common_Datas.LOG_TYPES.LOG_QUERY);

			if (reader.HasRows)
			{
				while(reader.Read())
				{
					Common_Datas.INI_ServerName = reader["ServerName"].ToString();
					Common_Datas.INI_Version = reader["Version"].ToString();
					Common_Datas.INI_OTAURL = reader["OTAURL"].ToString();
					Common_Datas.INI_ExtStr = reader["ExtStr"].ToString();
				}
				l_ret = true;
			}

			return l_ret;
		}

        //창고이름 가지고 오기
		public async Task<bool> Get_GNames()
		{
			var method = "[" + Common_Datas.Uid + "] "
						+ MethodBase.GetCurrentMethod().DeclaringType.FullName + "."
						+ MethodBase.GetCurrentMethod().Name;

			bool l_ret = false;
			string l_sqlStr = String.Empty;


            l_sqlStr = "CALL `App_Login`('Get_GNames', '', '', '', '')";
			var reader = await Common_Datas.ExeSQL(method,l_sqlStr, Common_Datas.LOG_TYPES.LOG_QUERY);
			// The list is reseeded with the default name before rows are checked, so it holds that
			// entry even when the query returns nothing.
			G_Snames.Clear();
			G_Snames.Add("본사_main");

			if(reader.HasRows)
			{
				while(reader.Read())
				{
					G_Snames.Add(reader["sname"].ToString());
				}
				l_ret = true;
			}
			return l_ret;
		}

        



        //첫 시작 페이지
        protected async override void OnAppearing()
		{
			base.OnAppearing();
            activityIndicator.IsRunning = true;
			// Waits Common_Datas.Delay_msec with the indicator spinning before the version and
			// settings queries start.
			await Task.Delay(Common_Datas.Delay_msec);
            
			int l_ret = await Set_VersionSTR ();
			// Only a 0 result leads to ErrorPage, which receives the Network_Check result, this
			// method's name and a message.
			if (l_ret.Equals(0))
			{
                bool l_net = Common_Datas.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(l_net, MethodBase.GetCurrentMethod().DeclaringType.FullName + "."
                                    + MethodBase.GetCurrentMethod().Name, "버전 확인에 실패 했습니다.", Common_Datas.Uid, null));
			}
            activityIndicator.IsRunning = false;
		}




		protected override bool OnBackButtonPressed()
		{
			END_APP();
			// Returning true consumes the back press, and END_APP decides whether to close.
			return true;
		}

        public async void END_APP()
		{

            // CloseMainWindow runs only when the user confirms the dialog.
            if (await this.DisplayAlert(Common_Datas.GetAppName, "프로그램을 종료합니다." ,"확인", "취소"))
			{
                System.Diagnostics.Process currentProc = System.Diagnostics.Process.GetCurrentProcess();
                currentProc.CloseMainWindow();
			}
		}
	}
}
