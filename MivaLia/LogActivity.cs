/*
 * Writes one app_log row per call, passing page, message, user id and department as parameters.
 * Each call opens its own connection, which the using block disposes; open and insert errors reach
 * the awaiting caller.
 */
using System.Threading.Tasks;
using MySqlConnector;

namespace MivaLia
{
    // 활동 로그
    public static class LogActivity
    {
        public static async Task Insert_Log(string page, string message, string uid, string dept)
        {
            using (MySqlConnection conn = new MySqlConnection(Common_Datas.connStr))
            {
                await conn.OpenAsync();
                MySqlCommand cmd = new MySqlCommand("INSERT INTO app_log(page, message, uid, dept) VALUES (@page, @message, @uid, @dept)", conn);
                cmd.Parameters.AddWithValue("@page", page);
                cmd.Parameters.AddWithValue("@message", message);
                cmd.Parameters.AddWithValue("@uid", uid);
                cmd.Parameters.AddWithValue("@dept", dept);
                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
