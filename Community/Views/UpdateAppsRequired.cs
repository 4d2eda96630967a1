/*
 * Tells the user which app version is required and offers one button that opens the store listing
 * for the running platform. Any failure to launch is reported in an alert.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Tells that a newer version of the app is required and opens its store page.
    /// </summary>
    public class UpdateAppsRequired : ContentPage
    {
        Label LBLVersion;
        Button BtnUpdate;

        public UpdateAppsRequired(decimal version)
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            // string.Format uses the current culture, so a decimal 2.5 may show as "2,5" where the
            // comma is the decimal separator.
            LBLVersion = new Label
            {
                Text = string.Format("New Version {0} is required\nPlease update it from Store", version),
                HorizontalTextAlignment = TextAlignment.Center
            };
            LBLVersion.SetDynamicResource(StyleProperty, "LabelTitleBold");
            BtnUpdate = new Button { Text = "Update" };
            BtnUpdate.SetDynamicResource(StyleProperty, "ThemeButton");
            BtnUpdate.Clicked += BtnUpdate_Clicked;
            Content = new StackLayout { VerticalOptions = LayoutOptions.Center, Padding = new Thickness(20), Spacing = 20, Children = { LBLVersion, BtnUpdate } };
        }

        async void BtnUpdate_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only iOS and Android are handled; on any other platform the tap does nothing.
                // iOS builds the link from InitData.iosappstoreid, and Android uses
                // AppsIdentityName as the package id.
                if (Device.RuntimePlatform == "iOS")
                {
                    await Launcher.OpenAsync(new Uri("https://itunes.apple.com/us/app/apple-store/id" + InitData.iosappstoreid + "?mt=8"));
                }
                if (Device.RuntimePlatform == "Android")
                {
                    await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=" + InitData.AppsIdentityName));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }
    }
}
