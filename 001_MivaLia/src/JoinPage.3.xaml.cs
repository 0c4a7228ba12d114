using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MySqlConnector;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.Extensions;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace MivaLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("JoinPage.xaml")]
    public partial class JoinPage : ContentPage
    {
        public JoinPage()
        {
            InitializeComponent();
        }


        // 정보 초기화
        private void Clear_Clicked(object sender, EventArgs e)
        {
            E_Name.Text = "";
            E_Phone.Text = "";
            B_Insert.IsEnabled = true;
        }

        // 정보 저장
        private async void Insert_Clicked(object sender, EventArgs e)
        {
            bool checkInputValues = CheckInputValues();
            if (!checkInputValues)
            {
                await AR.Myostag(2000, "입력정보가 정확하지 않습니다.");
                return;
            }

            // 사인 이미지
            byte[] fileBytes = await Common_Datas.CreateByteArrayFromImage(I_Sign);
            if ((fileBytes == null) || (fileBytes.Length == 0))
            {
                await AR.Myostag(1000, "사인 이미지를 저장할 수 없습니다.");
                return;
            }

            // 휴대폰번호
            Regex reg = new Regex("[^0-9]");
            string U_Num = reg.Replace(E_Phone.Text, "*");

            // 성명
            string U_Name = E_Name.Text;     

            // 사인이미지
            string U_Base64 = Convert.ToBase64String(fileBytes);

            // 업데이트정보
            string sql = string.Format(" SET " +
                    "U_Name = @U_Name , " +
                    "U_Dept = @U_Dept , " +
                    "U_Ceo = @U_Ceo , " +
                    "U_Year = @U_Year , " +
                    "U_Month = @U_Month , " +
                    "U_Day = @U_Day , " +
                    "U_Num = @U_Num , " +
                    "U_Sign = @U_Sign , " +
                    "U_Date = @U_Date , " +
                    "U_Time = @U_Time " +
                    "");

            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@U_Name", U_Name },
                { "@U_Dept", $"{Common_Datas.Udept}" },
                { "@U_Ceo", RB_No.IsChecked ? "아니오" : "예" },
                { "@U_Year", L_Year.Text },
                { "@U_Month", L_Month.Text },
                { "@U_Day", L_Day.Text },
                { "@U_Num", U_Num },
                { "@U_Sign", U_Base64 },
                { "@U_Date", $"{Common_Datas.Param_Date}" },
                { "@U_Time", $"{Common_Datas.Param_Time}" }
            };

            activityIndicator.IsRunning = true;

            B_Insert.IsEnabled = false;
            bool result = await NioInsert("NioMember", sql, parameters);
            if (!result)
            {
                activityIndicator.IsRunning = false;
                B_Insert.IsEnabled = true;
                await AR.Myostag(2000, "정보를 저장할 수 없습니다.");
                return;
            }
            activityIndicator.IsRunning = false;

            await AR.Myostag(2000, "정보를 저장했습니다.");
            await Navigation.PopAsync(); // 이전화면으로 전환
        }

        // 정보 저장
        async Task<bool> NioInsert(string TableName, string Query, Dictionary<string, object> Parameters)
        {
            string columNames = $"{TableName}{Query}";

            MySqlConnection Com_Conn = new MySqlConnection(WebServiceUrl.Instance.NioConn);
            MySqlCommand Com_Comm = new MySqlCommand($"INSERT INTO {columNames}", Com_Conn);

            if (Parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in Parameters)
                {
                    Com_Comm.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
            }

            await Com_Conn.OpenAsync();

            int result = await Com_Comm.ExecuteNonQueryAsync();
            await Com_Conn.CloseAsync();
            if (result > 0)
            {
                return true;
            }

            return false;
        }



        private bool CheckInputValues()
        {
            if (string.IsNullOrEmpty(E_Name.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(E_Phone.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(L_Year.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(L_Month.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(L_Day.Text))
            {
                return false;
            }

            if (I_Sign.Source == null)
            {
                return false;
            }           
            
            return true;
        }
    }
}
