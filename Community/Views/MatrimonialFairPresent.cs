/*
 * Shows a fair's details text with a Register button that posts a form to
 * Events/RegisterMatrimonialMember under InitData.URL. The form carries the fair ID from the
 * constructor and the signed-in InitData.LoginID as both person and registrant. A busy overlay
 * covers the page while the request runs. The reply body decides the message: any text is shown as
 * is, and an empty body counts as success.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Shows a matrimonial fair and registers the signed-in member for it.
    /// </summary>
    public class MatrimonialFairPresent : ContentPage
    {
        int mFairID;
        Label LBLDetails;
        Button BtnRegister;
        ContentView overlay;

        public MatrimonialFairPresent(int fairid, string details)
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            mFairID = fairid;
            LBLDetails = new Label { Text = details };
            LBLDetails.SetDynamicResource(StyleProperty, "LabelTitleBold");
            BtnRegister = new Button { Text = "Register" };
            BtnRegister.SetDynamicResource(StyleProperty, "ThemeButton");
            BtnRegister.Clicked += BtnRegister_Clicked;
            var main = new ScrollView { Content = new StackLayout { Padding = new Thickness(20), Spacing = 20, Children = { LBLDetails, BtnRegister } } };
            // Proportional bounds 0,0,1,1 with all flags make the scroll view fill the
            // AbsoluteLayout; the overlay, added after it, draws on top.
            AbsoluteLayout.SetLayoutBounds(main, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(main, AbsoluteLayoutFlags.All);
            overlay = new ContentView { IsVisible = false, Content = new ActivityIndicator { IsRunning = true } };
            overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");
            Content = new AbsoluteLayout { Children = { main, overlay } };
        }

        async void BtnRegister_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("fairid", mFairID.ToString()),
                    new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("registerby", InitData.LoginID.ToString())
                });
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Events/RegisterMatrimonialMember", content);
                var result = await response.Content.ReadAsStringAsync();
                // Hidden here because the early return below skips the final hide; that final hide
                // covers the exception path.
                overlay.IsVisible = false;
                // PostAsync does not throw on an HTTP error status, so an error response's body
                // also arrives here and is shown as the message.
                if (result != "")
                {
                    await DisplayAlert("Message", result, "Ok");
                    return;
                }
                await DisplayAlert("Message", "Add Successfully...", "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }
    }
}
