/*
 * A Xamarin.Forms content page whose appearing handler adds nothing to the standard ContentPage
 * behaviour.
 */
using Community.Controls;
using Community.CSCode;
using Community.Model;
using Community.Model.Report;
using Community.Validations;
using Firebase.Crashlytics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views {
    public partial class AppUsers : ContentPage {
        /// <summary>
        /// Only forwards to the base implementation, so appearing behaves exactly as on a plain
        /// ContentPage.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
        }
    }
}
