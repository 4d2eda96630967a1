/*
 * Lets the logged-in person opt their family out, using a code sent by the server. The constructor
 * starts LoadData, which fetches the person's first record and shows its mobile number. Pressing
 * BtnSubmit1 runs SendOptOutCode, which keeps the returned code and family id in the two fields
 * and opens the code panel. BtnSubmit_Clicked then checks the typed code against the stored one
 * and posts the opt-out request. If the server returns a non-empty answer, it removes the saved
 * login and ends the app on iOS or Android.
 */
using Plugin.Media;
using System;
using System.Net.Http;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using Community.Pages;
using Xamarin.Forms.Xaml;
using Community.Controls;
using Community.AppResources;
using Community.Models;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Optout : ContentPage
    {
        /// <summary>
        /// Set by SendOptOutCode and compared with txtOTP.Text in BtnSubmit_Clicked.
        /// </summary>
        private string mOTP = "";
        /// <summary>
        /// Family id from the same SendCode answer, later sent in the opt-out URL.
        /// </summary>
        private int mFamilyID=0;
        public Optout()
        {
            InitializeComponent();
            // The title is reset from resources each time the page appears, not only once.
            this.Appearing += _Appring;
            // The help toolbar item is added only when a help URL is configured.
            if (InitData.HelpURL != "")
            {
                var myToolBarItem = new ToolbarItem();
                myToolBarItem = new ToolbarItem { IconImageSource = ImageSource.FromResource("Community.Images.icon_info.png") };
                myToolBarItem.Clicked += MnuHelp_Clicked;
                this.ToolbarItems.Add(myToolBarItem);
            }
            LoadData();
        }

        private void _Appring(object sender, EventArgs e)
        {
            Title = Community.AppResources.Resources.OptOut;
        }

        /// <summary>
        /// This is async void and is not awaited by the constructor, so the page shows while the
        /// request runs and the overlay covers it.
        /// </summary>
        private async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                string _url = InitData.URL + "Optout/GetFirstPerson?personid=" + InitData.LoginID.ToString(); 
                var client = new HttpClient();
                var response = await client.PostAsync(_url, null);
                var _response = await response.Content.ReadAsStringAsync();

                List<OptOutModel> _model = JsonConvert.DeserializeObject<List<OptOutModel>>(_response);
                // Only the first record is used. If the list is empty, the mobile field is left
                // unchanged and the overlay is hidden at the end.
                if (_model.Count > 0)
                {
                    txtMobileNo.Text = _model[0].mobileno;
                    overlay.IsVisible = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }

        private async void SendOptOutCode()
        {
            overlay.IsVisible = true;
            try
            {
                string _url = InitData.URL + "Optout/SendCode?personid=" + InitData.LoginID.ToString();
                var client = new HttpClient();
                var response = await client.PostAsync(_url, null);
                var _response = await response.Content.ReadAsStringAsync();
                // A null or malformed answer throws, and the catch shows the message instead of
                // opening the code panel.
                List<OptOutModel> _model = JsonConvert.DeserializeObject<List<OptOutModel>>(_response);
                if (_model.Count > 0)
                {
                    mOTP = _model[0].optoutcode;
                    mFamilyID = _model[0].familyid;
                    // For country code "91" the user is told to check the mobile number, and for
                    // any other code the email address.
                    if (_model[0].countrycode == "91")
                    {
                        await DisplayAlert("Info", "Check OPT OUT Code on your mobile " + _model[0].mobileno, "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Info", "Check OPT OUT Code on your email " + _model[0].emailid, "Ok");
                    }
                    // Clears any earlier entry before the panel opens.
                    txtOTP.Text = "";
                    overlay.IsVisible = false;
                    OTPPage.IsVisible = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }

        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            // The typed code is checked only on the device, against the value stored from
            // SendCode.
            if (mOTP == txtOTP.Text)
            {
                overlay.IsVisible = true;
                try
                {
                    string _url = InitData.URL + "Optout?familyid=" + mFamilyID.ToString()+"&personid="+InitData.LoginID.ToString()+"&membername="+InitData.UserName;
                    var client = new HttpClient();
                    var response = await client.PostAsync(_url, null);
                    var _response = await response.Content.ReadAsStringAsync();
                    List<OptOutFamilyModel> _model = JsonConvert.DeserializeObject<List<OptOutFamilyModel>>(_response);
                    // An empty answer means the server did not opt the family out: the login stays.
                    if (_model.Count == 0)
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("Error", "Opt out failed", "Close");
                        return;
                    }
                    // Removing LoginID and saving the properties stores the logout before the
                    // process is ended below.
                    Application.Current.Properties.Remove("LoginID");
                    await Application.Current.SavePropertiesAsync();
                    // The app is ended on iOS by aborting the current thread and on Android by
                    // Environment.Exit.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        System.Threading.Thread.CurrentThread.Abort();
                    }
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        System.Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Close");
                }
                // Reached after an exception, or when the platform is neither iOS nor Android.
                overlay.IsVisible = false;
                return;
            }
            else
            {
                await DisplayAlert("Error", "Wrong Code", "Close");
            }
        }

        /// <summary>
        /// Hides the panel only. The stored code and family id are kept.
        /// </summary>
        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            OTPPage.IsVisible = false;
        }

        private void BtnSubmit1_Clicked(object sender, EventArgs e)
        {
            // Disabling the button before the request stops further taps from sending more codes
            // while this page is open.
            BtnSubmit1.IsEnabled = false;
            SendOptOutCode();
        }

        private void MnuHelp_Clicked(object sender, EventArgs e)
        {
            // The help page address is the help base URL plus "optout" and the current app
            // language.
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "optout?language=" + InitData.AppLanguage));
        }
    }
}
