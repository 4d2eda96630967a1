/*
 * Shows one sign-up request read-only. The constructor builds five labels with an overlay over
 * them, and then LoadData posts the signupid. The first record of the reply fills the labels. Any
 * failure is shown in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Community.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Shows one sign-up request as the server holds it.
    /// </summary>
    public class SignupInfo : ContentPage
    {
        Label LBLName;
        Label LBLMobile;
        Label LBLEmail;
        Label LBLCommunity;
        Label LBLCommunityArea;
        ContentView overlay;

        public SignupInfo(int signupid)
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            Title = "Sign Up";
            LBLName = new Label();
            LBLMobile = new Label();
            LBLEmail = new Label();
            LBLCommunity = new Label();
            LBLCommunityArea = new Label();
            var main = new StackLayout { Padding = new Thickness(20), Children = { LBLName, LBLMobile, LBLEmail, LBLCommunity, LBLCommunityArea } };
            AbsoluteLayout.SetLayoutBounds(main, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(main, AbsoluteLayoutFlags.All);
            overlay = new ContentView { IsVisible = false, Content = new ActivityIndicator { IsRunning = true } };
            overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");
            Content = new AbsoluteLayout { Children = { main, overlay } };
            // Runs without being awaited: the page appears with empty labels, and they fill in
            // when the reply arrives.
            LoadData(signupid);
        }

        async void LoadData(int signupid)
        {
            overlay.IsVisible = true;
            try
            {
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "signup/get?signupid=" + signupid.ToString(), null);
                // The server replies with a list and only its first entry is used. An empty list
                // leaves the labels blank, and a body of "null" makes FirstOrDefault throw, which
                // ends in the error alert.
                var data = JsonConvert.DeserializeObject<List<ClassSignUp>>(await response.Content.ReadAsStringAsync()).FirstOrDefault();
                if (data != null)
                {
                    // A null part is concatenated as empty, so a missing middle name gives "A  B"
                    // with two spaces.
                    LBLName.Text = data.fname + " " + data.mname + " " + data.lname;
                    LBLMobile.Text = AppResources.Resources.MobileNo + " +" + data.countrycode + " " + data.mobileno;
                    LBLEmail.Text = data.emailid;
                    LBLCommunity.Text = AppResources.Resources.Community + " : " + data.communityname + ", " + data.communityalias;
                    LBLCommunityArea.Text = AppResources.Resources.CommunityArea + " : " + data.communityarea + " " + data.communitygroup;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }
    }
}
