/*
 * Shows a square signature pad popup and, on save, closes it with the drawn signature as a PNG
 * stream for the caller.
 */
using System;
using System.IO;

using SignaturePad.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivaLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_Sign : Popup
    {
        public Pop_Sign()
        {
            // The square's side is the shorter screen dimension, so 400 by 800 gives 400 by 400.
            if (App.ScreenWidth < App.ScreenHeight)
                this.Resources["dPopSize"] = new Size(App.ScreenWidth, App.ScreenWidth);
            else
                this.Resources["dPopSize"] = new Size(App.ScreenHeight, App.ScreenHeight);

            InitializeComponent();
            B_Save.IsEnabled = true;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Disabled before the await so another tap cannot start a second save.
            B_Save.IsEnabled = false;
            var signature = await MainSignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
            Dismiss((MemoryStream)signature);
        }
    }
}
