/*
 * Shows the members of one family read-only. LoadData posts the logged-in person, the family id
 * and the app language, and binds the returned list. Selecting a row pushes that member's
 * PersonDetails page with "FAMILY" as its second argument.
 */
using Community.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    /// <summary>
    /// Read-only list of a family's members; a row opens that member's profile.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFamilyDetails : ContentPage
    {
        private int mFamilyID;

        public ViewFamilyDetails(int communityid, int familyid, string membername)
        {
            InitializeComponent();
            Title = membername;
            // Must be set before LoadData, which reads it when building the request.
            mFamilyID = familyid;
            LoadData();
        }

        private async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("familyid", mFamilyID.ToString()),
                    new KeyValuePair<string, string>("lang", InitData.AppLanguage)
                });

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "FamilyDetails/GetFamilyDetails", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                // A body of "null" makes the ObservableCollection constructor throw. The empty
                // catch below swallows that and any request error, and the list keeps its previous
                // source.
                ListDetail.ItemsSource = new ObservableCollection<ClsPrivar>(JsonConvert.DeserializeObject<List<ClsPrivar>>(DatasFromServer));
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var datas = (ClsPrivar)e.SelectedItem;
                // personid is cast to int. PushAsync is not awaited, and the selection is cleared
                // right after.
                Navigation.PushAsync(new PersonDetails((int)datas.personid, "FAMILY"));
            }
            ListDetail.SelectedItem = null;
        }
    }
}
