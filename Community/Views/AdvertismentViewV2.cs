/*
 * Builds an ad page in code: a base64 image filling the space above a Close button. A one-shot
 * timer and the button both call CloseAdvt. CloseAdvt pops the page when it is on top, removes it
 * when it sits deeper in the stack, and does nothing once it has left the stack, so the second
 * caller is harmless.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Shows an advertisement image (Base64) and closes itself after the given seconds.
    /// </summary>
    public class AdvertismentViewV2 : ContentPage
    {
        Image AdvtImage;
        Button BtnClose;

        public AdvertismentViewV2(string advtimage, int seconds)
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            AdvtImage = new Image
            {
                Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(advtimage))),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            BtnClose = new Button { Text = AppResources.Resources.BTNClose };
            BtnClose.SetDynamicResource(StyleProperty, "ThemeButton");
            BtnClose.Clicked += BtnClose_Clicked;
            Content = new StackLayout { Padding = new Thickness(10), Children = { AdvtImage, BtnClose } };

            // Returning false makes the timer fire once only.
            Device.StartTimer(TimeSpan.FromSeconds(seconds), () =>
            {
                CloseAdvt();
                return false;
            });
        }

        void BtnClose_Clicked(object sender, EventArgs e)
        {
            CloseAdvt();
        }

        async void CloseAdvt()
        {
            // Any navigation exception is swallowed, so a late timer tick or a double close ends
            // quietly.
            try
            {
                // The timer may fire after the user closed the ad, or while another page covers it.
                if (Navigation.NavigationStack.LastOrDefault() == this)
                {
                    await Navigation.PopAsync();
                }
                else if (Navigation.NavigationStack.Contains(this))
                {
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
