/*
 * Tests the member sign-up form. Every test logs in as the first seeded staff member and opens the
 * form, then types, taps, draws on the signature popup and answers alerts. It checks the printed
 * alerts, toasts and screen lines and the rows left in m_memberlist. The cases cover a full
 * sign-up with image upload, a repeated name and phone, each field check, clearing the form, phone
 * formatting and a failed upload.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MivaLia.Tests
{
    public class JoinTests : AppTest
    {
        public JoinTests()
        {
            Login("홍길동", "1234");
            Run("tap B_Join");
        }

        /// <summary>
        /// All member rows as one comma-separated string of warehouse/name/phone/date/gb, so an
        /// equality check also proves there is exactly one row.
        /// </summary>
        static string Members() => Scalar("SELECT GROUP_CONCAT(CONCAT_WS('/', warehouse, name, phone, mdate, gb)) FROM m_memberlist");

        [Fact]
        public void SignUpByEnterUploadsScreenshotAndInsertsMember()
        {
            // The space typed into the name is gone in the stored row, and Enter on the phone
            // field formats the number and asks for consent.
            Run("type E_Name 홍 길동", "type E_Phone 01012345678");
            Assert.Contains("[Alert] MivaLia | 개인정보의 제공에 동의하십니까? | 확인 | 취소", Run("enter E_Phone"));
            Assert.Contains("E_Phone: Entry \"010-1234-5678\"", Run("screen"));
            Assert.Contains("[Popup] Pop_Sign", Run("answer yes"));
            Assert.Contains("[Alert] MivaLia | 확인을 누르면 가입 됩니다. | 확인 | 취소", Run("draw 10,10 120,80 200,40", "tap B_Save"));
            Assert.Contains("I_Sign: Image shown", Run("screen"));
            Assert.Contains("[Toast] 가입되었습니다.", Run("answer yes"));
            string screen = Run("screen");
            Assert.Contains("E_Name: Entry \"\"", screen);
            Assert.Contains("E_Phone: Entry \"010\"", screen);
            Assert.Equal($"강남점/홍길동/010-1234-5678/{DateTime.Now:yyyy-MM-dd}/0", Members());
            string image = Scalar("SELECT image FROM m_memberlist");
            // The stored image is a URL under UploadUrl: images/, then 12 digits, an underscore,
            // the phone and .png. The file itself is read back from the web root, and its first
            // bytes must be the PNG signature.
            Assert.Matches("^" + Common_Datas.UploadUrl + @"images/\d{12}_010-1234-5678\.png$", image);
            byte[] upload = File.ReadAllBytes(Path.Combine(Www, "mivalia", "images", Path.GetFileName(image)));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, upload[..4]);
        }

        [Fact]
        public void SameNameAndPhoneIsRefused()
        {
            // A member with the same name and phone at another store. Saving the signature must
            // refuse before the sign-up confirmation, quoting that row's date and store.
            Exec("INSERT INTO m_memberlist(warehouse, name, phone, image, mdate, gb) VALUES ('부산점', '홍길동', '010-1234-5678', 'x', '2026-01-02', 1)");
            Run("type E_Name 홍길동", "type E_Phone 01012345678", "enter E_Phone", "answer yes", "draw 1,1 9,9");
            string output = Run("tap B_Save");
            Assert.Contains("[Alert] MivaLia | 2026-01-02 부산점에서 가입한 이력이 있습니다.", output);
            Assert.DoesNotContain("확인을 누르면 가입 됩니다.", output);
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM m_memberlist"));
        }

        [Fact]
        public void InsertButtonChecksEachFieldThenSignsUp()
        {
            Assert.Contains("[Toast] 고객명을 작성해주세요.", Run("tap B_Insert"));
            // A seven-digit phone is refused. Typing E_Name after E_Phone moves focus off the
            // phone field, as the phone test below shows.
            Assert.Contains("[Toast] 잘못된 휴대폰 번호입니다.", Run("type E_Name 이순신", "type E_Phone 0101234", "type E_Name 이순신", "tap B_Insert"));
            Run("type E_Phone 01055556666", "type E_Name 이순신");
            Assert.Contains("[Toast] 개인정보의 제공에 미동의 시 가입할 수 없습니다.", Run("tap B_Insert"));
            Assert.Contains("[Toast] 개인정보의 제공에 미동의 시 가입할 수 없습니다.", Run("tap RB_Yes", "tap RB_No", "tap B_Insert"));
            // Saving the pad with nothing drawn leaves I_Sign empty, so B_Insert asks for a
            // signature.
            Assert.Contains("I_Sign: Image empty", Run("tap RB_Yes", "tap I_Sign", "tap B_Save", "screen"));
            Assert.Contains("[Toast] 서명란에 서명해주세요.", Run("tap B_Insert"));
            Run("tap I_Sign", "draw 5,5 50,60", "tap B_Save");
            // a second tap while the first one's insert still waits
            var first = Task.Run(() => Run("tap B_Insert"));
            // The pause lets the first insert start, so B_Insert is disabled. first.Result then
            // waits for it, and Members shows a single new row.
            Thread.Sleep(200);
            Assert.Contains("[Host] B_Insert is disabled", Run("tap B_Insert"));
            Assert.Contains("[Toast] 가입되었습니다.", first.Result);
            Assert.Equal($"강남점/이순신/010-5555-6666/{DateTime.Now:yyyy-MM-dd}/0", Members());
        }

        [Fact]
        public void ClearAsksThenEmptiesForm()
        {
            Run("type E_Name 이순신", "type E_Phone 01055556666", "tap RB_Yes");
            Assert.Contains("[Alert] MivaLia | 작성한 내용을 초기화합니다. | 확인 | 취소", Run("tap B_Clear"));
            Assert.Contains("E_Name: Entry \"이순신\"", Run("answer no", "screen"));
            // Answering no keeps the form. Answering yes empties the name, resets the phone to 010
            // and unchecks consent.
            string screen = Run("tap B_Clear", "answer yes", "screen");
            Assert.Contains("E_Name: Entry \"\"", screen);
            Assert.Contains("E_Phone: Entry \"010\"", screen);
            Assert.Contains("RB_Yes: RadioButton \"동의\" unchecked", screen);
        }

        [Fact]
        public void PhoneKeeps010AndHyphensOnlyWhileUnfocused()
        {
            // E_Phone keeps the 010 prefix: "01", "0101a" and a typed hyphen all leave 010. Eleven
            // digits gain hyphens once focus moves to E_Name, while twelve digits stay raw.
            Assert.Contains("E_Phone: Entry \"010\"", Run("type E_Phone 01", "screen"));
            Assert.Contains("E_Phone: Entry \"010\"", Run("type E_Phone 0101a", "screen"));
            Assert.Contains("E_Phone: Entry \"010\" focused", Run("type E_Phone 010-1234567", "screen"));
            Assert.Contains("E_Phone: Entry \"010-1234-5678\"", Run("type E_Phone 01012345678", "type E_Name 홍길동", "screen"));
            Assert.Contains("E_Phone: Entry \"01012345678\" focused", Run("type E_Phone 010123456789", "screen"));
        }

        [Fact]
        public void UploadFailureShowsErrorPageAndInsertsNothing()
        {
            // With this URL the upload fails: answering the confirmation opens the error page and
            // no member row is written. The constructor restores UploadUrl for the next test.
            Common_Datas.UploadUrl = "http://127.0.0.1:1/mivalia/";
            Run("type E_Name 이순신", "type E_Phone 01055556666", "enter E_Phone", "answer yes", "draw 1,1 9,9", "tap B_Save");
            Assert.Contains("[Page] ErrorPage", Run("answer yes"));
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM m_memberlist"));
        }
    }
}
