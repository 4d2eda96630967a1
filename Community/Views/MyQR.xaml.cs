/*
 * Shows a member's QR code holding a profile link and lets the user share it as an image. The code
 * value is the data scheme, "://profile/" and the encrypted person ID. The share toolbar button
 * reveals the name label and bar, hides the navigation bar, screenshots the screen, writes it to a
 * PNG in the documents folder, opens the share sheet and then restores the layout.
 */
using Community.Controls;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyQR : ContentPage
    {
        private double mPersonID;
        public MyQR(double personID,string mMemberName,string nativename)
        {
            InitializeComponent();
            mPersonID = personID;
            // A "0" is prepended before encryption, so ID 42 encrypts the text "042".
            MyQRCode.BarcodeValue = InitData.DataScheme+"://profile/"+ InitData.Encrypt("0"+personID.ToString());
            Title = mMemberName;
            lblMemberName.Text = mMemberName;

            var shareItem = new ToolbarItem();
            shareItem = new ToolbarItem
            {

                IconImageSource = "icon_toolbar_forward.png"


            };
            shareItem.Clicked += BTNShare_Clicked;
            ToolbarItems.Add(shareItem);


        }
        private void _Appring(object sender, EventArgs e)
        {

        }
       

        async void BTNShare_Clicked(object sender, EventArgs e)
        {
            lblMemberName.IsVisible = true;
            BTNBar.IsVisible = true;
            // The layout changes before capture so the screenshot shows the name and bar without
            // the navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
            try
            {
                var bytes = await Plugin.Screenshot.CrossScreenshot.Current.CaptureAsync();
                var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                documentsPath = Path.Combine(documentsPath, "QRCode.png");
                await File.WriteAllBytesAsync(documentsPath, bytes);
                await Share.RequestAsync(new ShareFileRequest { File = new ShareFile(documentsPath) });
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "ok");
            }
            // This runs after the catch, so the layout is restored even when capture, writing or
            // sharing fails.
            NavigationPage.SetHasNavigationBar(this, true);
            BTNBar.IsVisible = false;
            lblMemberName.IsVisible = false;
        }
    }
}
