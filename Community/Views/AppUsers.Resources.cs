using Xamarin.Forms;

namespace Community.Views
{
    public partial class AppUsers : ContentPage
    {
        /// <summary>
        /// The app's texts: inside the page, Resources.X means these rather than the page's
        /// ResourceDictionary.
        /// </summary>
        private new class Resources : AppResources.Resources { }

        /// <summary>
        /// The row template InitializeComponent names: the user cell of AppUsers.3.
        /// </summary>
        private ViewCell CreateUserRow()
        {
            return CreateUserCell();
        }
    }
}
