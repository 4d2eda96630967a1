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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUsers : ContentPage {
        public AppUsers() {
            // Builds the controls declared in the XAML markup; named elements stay null until this
            // call runs.
            InitializeComponent();
        }
        protected override void OnAppearing() {
            base.OnAppearing();
        }
    }
}
