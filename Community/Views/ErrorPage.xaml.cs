/*
 * Shows an error screen whose visible panel is chosen by a numeric code, and lets the user switch
 * the shared InitData API address between a fixed default and one read through FirebaseDB. After
 * either branch of the switch, the button handler reopens the dashboard for the current login.
 */
using Community.AppResources;
using Community.Helpers;
using Community.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        public ErrorPage(int errorno)
        {
            InitializeComponent();
            // Code 1 shows the host-unavailable panel and code 2 the maintenance panel; any other
            // value makes neither visible.
            switch (errorno)
            {
                case 1:
                    STK_HostUnavailable.IsVisible = true;
                    break;
                case 2:
                    STK_Maintenance.IsVisible = true;
                    break;
                default:
                    break;
            }
        }

        private async void BTN_ChangeSrv_Clicked(object sender, EventArgs e)
        {
            // On the default address, look up a stored address keyed by the lowercased identity
            // name; otherwise reset to the default.
            if (InitData.URL == "https://api-server.example/")
            { 
                try
                {
                    FirebaseDB firebaseHelper = new FirebaseDB();
                    ClassApiURL _URL = await firebaseHelper.GetURL("ApiURL", InitData.AppsIdentityName.ToLower());
                    if (_URL != null)
                    {
                        InitData.URL = _URL.url.ToString();
                        // HelpURL follows the address each way.
                        InitData.HelpURL = InitData.URL + "help/";
                    }
                    else
                    {
                        // With no stored entry, the current address is written instead and
                        // InitData.URL stays unchanged.
                        await firebaseHelper.AddURL("ApiURL", InitData.AppsIdentityName, InitData.URL);
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup leaves both addresses as they were, and the dashboard still
                    // opens.
                    await DisplayAlert("Error", ex.Message, "Close");
                }
            }
            else
            { 
                InitData.URL = "https://api-server.example/";
                InitData.HelpURL = InitData.URL + "help/";
            }
            InitData.OpenDashboard(InitData.LoginID);
        }
    }
}
