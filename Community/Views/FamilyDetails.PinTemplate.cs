/*
 * Defines one static template, shared by every FamilyDetails page, that builds a fresh map pin for
 * each bound item.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        private static readonly DataTemplate PinItemTemplate = new DataTemplate(() =>
        {
            var pin = new Pin();
            // These paths are read from each item at runtime, so a misnamed property leaves the
            // pin's Position or Label unset.
            pin.SetBinding(Pin.PositionProperty, "currposition");
            pin.SetBinding(Pin.LabelProperty, "MyName");
            return pin;
        });
    }
}
