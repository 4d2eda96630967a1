/*
 * A page that pops itself off the navigation stack whenever it appears, so showing it returns
 * straight to the previous page.
 */
using Community.Model;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Community.Views
{
    public class MessagingCommand : ContentPage
    {
        public MessagingCommand()
        {
            Appearing += _Appring;
        }
        private void _Appring(object sender, EventArgs e)
        {

            backtomainpage();

        }
        private async void backtomainpage()
        {

            await Navigation.PopAsync();
        }
      
    }
}
