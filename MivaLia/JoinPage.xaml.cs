/*
 * Runs a membership sign-up form: the customer enters a name and phone number, agrees to the
 * personal-data prompt and signs in a popup, and the record is saved to a MySQL table. The phone
 * entry keeps 11 bare digits while focused and shows hyphens once it loses focus, and
 * ValidityCheck relies on that hyphenated 13-character form. The sign-up button and the Completed
 * event of the phone entry both run ValidityCheck, which also rejects a name and phone pair
 * already in the table. When that passes, they run Insert_Server. Insert_Server awaits
 * Upload_Photo, which posts a PNG screenshot and sets the shared b_up flag that decides whether
 * the row is inserted. Database or upload failures replace the app's main page with an ErrorPage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MivaLia
{
    public partial class JoinPage : ContentPage
    {
        /// <summary>
        /// Set by the radio buttons or the consent prompt. ValidityCheck refuses sign-up while it
        /// is false.
        /// </summary>
        bool b_yes = false;
        /// <summary>
        /// Written by Upload_Photo and read by Insert_Server right after awaiting it. The row is
        /// inserted only when it is true, and Clear_Data resets it.
        /// </summary>
        bool b_up = false;

        public JoinPage()
        {
            InitializeComponent();

            // On screens narrower than 800, the page-level font keys point to the app's smaller
            // size resources instead.
            if(App.ScreenWidth < 800)
            {
                Resources["dFontSize"] = Application.Current.Resources["SmallSize"];
                Resources["dhFontSize"] = Application.Current.Resources["MicroSize"];
            }

            // The page starts from the same state that the Clear button and a successful insert
            // restore.
            Clear_Data();
        }

        #region Focused, UnFocused, Completed 이벤트
        private void E_Name_Focused(object sender, FocusEventArgs e)
        {
            L_Name.Text = string.Empty;
        }

        private void E_Name_UnFocused(object sender, FocusEventArgs e)
        {
            // Spaces are removed from the name, so a name typed with spaces is checked and stored
            // without them. The cleaned text is then mirrored into L_Name.
            E_Name.Text = E_Name.Text.Replace(" ", string.Empty);
            L_Name.Text = E_Name.Text;
            L_Name.Focus();
        }

        private void E_Name_Completed(object sender, EventArgs e)
        {
            E_Name.Unfocus();
            L_Name.Text = E_Name.Text;
            E_Phone.Focus();
            // The caret is placed after the existing phone text, which is at least the "010"
            // prefix.
            E_Phone.CursorPosition = E_Phone.Text.Length;
        }
        #endregion

        #region RadioButton Changed
        private void RB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // b_yes follows the Value of the button that raised the event: "Yes" sets it and any
            // other value clears it.
            if (((RadioButton)sender).Value.ToString().Equals("Yes"))
                b_yes = true;
            else
                b_yes = false;
        }
        #endregion

        private async void Tapped_Sign(object sender, EventArgs e)
        {
            // The signature popup opens only while Common_Datas.B_InError is false.
            if(Common_Datas.B_InError.Equals(false))
            {
                var tappedResult = await this.Navigation.ShowPopupAsync(new Pop_Sign());

                // The popup result is cast to a MemoryStream. A null result clears the signature
                // image, and ValidityCheck then stops at the signature step.
                MemoryStream resultImage = (MemoryStream)tappedResult;

                if (resultImage == null)
                {
                    I_Sign.Source = null;
                }
                else
                {
                    I_Sign.Source = ImageSource.FromStream(() => resultImage);
                }
            }
        }

        private async void Clear_Clicked(object sender, EventArgs e)
        {
            // The form is reset only after the user confirms the dialog; cancelling leaves it as
            // it is.
            if(await DisplayAlert(Common_Datas.GetAppName, "작성한 내용을 초기화합니다.", "확인", "취소"))
            {
                Clear_Data();

                E_Name.Focus();
            }
        }

        /// <summary>
        /// 각각 데이터 초기화
        /// </summary>
        public void Clear_Data()
        {
            // The date labels are filled from the device clock at each reset.
            L_Year.Text = DateTime.Now.Year.ToString();
            L_Month.Text = DateTime.Now.Month.ToString();
            L_Day.Text = DateTime.Now.Day.ToString();

            E_Name.Text = string.Empty;
            // The phone entry restarts with the "010" prefix, which E_Phone_TextChanged also
            // restores when fewer than four characters remain.
            E_Phone.Text = "010";

            RB_Yes.IsChecked = false;
            RB_No.IsChecked = false;

            L_Name.Text = string.Empty;
            I_Sign.Source = null;

            b_yes = false;
            b_up = false;

            // A limit of 11 fits the bare digits. E_Phone_Unfocused raises it to 13 for the
            // hyphenated form.
            E_Phone.MaxLength = 11;

            E_Name.Unfocus();
            E_Phone.Unfocus();
            RB_Yes.Unfocus();
            RB_No.Unfocus();
            L_Name.Unfocus();
        }

        /// <summary>
        /// Returns true only when every form check passes and no row with the same name and phone
        /// exists. The checks run in order and stop at the first failure, which shows an Android
        /// toast; for the name and phone it also refocuses that entry.
        /// </summary>
        public bool ValidityCheck()
        {
            bool retval = false;

            // 이름, 번호, 서명 벨리데이션 체크
            if (string.IsNullOrEmpty(E_Name.Text))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "고객명을 작성해주세요.", Android.Widget.ToastLength.Short).Show();

                E_Name.Focus();
            }
            else if (string.IsNullOrEmpty(E_Phone.Text))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "휴대폰 번호를 작성해주세요.", Android.Widget.ToastLength.Short).Show();

                E_Phone.Focus();
            }
            else if (E_Phone.Text.Length != 13 || !E_Phone.Text.Substring(0, 3).Equals("010"))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "잘못된 휴대폰 번호입니다.\r\n다시 작성해주세요.", Android.Widget.ToastLength.Short).Show();

                E_Phone.Focus();
            }
            else if (!b_yes)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "개인정보의 제공에 미동의 시 가입할 수 없습니다.", Android.Widget.ToastLength.Short).Show();
            }
            else if (I_Sign.Source == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "서명란에 서명해주세요.", Android.Widget.ToastLength.Short).Show();
            }
            else
            {
                MySqlConnector.MySqlConnection conn = new MySqlConnector.MySqlConnection(Common_Datas.connStr);

                try
                {
                    conn.Open();

                    // 가입여부 체크
                    MySqlConnector.MySqlCommand cmd_check = new MySqlConnector.MySqlCommand("SELECT warehouse, DATE_FORMAT(mdate, '%Y-%m-%d') AS mdate FROM m_memberlist WHERE NAME = @name AND phone = @phone GROUP BY name, phone ", conn);
                    cmd_check.Parameters.AddWithValue("@name", E_Name.Text);
                    cmd_check.Parameters.AddWithValue("@phone", E_Phone.Text);
                    // Name and phone are passed as parameters. Any returned row means an earlier
                    // sign-up, so each row's date and warehouse is shown and retval stays false.
                    MySqlConnector.MySqlDataReader rdr_date = cmd_check.ExecuteReader();

                    if (rdr_date.HasRows)
                    {
                        while (rdr_date.Read())
                        {
                            DisplayAlert(Common_Datas.GetAppName, rdr_date["mdate"].ToString() + " " + rdr_date["warehouse"].ToString() + "에서 가입한 이력이 있습니다. \r중복가입은 불가능합니다.", "확인");
                        }
                    }
                    else
                    {
                        retval = true;
                    }
                    conn.Close();
                }
                catch (Exception ex)
                {
                    // An exception during the check replaces the main page with an ErrorPage. The
                    // page carries the network state, this method's full name and the exception
                    // text with single quotes turned into spaces, and the method returns false.
                    bool network_bool = Common_Datas.Network_Check();

                    App.Current.MainPage = new NavigationPage(new ErrorPage(network_bool, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " "), null, null));
                }

                conn.Close();
            }

            return retval;
        }

        private async void Insert_Clicked(object sender, EventArgs e)
        {
            if(ValidityCheck())
            {
                // 가입 is disabled until the insert ends, so a second tap cannot sign the same customer up twice.
                B_Insert.IsEnabled = false;
                activityIndicator.IsRunning = true;

                // Waits one second with the indicator running before the upload and insert start.
                await Task.Delay(1000);

                await Insert_Server();

                activityIndicator.IsRunning = false;
                B_Insert.IsEnabled = true;

                // Focus returns to the name entry after Insert_Server finishes, whatever its
                // outcome.
                E_Name.Focus();
            }
        }

        /// <summary>
        /// 서버로 데이터 전송
        /// </summary>
        /// <returns></returns>
        public async Task Insert_Server()
        {
            string image_name = string.Empty;

            MySqlConnector.MySqlConnection conn = new MySqlConnector.MySqlConnection(Common_Datas.connStr);

            try
            {
                // The connection is opened before the upload, so a failure to connect reaches the
                // ErrorPage without uploading anything.
                conn.Open();

                // The name is a 12-digit yyMMddHHmmss timestamp, an underscore and the phone text
                // as shown, e.g. "…_010-1234-5678.png". The same name is stored in the image
                // column under UploadUrl + "images/".
                image_name = DateTime.Now.ToString("yyMMddHHmmss") + "_" +  E_Phone.Text + ".png";

                await Upload_Photo(image_name);

                // b_up is read here, after Upload_Photo has finished setting it.
                if (b_up.Equals(true))
                {
                    MySqlConnector.MySqlCommand cmd_insert = new MySqlConnector.MySqlCommand("INSERT INTO m_memberlist(warehouse, name, phone, image, mdate, gb) VALUE (@warehouse, @name, @phone, @image, @mdate, 0)", conn);
                    cmd_insert.Parameters.AddWithValue("@warehouse", Common_Datas.Udept);
                    cmd_insert.Parameters.AddWithValue("@name", E_Name.Text);
                    cmd_insert.Parameters.AddWithValue("@phone", E_Phone.Text);
                    cmd_insert.Parameters.AddWithValue("@image", Common_Datas.UploadUrl + "images/" + image_name);
                    // mdate is stored as yyyy-MM-dd, the same shape the duplicate check reads back
                    // through DATE_FORMAT.
                    cmd_insert.Parameters.AddWithValue("@mdate", DateTime.Now.ToString("yyyy-MM-dd"));
                    cmd_insert.ExecuteReader();

                    conn.Close();

                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "가입되었습니다.", Android.Widget.ToastLength.Short).Show();

                    // A successful insert clears the form for the next customer, including b_up.
                    Clear_Data();
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                bool network_bool = Common_Datas.Network_Check();

                Application.Current.MainPage = new NavigationPage(new ErrorPage(network_bool, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " "), null, null));
            }

            conn.Close();
        }

        /// <summary>
        /// 서명 snapshot 서버로 전송
        /// </summary>
        /// <param name="upName"></param>
        /// <returns></returns>
        public async Task Upload_Photo(string upName)
        {
            // Captures the whole current screen, not only the signature image, and reads it back
            // as PNG.
            var screenshot = await Screenshot.CaptureAsync();

            using var stream = await screenshot.OpenReadAsync(ScreenshotFormat.Png);

            using HttpClient httpClient = new HttpClient(new HttpClientHandler());

            httpClient.BaseAddress = new Uri(Common_Datas.UploadUrl);

            using var form = new MultipartFormDataContent();

            var content = new StreamContent(stream);

            // The server receives the image in the multipart field "userfile", under the name
            // built by Insert_Server.
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "userfile", FileName = upName };
            
            form.Add(content);

            // Posted to upimg.php relative to Common_Datas.UploadUrl.
            HttpResponseMessage response = await httpClient.PostAsync("upimg.php", form);

            string responseString = response.Content.ReadAsStringAsync().Result;

            // Only a 200 status sets b_up. Otherwise it is cleared, and the ErrorPage below is
            // shown.
            if (response.EnsureSuccessStatusCode().StatusCode == System.Net.HttpStatusCode.OK)
            {
                Console.WriteLine("OK====> " + response.EnsureSuccessStatusCode().StatusCode);

                b_up = true;
            }
            else
            {
                Console.WriteLine("1====> " + form);
                Console.WriteLine("2====> " + response);
                Console.WriteLine("3====> " + response.Content.ReadAsStringAsync().Result);
                Console.WriteLine("4====> " + response.EnsureSuccessStatusCode().RequestMessage);
                Console.WriteLine("5====> " + responseString);

                b_up = false;
            }

            // 네트워크 오류
            if (!b_up)
            {
                bool netStatus = Common_Datas.Network_Check();

                Application.Current.MainPage = new NavigationPage(new ErrorPage(netStatus, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, response.EnsureSuccessStatusCode().RequestMessage.ToString().Replace("'", " "), null, null));
            }
        }

        #region Appearing, Back
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each time the page appears, the name entry takes focus and the phone entry gets back
            // its prefix and 11-character limit.
            E_Name.Focus();

            E_Phone.Text = "010";

            E_Phone.MaxLength = 11;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back button after the page is popped.
            Navigation.PopAsync();

            return true;
        }
        #endregion

        /// <summary>
        /// Completing the phone entry walks the whole flow: consent prompt, signature popup,
        /// ValidityCheck, a final confirmation, then Insert_Server.
        /// </summary>
        private async void E_Phone_Completed(object sender, EventArgs e)
        {
            E_Phone.Unfocus();

            if(await DisplayAlert(Common_Datas.GetAppName, "개인정보의 제공에 동의하십니까?", "확인", "취소"))
            {
                // Accepting sets consent directly and checks RB_Yes to match.
                b_yes = true;

                RB_Yes.IsChecked = true;
                RB_No.IsChecked = false;

                if (Common_Datas.B_InError.Equals(false))
                {
                    var tappedResult = await this.Navigation.ShowPopupAsync(new Pop_Sign());

                    MemoryStream resultImage = (MemoryStream)tappedResult;

                    if (resultImage == null)
                    {
                        I_Sign.Source = null;
                    }
                    else
                    {
                        I_Sign.Source = ImageSource.FromStream(() => resultImage);
                    }

                        if (ValidityCheck())
                        {
                            if (await DisplayAlert(Common_Datas.GetAppName, "확인을 누르면 가입 됩니다.", "확인", "취소"))
                            {
                                B_Insert.IsEnabled = false;
                                activityIndicator.IsRunning = true;

                                await Task.Delay(1000);

                                await Insert_Server();

                                activityIndicator.IsRunning = false;
                                B_Insert.IsEnabled = true;
                            }

                        E_Name.Focus();
                        }
                }
                else
                    return;
            }
            else
            {
                // Declining checks RB_No and clears consent, so ValidityCheck refuses sign-up
                // until consent is given.
                RB_Yes.IsChecked = false;
                RB_No.IsChecked = true;
                b_yes = false;
            }
        }

        public void Set_Hyphen(string new_str, string old_str = null, int cur_int = 0)
        {

        }

        /// <summary>
        /// Empty text, or text under four characters, is reset to "010", so deleting back to "01"
        /// yields "010". A non-digit character is undone by restoring the old text, unless the old
        /// text already held hyphens.
        /// </summary>
        private void E_Phone_TextChanged(object sender, TextChangedEventArgs e)
        {
            string new_str = e.NewTextValue;
            string old_str = e.OldTextValue;

            if (!string.IsNullOrEmpty(new_str))
            {
                if (new_str.Length < 4)
                {
                    E_Phone.Text = "010";

                    return;
                }
                if (!new_str.All(char.IsDigit) && !old_str.Contains("-"))
                {
                    E_Phone.Text = old_str;

                    return;
                }
            }
            else
            {
                E_Phone.Text = "010";

                return;
            }
        }

        private void E_Phone_Focused(object sender, FocusEventArgs e)
        {
            // The handler is detached around the rewrite and reattached at the end, so the text
            // change here does not pass through it.
            E_Phone.TextChanged -= E_Phone_TextChanged;

            int cur_int = E_Phone.CursorPosition;

            // Only the 13-character hyphenated form is stripped back to 11 digits for editing.
            if (E_Phone.Text.Length == 13)
            {
                E_Phone.Text = E_Phone.Text.Replace("-", "");

                E_Phone.MaxLength = 11;

                // This keeps the caret on the same digit after the hyphens are removed. Positions
                // 0 to 3 sit before both hyphens. Positions 4 to 8 lose one place and later
                // positions lose two. For example, a caret at 9 in "010-1234-5678" moves to 7.
                if (cur_int < 4)
                    E_Phone.CursorPosition = cur_int;
                else if(cur_int > 3 && cur_int < 9)
                    E_Phone.CursorPosition = cur_int - 1;
                else
                    E_Phone.CursorPosition = cur_int - 2;
            }

            E_Phone.TextChanged += E_Phone_TextChanged;
        }

        private void E_Phone_Unfocused(object sender, FocusEventArgs e)
        {
            // The handler is detached while hyphens are inserted. Otherwise its digit check would
            // see non-digit text replacing hyphen-free text and put the old text back.
            E_Phone.TextChanged -= E_Phone_TextChanged;

            // Only a full 11-digit number gets hyphens. Shorter input stays bare and so fails the
            // length check in ValidityCheck.
            if (E_Phone.Text.Length == 11)
            {
                // The limit is raised before the text is set, so the 13-character result is not
                // cut short.
                E_Phone.MaxLength = 13;

                // The second insert counts the first hyphen: "01012345678" becomes "010-12345678"
                // and then "010-1234-5678".
                E_Phone.Text = E_Phone.Text.Insert(3, "-").Insert(8, "-");
            }

            E_Phone.TextChanged += E_Phone_TextChanged;
        }
    }
}
