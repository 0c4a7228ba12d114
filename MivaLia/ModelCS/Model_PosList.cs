/*
 * Holds one list row as five strings, which the constructor sets in the order idx, date, name,
 * phone, gb; the properties can still be set afterwards.
 */
namespace MivaLia.ModelCS
{
    // 회원가입 리스트 한 줄
    public class Model_PosList
    {
        public Model_PosList(string idx, string date, string name, string phone, string gb)
        {
            M_Idx = idx;
            M_Date = date;
            M_Name = name;
            M_Phone = phone;
            M_Gb = gb;
        }

        public string M_Idx { get; set; }
        public string M_Date { get; set; }
        public string M_Name { get; set; }
        public string M_Phone { get; set; }
        public string M_Gb { get; set; }
    }
}
