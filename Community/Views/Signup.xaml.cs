/*
 * Event handlers for a signup page that tie its pickers and entries to server lookups. The
 * resident-city picker sets the reference number's maximum length and country code, and the
 * text-changed handler unfocuses the entry once that length is reached. On focus loss, the
 * reference number is sent with the native city, resident city and community ids, and the first
 * match is kept in mDatas. The community-area picker loads the group picker, and resending an OTP
 * uses the selected city's country code.
 */
using Community.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace Community.Views
{
    public partial class Signup : ContentPage
    {
        private async void RefMobileNo_Unfocused(object sender, FocusEventArgs e)
        {
            // A null Text passes this check; the null case is handled below by the null-coalescing
            // fallback.
            if (RefMobileNo.Text != "")
            {
                overlay.IsVisible = true;
                try
                {
                    // With no selection, SelectedIndex is -1 and indexing Items throws, and an
                    // unmatched name gives a null FirstOrDefault; both errors land in the catch
                    // below and are shown as an alert.
                    int NativeCityId = PickerNative.FirstOrDefault(x => x.cityname.Equals(picNative.Items[picNative.SelectedIndex])).cityid;
                    int CommunityId = PickerCommunity.FirstOrDefault(x => x.communityalias.Equals(PicCommunity.Items[PicCommunity.SelectedIndex])).communityid;
                    int ResidentCityId = PickerCity.FirstOrDefault(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).cityid;
                    // Doubling single quotes keeps the number inside the one quoted argument, and
                    // the result is then URL-escaped for the query string.
                    string refMobileNo = Uri.EscapeDataString((RefMobileNo.Text ?? "").Replace("'", "''"));
                    HttpClient request = new HttpClient();
                    var results = await (await request.PostAsync(InitData.URL + "sql/GetJsonResult?query=sp_getnativeidfromMobileNo '" + refMobileNo + "'," + NativeCityId.ToString() + "," + ResidentCityId.ToString() + "," + CommunityId.ToString(), null)).Content.ReadAsStringAsync();
                    // An empty reply means no match. A reply of an empty JSON array is not empty,
                    // so it sets mDatas to null through FirstOrDefault.
                    if (results != "")
                    {
                        ObservableCollection<ClassRefMobileNo> data = new ObservableCollection<ClassRefMobileNo>(JsonConvert.DeserializeObject<List<ClassRefMobileNo>>(results));
                        mDatas = data.FirstOrDefault();
                    }
                    else
                    {
                        mDatas = new ClassRefMobileNo();
                        RefMobileNo.Text = "";
                        await DisplayAlert("Error", "Reference Mobile no. not exists", "Close");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Close");
                }
                // Runs after both success and a caught error, so the overlay never stays visible.
                overlay.IsVisible = false;
            }
        }
        private void picNative_SelectedIndexChanged(object sender, EventArgs e)
        {
            string data = picNative.Items[picNative.SelectedIndex];
        }

        private void picCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            // For a city with mobiledigit 10 and countrycode "91", the entry accepts 10 characters
            // and the label shows "+91".
            int characters = PickerCity.FirstOrDefault(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).mobiledigit;
            RefMobileNo.MaxLength = characters;
            TXTCountryCode.Text = "+" + PickerCity.FirstOrDefault(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).countrycode;
        }

        private void RefMobileNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against indexing Items with -1 before any city is chosen.
            if (picCity.SelectedIndex < 0) return;
            int characters = PickerCity.FirstOrDefault(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).mobiledigit;
            // Unfocus raises the entry's Unfocused event, so a complete number triggers the lookup
            // without the user leaving the field.
            if (RefMobileNo .Text.Length == characters)
            {
                RefMobileNo.Unfocus();
            }
        }

        private void BTNResendOtp_Clicked(object sender, EventArgs e)
        {
            if (picCity.SelectedIndex < 0) return;
            string countrycode = PickerCity.FirstOrDefault(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).countrycode;
            sendOTP(countrycode, MobileNo.Text);
        }

        private async void PicCommunityArea_SelectedIndexChanged(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient request = new HttpClient();
                var results = await (await request.PostAsync(InitData.URL + "community/GetGroupTitle?grouparea=" + PicCommunityArea.Items[PicCommunityArea.SelectedIndex] + "&appsid=" + InitData.AppsIdentityName, null)).Content.ReadAsStringAsync();
                List<ClassCommunityGroup> pickerData = JsonConvert.DeserializeObject<List<ClassCommunityGroup>>(results);
                PickerCommunityGroup = new ObservableCollection<ClassCommunityGroup>(pickerData);
                // An empty result leaves the group picker's previous items in place.
                if (PickerCommunityGroup.Count > 0)
                {
                    PicCommunityGroup.ItemsSource = PickerCommunityGroup;
                    // A single group is selected automatically.
                    if (PickerCommunityGroup.Count == 1)
                    {
                        PicCommunityGroup.SelectedIndex = 0;
                    }
                    // The help URL always comes from the first group returned.
                    InitData.HelpURL = PickerCommunityGroup.FirstOrDefault().helpurl;
                }               
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }
    }
}
