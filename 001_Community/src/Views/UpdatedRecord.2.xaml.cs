using Community.Views;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatedRecord : ContentPage
    {
        /// <summary>
        /// The constructor sets no BindingContext, so the XAML bindings resolve only once a caller
        /// assigns one.
        /// </summary>
        public UpdatedRecord()
        {
            InitializeComponent();
        }
    }
}
