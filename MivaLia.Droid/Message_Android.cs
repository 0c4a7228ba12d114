/*
 * Registered with the Xamarin.Forms DependencyService, so shared code can show a short Android
 * toast through IMessage.
 */
using Android.Widget;
using MivaLia.CommonCS;
using Xamarin.Forms;

[assembly: Dependency(typeof(MivaLia.Droid.Message_Android))]
namespace MivaLia.Droid
{
    // 짧은 알림(Toast)
    public class Message_Android : IMessage
    {
        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
