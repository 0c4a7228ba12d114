/*
 * Shows the shared user id in a header label, and on logout blanks the shared user fields and
 * replaces the app's root page with a login page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivaLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderNavigationBar : StackLayout
    {
        public HeaderNavigationBar()
        {
            InitializeComponent();
            // Read once at construction, so later changes to Uid don't update this label.
            L_User.Text = Common_Datas.Uid;
        }

        private void Tapped_Logout(object sender, EventArgs e)
        {
            Common_Datas.Uid = string.Empty;
            Common_Datas.Uphone = string.Empty;
            Common_Datas.Upw = string.Empty;
            Common_Datas.Uchange = string.Empty;
            Common_Datas.Ugroup = string.Empty;
            Common_Datas.Udept = string.Empty;
            // Replacing MainPage drops the whole old navigation stack, so Back can't return to
            // pages from the ended session.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
