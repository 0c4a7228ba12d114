/*
 * Tests start-up and login against the seeded staff. It covers the version check, normal and
 * refused logins, the forced password change on first login, managers whose store must exist,
 * logout, the exit prompt on back, and the error page for a failing database with the network on
 * or off. Results are read from the host's output, saved preferences, Common_Datas fields and
 * app_log rows.
 */
using Xamarin.Essentials;
using Xunit;

namespace MivaLia.Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void StartShowsLoginPageWithVersion()
        {
            Start();
            string screen = Run("screen");
            Assert.Contains("[Page] LoginPage", Output);
            Assert.DoesNotContain("ErrorPage", Output);
            // The label shows the same version as the seeded version row, and no update view
            // opens.
            Assert.DoesNotContain("AutoUpdateView", Output);
            Assert.Contains("LAppName: Label \"MivaLia\"", screen);
            Assert.Contains("LFileVersion: Label \"1.0.0.0\"", screen);
        }

        [Fact]
        public void MissingAppInitRowShowsErrorPage()
        {
            // Without the version row, start-up goes to the error page. Dispose puts the row back.
            Exec("DELETE FROM 0_app_init");
            Start();
            Assert.Contains("[Page] ErrorPage", Output);
            Assert.Contains("버전 확인에 실패 했습니다.", Run("screen"));
        }

        [Fact]
        public void LoginOpensMainPageAndRemembersUser()
        {
            Login("홍길동", "1234");
            string screen = Run("screen");
            Assert.Contains("[Screen] MainPage", screen);
            Assert.Contains("L_Udept: Label \"강남점\"", screen);
            Assert.Contains("L_User: Label \"홍길동\"", screen);
            // Only the user name is remembered. The password preference stays empty.
            Assert.Equal("홍길동", Preferences.Get("LoginID", ""));
            Assert.Equal("", Preferences.Get("LoginPW", ""));
            AssertLogged("message = @p0 AND uid = @p1", "로그인 성공", "홍길동");
        }

        [Fact]
        public void WrongPasswordAndEmptyFieldAreRefused()
        {
            Assert.Contains("[Toast] 아이디 또는 비밀번호 오류입니다.", Login("홍길동", "9999"));
            AssertLogged("message = @p0 AND uid = @p1", "아이디 또는 비밀번호 오류입니다.", "홍길동");
            // An empty password gets the same toast, but unlike a wrong one it writes no log row
            // for that user.
            Assert.Contains("[Toast] 아이디 또는 비밀번호 오류입니다.", Run("type Uid 김신입", "type Upw ", "tap LoginBtn"));
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM app_log WHERE uid = '김신입'"));
            Assert.DoesNotContain("MainPage", Output);
        }

        [Fact]
        public void FirstLoginChangesPassword()
        {
            // The user seeded with 'TRUE' must set a new password. An empty one, three digits and
            // the initial one are all refused, and the stored password stays unchanged until one
            // passes. Enter on E_Upw checks it like the button does.
            Assert.Contains("[Page] ChangePW", Login("김신입", "4444"));
            Assert.Contains("[Toast] 비밀번호를 작성해주세요.", Run("tap ChangePwBtn"));
            Assert.Contains("[Toast] 4자리 비밀번호를 작성해주세요.", Run("type E_Upw 123", "tap ChangePwBtn"));
            Assert.Contains("[Toast] 초기 비밀번호와 다르게 작성해주세요.", Run("type E_Upw 4444", "enter E_Upw"));
            Assert.Equal("4444", Scalar("SELECT pw FROM app_user WHERE user = '김신입'"));
            Assert.Contains("[Page] MainPage", Run("type E_Upw 2580", "tap ChangePwBtn"));
            Assert.Equal("2580/FALSE", Scalar("SELECT CONCAT(pw, '/', check_pw) FROM app_user WHERE user = '김신입'"));
            Assert.Equal("", Preferences.Get("LoginPW", ""));
            AssertLogged("message = @p0 AND uid = @p1", "로그인 성공 - 초기 비밀번호 변경", "김신입");
        }

        [Fact]
        public void BackOnChangePasswordReturnsToLogin()
        {
            Login("김신입", "4444");
            Assert.Contains("[Page] LoginPage", Run("back"));
        }

        [Fact]
        public void ManagerNeedsAKnownDepartment()
        {
            // A manager whose store is not in warehouse is refused and logged. A manager with a
            // known store gets that store as Selected_WH.
            string output = Login("최매니저", "7777");
            Assert.Contains("[Toast] 매장 정보 오류입니다. 관리자에게 문의하세요", output);
            Assert.DoesNotContain("MainPage", output);
            AssertLogged("message = @p0 AND uid = @p1", "로그인 실패 - 매장 정보 오류", "최매니저");
            Assert.Contains("[Page] MainPage", Run("type Uid 박매니저", "type Upw 5555", "tap LoginBtn"));
            Assert.Equal("부산점", Common_Datas.Selected_WH);
        }

        [Fact]
        public void LogoutClearsUserAndShowsLogin()
        {
            Login("홍길동", "1234");
            Assert.Contains("[Page] LoginPage", Run("tap L_Logout"));
            // String concatenation treats null as empty, so this passes only if each of the three
            // fields is null or empty after logout.
            Assert.Equal("", Common_Datas.Upw + Common_Datas.Udept + Common_Datas.Ugroup);
        }

        [Fact]
        public void DatabaseFailureShowsPlaceAndError()
        {
            Login("홍길동", "1234");
            // Switching the connection after login makes the next query fail. The error page then
            // names the failing method and the exception type.
            Common_Datas.connStr = Unreachable;
            Run("tap B_Pos");
            string screen = Run("screen");
            Assert.Contains("[Screen] ErrorPage", screen);
            Assert.Contains("MivaLia.PosCheckPage.Get_Member_Gb_No", screen);
            Assert.Contains("MySqlException", screen);
        }

        [Fact]
        public void OfflineErrorPageWaitsForNetwork()
        {
            Login("홍길동", "1234");
            Common_Datas.connStr = Unreachable;
            Assert.Contains("[Toast] 인터넷을 연결하고 눌러주세요.", Run("network off", "tap B_Pos"));
            Assert.Contains("L_ErrT: Label \"인터넷 연결을 찾을 수 없습니다.\"", Run("screen"));
            // While offline, B_BeforePage opens no page. With the connection restored and the
            // network on, it returns to login.
            Assert.DoesNotContain("[Page]", Run("tap B_BeforePage"));
            Common_Datas.connStr = ConnStr;
            Assert.Contains("[Page] LoginPage", Run("network on", "tap B_BeforePage"));
        }

        [Fact]
        public void BackOnLoginOrMainAsksToExit()
        {
            Start();
            Assert.Contains("[Alert] MivaLia | 프로그램을 종료합니다. | 확인 | 취소", Run("back"));
            Run("answer no");
            // Login boots a new device. Answering yes to its exit prompt must print no crash line.
            Login("홍길동", "1234");
            Assert.Contains("[Alert] MivaLia | 프로그램을 종료합니다. | 확인 | 취소", Run("back"));
            Run("answer yes");
            Assert.DoesNotContain("[Crash]", Output);
        }
    }
}
