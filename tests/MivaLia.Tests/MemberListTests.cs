/*
 * Tests the member list screen against rows seeded per test. Rows with gb 0 form the default list.
 * Rows with gb 1 appear only after tapping B_Gb_Yes. Only rows from the logged-in user's warehouse
 * are shown. Each test logs in, drives the app through Run commands, then checks the rendered
 * screen text or the database.
 */
using Xunit;

namespace MivaLia.Tests
{
    public class MemberListTests : AppTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these rows are inserted fresh every time.
        /// The first warehouse gets two gb 0 rows and one gb 1 row, and the second gets one gb 0
        /// row, covering ordering, gb filtering and warehouse filtering.
        /// </summary>
        public MemberListTests()
        {
            Exec("INSERT INTO m_memberlist(warehouse, name, phone, image, mdate, gb, wdate) VALUES"
                + " ('강남점', '가나', '010-0000-0001', 'x', '2026-12-01', 0, '2026-12-01 10:00'),"
                + " ('강남점', '다라', '010-0000-0002', 'x', '2026-12-02', 0, '2026-12-02 10:00'),"
                + " ('강남점', '마바', '010-0000-0003', 'x', '2026-11-30', 1, '2026-11-30 10:00'),"
                + " ('부산점', '사아', '010-0000-0004', 'x', '2026-12-03', 0, '2026-12-03 10:00')");
        }

        [Fact]
        public void ListShowsPendingThenDoneRowsNewestFirst()
        {
            Login("홍길동", "1234");
            string screen = Run("tap B_Pos", "screen");
            // The list is newest first: the 12-02 row is index 0 and the 12-01 row is index 1.
            Assert.Contains("[0] 12월 02일 | 다라 | 010-0000-0002 | 완료처리", screen);
            Assert.Contains("[1] 12월 01일 | 가나 | 010-0000-0001 | 완료처리", screen);
            Assert.DoesNotContain("마바", screen);
            // The limit label exists on the pending list but is hidden. After switching, the same
            // label ends without the hidden marker. Carriage returns are stripped so that check
            // holds with either line ending.
            Assert.Contains("L_GB_Y_Msg: Label \"최근 날짜기준 300건까지만 조회가능합니다.\" (hidden)", screen);
            screen = Run("tap B_Gb_Yes", "screen");
            Assert.Contains("[0] 11월 30일 | 마바 | 010-0000-0003 | 완료", screen);
            Assert.Contains("L_GB_Y_Msg: Label \"최근 날짜기준 300건까지만 조회가능합니다.\"\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void OtherDepartmentsRowsStayOut()
        {
            Login("박매니저", "5555");
            string screen = Run("tap B_Pos", "screen");
            Assert.Contains("[0] 12월 03일 | 사아 | 010-0000-0004 | 완료처리", screen);
            Assert.DoesNotContain("가나", screen);
            // The second warehouse has no gb 1 rows, so the done list shows its empty placeholder.
            Assert.Contains("CV_MemberList_Yes: List empty \"해당 데이터가 없습니다.\"", Run("tap B_Gb_Yes", "screen"));
        }

        [Fact]
        public void MarkingDoneMovesMemberToDoneList()
        {
            Login("홍길동", "1234");
            // Index 0 of the pending list is the newest pending row, the 12-02 one.
            Assert.Contains("[Toast] 등록되었습니다.", Run("tap B_Pos", "tap CV_MemberList_No 0"));
            // Confirms the tap persisted gb = 1, not only the screen change.
            Assert.Equal("1", Scalar("SELECT gb FROM m_memberlist WHERE name = '다라'"));
            Assert.DoesNotContain("다라", Run("screen"));
            Assert.Contains("다라 | 010-0000-0002 | 완료", Run("tap B_Gb_Yes", "screen"));
        }
    }
}
