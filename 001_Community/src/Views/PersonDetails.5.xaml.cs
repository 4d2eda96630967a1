using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonDetails : ContentPage
    {
        /// <summary>
        /// Code-behind for the member details page; layout comes from compiled XAML.
        /// </summary>
        public PersonDetails()
        {
            // Builds the XAML-defined controls; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
