/*
 * Shows the members recorded for the current warehouse (Common_Datas.Udept) in one of two lists,
 * split by the gb flag in m_memberlist, and lets the user move an entry from gb 0 to gb 1. The
 * constructor binds the command, loads the gb 0 list and picks font sizes from the screen width.
 * The two buttons recolour themselves and call Get_Member_Gb_No, which refills the shared m_list
 * and binds it to whichever collection view is shown. Member_Gb_Chage updates one row and then
 * reloads the gb 0 list. Any database exception replaces the app's main page with an ErrorPage.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MivaLia.ModelCS;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivaLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosCheckPage : ContentPage
    {
        public ICommand B_Command { get; set; }
        /// <summary>
        /// Shared by both lists and refilled by every query; the same instance is assigned as
        /// ItemsSource each time.
        /// </summary>
        public List<Model_PosList> m_list = new List<Model_PosList>(); 
        public PosCheckPage()
        {
            InitializeComponent();

            // Each list item passes its Model_PosList to Member_Gb_Chage through this command.
            B_Command = new Command<Model_PosList>(Member_Gb_Chage);
            // The page is its own binding context, so XAML bindings can reach B_Command.
            BindingContext = this;
            Get_Member_Gb_No("미등록 조회");

            // Widths below 800 get the smaller pair. For example, 720 gives SmallSize and
            // MicroSize, while 1080 gives LargeSize and SmallSize.
            if (App.ScreenWidth < 800)
            {
                this.Resources["dFontSize"] = Application.Current.Resources["SmallSize"];
                this.Resources["dmFontSize"] = Application.Current.Resources["MicroSize"];
            }
            else
            { 
                this.Resources["dFontSize"] = Application.Current.Resources["LargeSize"];
                this.Resources["dmFontSize"] = Application.Current.Resources["SmallSize"];
            }
        }

        private void B_Member_GB_Clicked(object sender, EventArgs e)
        {
            string sq = string.Empty; 
            // Any button whose text is not exactly "미등록 조회" is treated as the gb 1 query.
            if (((Button)sender).Text.Equals("미등록 조회"))
            {
                sq = "미등록 조회";
                B_Gb_No.BackgroundColor = Color.RoyalBlue;
                B_Gb_Yes.BackgroundColor = Color.Gray;
            }
            else
            {
                sq = "등록 조회";
                B_Gb_No.BackgroundColor = Color.Gray;
                B_Gb_Yes.BackgroundColor = Color.RoyalBlue;
            }
            Get_Member_Gb_No(sq);  
        }

        public void Get_Member_Gb_No(string b_name)
        {
            int i_gb = 0;
            string sq_limit = string.Empty;

            // "미등록 조회" selects gb 0 with no row limit. Any other value selects gb 1, capped at 300
            // rows.
            if (b_name.Equals("미등록 조회"))
            {
                L_GB_Y_Msg.IsVisible = false;
                F_List_Yes.IsVisible = false;
                F_List_No.IsVisible = true;

                i_gb = 0;
                sq_limit = string.Empty ;
                // Cleared first because the reload assigns the same m_list instance, so the view
                // sees a new source.
                CV_MemberList_No.ItemsSource = null; 
                b_name = "미등록 조회";
            }
            else
            {
                L_GB_Y_Msg.IsVisible = true;
                F_List_Yes.IsVisible = true;
                F_List_No.IsVisible = false;

                i_gb = 1;
                sq_limit = "LIMIT 300"; 
                CV_MemberList_Yes.ItemsSource = null; 
                b_name = "등록 조회";
            }

            MySqlConnection conn = new MySqlConnection(Common_Datas.connStr);
            try
            {
                conn.Open();
                // The interpolated parts are only the int 0 or 1 and a fixed LIMIT clause. The
                // warehouse value goes in as a parameter, and the gb column comes back as display
                // text.
                string sql = $"SELECT idx, name, phone, DATE_FORMAT(mdate, '%m월 %d일') AS mdate, if(gb = 0, '완료처리', '완료') AS gb FROM m_memberlist WHERE gb = {i_gb} AND warehouse = @warehouse ORDER BY wdate DESC {sq_limit}";
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@warehouse", Common_Datas.Udept);
                MySqlDataReader rd = comm.ExecuteReader();

                m_list.Clear();
                
                // With no rows, ItemsSource stays null from the reset above, so the list shows
                // empty.
                if (rd.HasRows)
                {
                    while (rd.Read())
                    { 
                        m_list.Add(new Model_PosList(rd["idx"].ToString(), rd["mdate"].ToString(), rd["name"].ToString(), rd["phone"].ToString(), rd["gb"].ToString()));
                    }

                    if (b_name.Equals("미등록 조회"))
                    {
                        CV_MemberList_No.ItemsSource = m_list; 
                    }
                    else
                    {
                        CV_MemberList_Yes.ItemsSource = m_list; 
                    }
                }
                conn.Close();
            }

            catch (Exception ex)
            {
                bool isConnected = Common_Datas.Network_Check();
                // The error page gets the network state, this method's full name, and the
                // exception text with single quotes turned into spaces.
                Application.Current.MainPage = new NavigationPage(new ErrorPage(isConnected, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
            }

            // Reached after the catch as well, so the connection is closed on the failure path
            // too.
            conn.Close();
        }

        private void Member_Gb_Chage(Model_PosList list)
        {
            MySqlConnection conn = new MySqlConnection(Common_Datas.connStr);
            try
            {
                conn.Open();
                // Only sets gb to 1; nothing here sets it back to 0.
                string sql = "UPDATE m_memberlist SET gb = 1 WHERE idx = @idx";
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@idx", list.M_Idx);
                comm.ExecuteReader();

                Android.Widget.Toast.MakeText(Android.App.Application.Context, "등록되었습니다.", Android.Widget.ToastLength.Short).Show();
                // Reloading the gb 0 list drops the entry that was just marked.
                Get_Member_Gb_No("미등록 조회");
                conn.Close();
            }

            catch (Exception ex)
            {
                bool isConnected = Common_Datas.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(isConnected, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
            }

            conn.Close();
        } 
    }
}
