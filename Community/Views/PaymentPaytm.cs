// Billing stand-in: the Paytm payment gateway is not part of this app's build. The page shows the
// order and its amount; the payment always answers unpaid, the page says so and goes back.
// Nothing here can make a payment paid.
using System;
using Xamarin.Forms;

namespace Community.Views
{
    public class PaymentPaytm : ContentPage
    {
        Label LBLOrder;
        Label LBLAmount;
        string mOrderRef;
        string mAmount;

        public PaymentPaytm(string personid, string orderref, string amount, string merchant, string callbackurl)
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            Title = "Payment";
            mOrderRef = orderref;
            mAmount = amount;
            LBLOrder = new Label { Text = "Order : " + orderref };
            LBLOrder.SetDynamicResource(StyleProperty, "LabelTitleBold");
            LBLAmount = new Label { Text = "Amount : " + amount };
            LBLAmount.SetDynamicResource(StyleProperty, "LabelTitleBold");
            Content = new StackLayout { VerticalOptions = LayoutOptions.Center, Padding = new Thickness(20), Children = { LBLOrder, LBLAmount } };
            Appearing += _Appring;
        }

        async void _Appring(object sender, EventArgs e)
        {
            Appearing -= _Appring;
            try
            {
                await DisplayAlert("Payment", "Payment of " + mAmount + " for order " + mOrderRef + " is unpaid", "Ok");
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }
    }
}
