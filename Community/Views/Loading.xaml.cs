/*
 * Shows a loading page that asks the server for a theme record matching the device's light or dark
 * mode. It copies that record's colors, splash image and label into app-wide resources and the
 * page, and saves store version data in InitData. It then looks up the location and opens the
 * dashboard. GetTheme starts from the constructor without being awaited, so the page is built
 * before the request ends. Any failure while fetching or applying the theme is swallowed, and the
 * app continues with whatever resources were already in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loading : ContentPage
    {
        public Loading()
        {
            InitializeComponent();
            // GetTheme is async void, so the constructor returns at its first await, and
            // exceptions from the location lookup or dashboard opening are not caught here.
            GetTheme();
        }

        async void GetTheme()
        {
            try
            {
                PowerBy.WidthRequest = 100;
                PowerBy.Source = ImageSource.FromResource("Community.Images.hplogo.png");
                var currentTheme = Application.Current.RequestedTheme;

                // The request is a POST with every parameter in the query string. The mode is the
                // RequestedTheme enum name upper-cased, such as "DARK" or "LIGHT". A null response
                // skips all theming and goes straight to the location lookup.
                var response = await InitData.GetDataFromHostUrl(InitData.URL + "misc/GetTheme?appidentityname="+InitData.AppsIdentityName+ "&thememode="+ currentTheme.ToString().ToUpper()+ "&loginid="+ InitData.LoginID, "Post");
                if (response != null)
                {
                    // If the body is the JSON literal null, the collection constructor throws, and
                    // the empty catch below takes it.
                    ObservableCollection<ClassTheme> themes = new ObservableCollection<ClassTheme>(JsonConvert.DeserializeObject<List<ClassTheme>>(await response.Content.ReadAsStringAsync()));
                    if (themes.Count > 0)
                    {
                        // Only the first record is applied, and any further records are ignored.
                        var _data = themes.FirstOrDefault();
                        SplashImage.Source = _data._iconfile;
                        SplashImage.WidthRequest = 256;
                        SplashImage.HeightRequest = 256;
                        // On any other platform StoreVersion keeps its prior value. The server sends
                        // the version with a dot whatever the phone's language.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // decimal.Parse throws on a null or malformed string. That ends the
                            // shared try block here, so none of the colors, background or label
                            // get set. For example, "2.5" parses to 2.5m.
                            InitData.StoreVersion = decimal.Parse(_data.ver_android, System.Globalization.CultureInfo.InvariantCulture); 
                        }
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            InitData.StoreVersion = decimal.Parse(_data.ver_ios, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        InitData.iosappstoreid = _data.appleid;
                        InitData.verdiff = _data.verdiff;

                        // Colors are stored as Color objects under fixed keys, so views that
                        // reference these keys get the server values. The four dashboard and
                        // list-row entries just below are stored as the raw strings instead.
                        Application.Current.Resources["NavigationPrimary"] = Color.FromHex(_data.navigationprimary);
                        Application.Current.Resources["NavbarTextColor"] = Color.FromHex(_data.navbartextcolor);
                        Application.Current.Resources["Dashboard01"] = _data.dashboard01;
                        Application.Current.Resources["Dashboard02"] = _data.dashboard02;
                        Application.Current.Resources["ListviewEvenRow"] = _data.listviewevenrow;
                        Application.Current.Resources["ListviewOddRow"] = _data.listviewoddrow;
                        Application.Current.Resources["EditTextColor"] = Color.FromHex(_data.edittextcolor);
                        Application.Current.Resources["EditBackground"] = Color.FromHex(_data.editbackground);
                        Application.Current.Resources["DarkTextColor"] = Color.FromHex(_data.darktextcolor);
                        Application.Current.Resources["LightTextColor"] = Color.FromHex(_data.lighttextcolor);
                        Application.Current.Resources["InverseTextColor"] = Color.FromHex(_data.inversetextcolor);
                        Application.Current.Resources["ButtonColor"] = Color.FromHex(_data.buttoncolor);
                        Application.Current.Resources["GroupHeaderColor"] = Color.FromHex(_data.groupheadercolor);
                        Application.Current.Resources["MenuBackGround"] = Color.FromHex(_data.menubackground);
                        Application.Current.Resources["MenuTextColor"] = Color.FromHex(_data.menutextcolor);
                        Application.Current.Resources["SearchBackground"] = Color.FromHex(_data.searchbackground);
                        Application.Current.Resources["DashboardTextColor"] = Color.FromHex(_data.dashboardtextcolor);

                        // Background
                        if (currentTheme.ToString().ToUpper() == "DARK")
                        {
                            // In dark mode the background keys become empty strings. In light mode
                            // they name bundled image files, one for phones and one for tablets.
                            Application.Current.Resources["Background_Phone"] = "";
                            Application.Current.Resources["Background_Ipad"] = "";
                        }
                        else
                        {
                            Application.Current.Resources["Background_Phone"] = "background.png";
                            Application.Current.Resources["Background_Ipad"] = "background_ipad.png";
                        }

                        //Splash Text
                        splashlabel.Text = _data.splashlabel;
                    }
                }
            }
            catch (Exception) { }
           
            // This sits outside the try, so it runs whether theming succeeded, failed or was
            // skipped.
            await InitData.GetCurrentLocation();
            InitData.OpenDashboard(InitData.LoginID);

        }
      
        /// <summary>
        /// Holds one theme record as deserialized from the server's JSON list. The property names
        /// are the JSON field names.
        /// </summary>
        private class ClassTheme
        {
            public string ver_android { get; set; }
            public string ver_ios { get; set; }
            public string appleid { get; set; }
            public int verdiff { get; set; }
            public string splashlabel { get; set; }
            public string splashimage { get; set; }
            public string navigationprimary { get; set; }
            public string navbartextcolor { get; set; }
            public string dashboard01 { get; set; }
            public string dashboard02 { get; set; }
            public string listviewevenrow { get; set; }
            public string listviewoddrow { get; set; }
            public string edittextcolor { get; set; }
            public string editbackground { get; set; }
            public string darktextcolor { get; set; }
            public string lighttextcolor { get; set; }
            public string inversetextcolor { get; set; }
            public string buttoncolor { get; set; }
            public string groupheadercolor { get; set; }
            public string menubackground { get; set; }
            public string menutextcolor { get; set; }
            public string searchbackground { get; set; }
            public string dashboardtextcolor { get; set; }


            /// <summary>
            /// Only an empty splashimage falls back to the bundled "splash.png". Any other value is
            /// appended to the server URL and converted to an ImageSource through the implicit Uri
            /// conversion. For example, "a.png" gives InitData.URL + "splash/a.png".
            /// </summary>
            public ImageSource _iconfile
            {
                get
                {
                    if (splashimage != "")
                    {
                        return new Uri(InitData.URL + "splash/" + splashimage);
                    }
                    else
                    {
                        return "splash.png";
                    }
                }
            }

        }
    }
}
