/*
 * Adds a private nested type to the PersonDetails page that carries a business's details as six
 * string properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonDetails : ContentPage
    {
        #region "===================  Bingings Defination  ======================"

        /// <summary>
        /// Its properties stay public with getters and setters so that bindings can read them and
        /// object initializers can fill them, even though only this page can use the class.
        /// </summary>
        private class businessinfo
        {
            public string categoryname { get; set; }
            public string businessname { get; set; }
            public string description { get; set; }
            public string businessaddress { get; set; }
            public string businessarea { get; set; }
            public string cityname { get; set; }
        }

        #endregion
    }
}
