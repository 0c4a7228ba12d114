/*
 * Holds static state shared across the app and the database helpers that use it. ExeSQL runs SQL
 * text against the MySQL connection string and returns a reader that closes the connection when it
 * is disposed. On failure it switches the main page to an ErrorPage and returns an empty reader,
 * so callers read zero rows instead of catching. The connection string and upload address come
 * from environment variables, with local defaults.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading.Tasks;
using MySqlConnector;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MivaLia
{
    // 앱 공통 데이터
    public static class Common_Datas
    {
        public enum LOG_TYPES { LOG_QUERY }

        // 로그인 사용자 정보
        public static string Uid = string.Empty, Uphone = string.Empty, Upw = string.Empty, Uchange = string.Empty,
                             Ugroup = string.Empty, Udept = string.Empty, Ugb = string.Empty, Selected_WH = string.Empty;

        // 0_app_init 정보
        public static string INI_ServerName = string.Empty, INI_Version = string.Empty, INI_OTAURL = string.Empty, INI_ExtStr = string.Empty;

        public static string GetAppName = string.Empty, GetAppRev = string.Empty;

        // 오류 페이지 표시 중
        public static bool B_InError = false;

        // 버전 확인 전 대기 시간
        public static int Delay_msec = 500;

        // DB 연결 문자열 (MIVALIA_DB)
        public static string connStr = Environment.GetEnvironmentVariable("MIVALIA_DB")
                                       ?? "Server=localhost;Database=mivalia;User ID=mivalia;Password=mivalia";

        // 업로드 서버 주소 (MIVALIA_UPLOAD)
        public static string UploadUrl = Environment.GetEnvironmentVariable("MIVALIA_UPLOAD") ?? "https://upload-server.example/mivalia/";

        // 쿼리 실행, 실패하면 오류 페이지를 보이고 빈 결과를 돌려준다
        public static async Task<DbDataReader> ExeSQL(string method, string sql, LOG_TYPES type)
        {
            if (type == LOG_TYPES.LOG_QUERY)
            {
                Debug.WriteLine(method + " : " + sql);
            }

            // The connection is not disposed here because the returned reader owns it through
            // CommandBehavior.CloseConnection, so callers must dispose the reader.
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                await conn.OpenAsync();
                return await new MySqlCommand(sql, conn).ExecuteReaderAsync(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                conn.Close();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(Network_Check(), method, ex.ToString().Replace("'", " ")));
                // An empty DataTable gives a reader whose first Read returns false, so a caller's
                // read loop ends at once.
                return new DataTable().CreateDataReader();
            }
        }

        // 창고 이름 확인
        public static bool Check_Warehouse(string name)
        {
            return LoginPage.G_Snames.Contains(name);
        }

        // 인터넷 연결 확인
        public static bool Network_Check()
        {
            // Only full internet access counts; local-only or constrained access gives false.
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
