/*
 * One shared instance returns Common_Datas.connStr through NioConn.
 */
namespace MivaLia
{
    // 서버 연결 정보
    public class WebServiceUrl
    {
        public static WebServiceUrl Instance { get; } = new WebServiceUrl();

        public string NioConn => Common_Datas.connStr;
    }
}
