/*
 * Base class for the app tests. The constructor resets process-wide state (preferences file, cache
 * path, connection string, upload URL, error flag, network switch) and reloads the staff,
 * warehouse and member tables. A test then boots a headless device with Start or Login and drives
 * it with Run, which returns what each command printed. Exec, Scalar and AssertLogged query
 * MariaDB directly, binding values as @p0, @p1 and so on. Dispose stops the device and restores
 * the version row. Because all of this state is shared, test parallelization is turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using MySqlConnector;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MivaLia.Tests
{
    // Each test: known staff, warehouses and members in MariaDB, then the app started on a freshly installed headless device.
    public abstract class AppTest : IDisposable
    {
        protected static readonly string Www = Environment.GetEnvironmentVariable("MIVALIA_WWW") ?? "/tmp/mivalia-www";
        protected static readonly string Cache = Path.Combine(Path.GetTempPath(), "mivalia-test-cache");
        /// <summary>
        /// Read once at class load, before any test changes Common_Datas.connStr. The constructor
        /// copies it back, so a test that switched to Unreachable cannot affect the next one.
        /// UploadUrl works the same way.
        /// </summary>
        protected static readonly string ConnStr = Common_Datas.connStr;
        static readonly string UploadUrl = Common_Datas.UploadUrl;
        const string AppInit = " REPLACE INTO 0_app_init VALUES ('MivaLia', 'mivalia', '1.0.0.0', '', '');";
        protected const string Unreachable = "Server=127.0.0.1;Port=1;Database=mivalia;User ID=x;Password=x";
        Host host;

        protected AppTest()
        {
            // Removing this file makes each test start with nothing remembered, like a fresh
            // install. The two variables point the app's preferences and cache at test paths.
            string prefs = Path.Combine(Path.GetTempPath(), "mivalia-test-prefs.json");
            File.Delete(prefs);
            Environment.SetEnvironmentVariable("MIVALIA_PREFS", prefs);
            Environment.SetEnvironmentVariable("MIVALIA_CACHE", Cache);
            Common_Datas.connStr = ConnStr;
            Common_Datas.UploadUrl = UploadUrl;
            Common_Datas.B_InError = false;
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // The row marked 'TRUE' is the user who is sent to change the password, and the last
            // manager's store does not appear in warehouse.
            Exec("DELETE FROM app_user; DELETE FROM warehouse; DELETE FROM m_memberlist; DELETE FROM app_log;"
                + AppInit
                + " INSERT INTO warehouse VALUES ('강남점'), ('부산점');"
                + " INSERT INTO app_user VALUES ('홍길동', '010-1111-2222', '1234', 'FALSE', '직원', '강남점', '0'),"
                + " ('김신입', '010-3333-4444', '4444', 'TRUE', '직원', '강남점', '0'),"
                + " ('박매니저', '010-5555-6666', '5555', 'FALSE', '매니저', '부산점', '0'),"
                + " ('최매니저', '010-7777-8888', '7777', 'FALSE', '매니저', '없는점', '0')");
        }

        protected string Output => host.Output;

        protected string Start()
        {
            host = Host.Start();
            return host.Output;
        }

        protected string Login(string user, string pw)
        {
            Start();
            return Run("type Uid " + user, "type Upw " + pw, "tap LoginBtn");
        }

        /// <summary>
        /// Lines run in order, each one to completion, and their outputs are joined into one
        /// string.
        /// </summary>
        protected string Run(params string[] lines) => string.Concat(lines.Select(host.Run));

        protected static void Exec(string sql, params object[] values)
        {
            using var conn = new MySqlConnection(ConnStr);
            conn.Open();
            Command(sql, conn, values).ExecuteNonQuery();
        }

        protected static string Scalar(string sql, params object[] values)
        {
            using var conn = new MySqlConnection(ConnStr);
            conn.Open();
            return Command(sql, conn, values).ExecuteScalar()?.ToString();
        }

        static MySqlCommand Command(string sql, MySqlConnection conn, object[] values)
        {
            var cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        // The activity log is written in the background.
        protected static void AssertLogged(string where, params object[] values)
        {
            string sql = "SELECT COUNT(*) FROM app_log WHERE " + where;
            // Polls up to 100 times at 50 ms, about 5 s, then requires exactly one matching row,
            // so a missing or repeated entry fails.
            for (int i = 0; i < 100 && Scalar(sql, values) == "0"; i++)
                Thread.Sleep(50);
            Assert.Equal("1", Scalar(sql, values));
        }

        public void Dispose()
        {
            host?.Dispose();
            Exec(AppInit);
        }
    }
}
