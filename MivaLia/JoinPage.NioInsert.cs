/*
 * Database and validation helpers for the join page. NioInsert builds an INSERT statement from a
 * table name and a query suffix, binds the given parameters, runs it against the NioConn
 * connection and reports whether any row was written. CheckInputValues checks that the name,
 * phone, year, month and day fields and the I_Sign image are all filled before data is saved.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MySqlConnector;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.Extensions;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace MivaLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("JoinPage.xaml")]
    public partial class JoinPage : ContentPage
    {
        // 정보 저장
        async Task<bool> NioInsert(string TableName, string Query, Dictionary<string, object> Parameters)
        {
            using MySqlConnection Com_Conn = new MySqlConnection(WebServiceUrl.Instance.NioConn);
            using MySqlCommand Com_Comm = new MySqlCommand($"INSERT INTO {TableName}{Query}", Com_Conn);

            // A null dictionary runs the statement with no bound values.
            if (Parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in Parameters)
                {
                    // Each key must match a placeholder in Query, for example "@name" for a value
                    // written as "@name" in the VALUES part.
                    Com_Comm.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
            }

            await Com_Conn.OpenAsync();

            // The result is the affected row count, so 1 gives true and 0 gives false; errors from
            // opening or executing are not caught and reach the caller.
            int result = await Com_Comm.ExecuteNonQueryAsync();
            await Com_Conn.CloseAsync();
            if (result > 0)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Stops at the first empty field and returns false; text made only of spaces still passes.
        /// </summary>
        private bool CheckInputValues()
        {
            if (string.IsNullOrEmpty(E_Name.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(E_Phone.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(L_Year.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(L_Month.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(L_Day.Text))
            {
                return false;
            }

            // An image with no source set fails the check.
            if (I_Sign.Source == null)
            {
                return false;
            }           
            
            return true;
        }
    }
}
