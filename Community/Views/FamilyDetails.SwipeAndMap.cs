/*
 * Handles the swipe actions on family-member rows and a map panel for choosing a home position.
 * Separating posts the person's id to the server, reloads the list and shows the server's reply,
 * while adding to the fair copies height and weight into a panel and shows it. The map code shares
 * mLatitude and mLongitude: GetHomeLocation fills them from the typed address or device GPS when
 * they are zero, and map taps overwrite them before redrawing the pin. The current-location button
 * only fills the postal code and moves the camera.
 */
using Community.Controls;
using Community.Models;
using Community.Services;
using Community.ViewModels;
using Community.ViewModels.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        private async void SWP_seperate_Invoked(object sender, EventArgs e)
        {
            // The swipe item's binding context is the row's data object, and mID keeps its person
            // id in the page field.
            ModelFamilyDetails obj  = ((SwipeItem)sender).BindingContext as ModelFamilyDetails;
            mID = (int)obj.personid;
            try
            {
                // The overlay stays up while the request runs and is hidden on both the success
                // and the error path.
                overlay.IsVisible = true;
                FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("personid", mID.ToString()) });
                HttpClient httpClient = new HttpClient();
                // The reply body is shown to the user as-is; LoadData runs before the alert so the
                // list is refreshed behind it.
                var response = await httpClient.PostAsync(InitData.URL + "familydetails/Seperate", formContent);
                var result = await response.Content.ReadAsStringAsync();
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("", result, "Ok");
                return;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        private void SWP_AddinFair_Invoked(object sender, EventArgs e)
        {
            // Only the id and these two labels are set here; the panel just becomes visible.
            ModelFamilyDetails obj = ((SwipeItem)sender).BindingContext as ModelFamilyDetails;
            mID = (int)obj.personid;
            lblheight.Text = obj.height;
            lblweight.Text = obj.weight;

            AddInMatrimonialFair.IsVisible = true;
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            GetHomeLocation();
        }

        /// <summary>
        /// With zoom false, as after a map tap, the pin moves but the camera stays where the user
        /// left it.
        /// </summary>
        async void GetHomeLocation(bool zoom = true)
        {
            try
            {
                // A zero latitude counts as no position yet; once a position is set, the address
                // lookup and GPS are skipped.
                if (mLatitude == 0)
                {
                    // Builds "area, city, country", taking the country from the city list entry
                    // whose name matches the selected picker item.
                    string fulladdress = perarea.Text + ", " + PicCity.Items[PicCity.SelectedIndex] + ", " + PickerDatas_City.FirstOrDefault(x => x.cityname.Equals(PicCity.Items[PicCity.SelectedIndex])).country;
                    var results = await _geocoder.GetPositionsForAddressAsync(fulladdress);
                    // A geocoded match is used only if the area text is non-empty; otherwise GPS
                    // is tried, then the location settings are opened.
                    if (results.Count() > 0 && !string.IsNullOrEmpty(perarea.Text))
                    {
                        mLatitude = results.First().Latitude;
                        mLongitude = results.First().Longitude;
                    }
                    else if (InitData.isGPSAvailable)
                    {
                        Location clocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                        mLatitude = clocation.Latitude;
                        mLongitude = clocation.Longitude;
                    }
                    else
                    {
                        DependencyService.Get<ILocSettings>().OpenSettings();
                    }
                }

                // Checked again because the lookup above may leave the latitude at zero, as when
                // settings were opened; then no pin is drawn but the panel still opens.
                if (mLatitude != 0)
                {
                    LBLLatiLong.Text = string.Format("{0}: {1}, {2}: {3}", AppResources.Resources.Latitude, mLatitude, AppResources.Resources.Longitude, mLongitude);
                    Position homePosition = new Position(mLatitude, mLongitude);
                    // A new one-item list replaces ItemsSource, so the map shows a single pin.
                    var pinlist = new List<myCurrPlace>
                    {
                        new myCurrPlace {currposition = homePosition, MyName = ""},
                    };
                    myMaps.ItemsSource = pinlist;

                    var mapspan = MapSpan.FromCenterAndRadius(
                                     homePosition, Distance.FromMeters(100));

                    if (zoom)
                    {
                        myMaps.MoveToRegion(mapspan);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the map panel is shown anyway.
                System.Console.WriteLine("Error : " + ex.Message);
            }
            Cont_MAPS.IsVisible = true;
        }

        private void myMaps_MapClicked(object sender, MapClickedEventArgs e)
        {
            // The tapped point becomes the home position; since it is non-zero, GetHomeLocation
            // skips the lookup and just moves the pin.
            mLatitude = e.Position.Latitude;
            mLongitude = e.Position.Longitude;
            LBLLatiLong.Text = string.Format("{0}: {1}, {2}: {3}", AppResources.Resources.Latitude, mLatitude, AppResources.Resources.Longitude, mLongitude);
            GetHomeLocation(false);
        }

        private void BTNCloseMap_Clicked(object sender, EventArgs e)
        {
            Cont_MAPS.IsVisible = false;
        }

        private void BTN_Street_Clicked(object sender, EventArgs e)
        {
            myMaps.MapType = MapType.Street;
        }

        private void BTN_Satelite_Clicked(object sender, EventArgs e)
        {
            myMaps.MapType = MapType.Satellite;
        }

        private void BTN_Hybrid_Clicked(object sender, EventArgs e)
        {
            myMaps.MapType = MapType.Hybrid;
        }

        private async void BTN_CurrLocation_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The flag is read again after GetCurrentLocation instead of in an else branch, so
                // the same tap can continue.
                if (InitData.isGPSAvailable == false)
                {
                    DependencyService.Get<ILocSettings>().OpenSettings();
                    await InitData.GetCurrentLocation();
                }
                if (InitData.isGPSAvailable == true)
                {
                    // Uses high accuracy, unlike the medium accuracy in GetHomeLocation.
                    Location clocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));
                    // No fix: the postal code and the map stay as they are.
                    if (clocation == null) return;
                    var cLatitude = clocation.Latitude;
                    var cLongitude = clocation.Longitude;

                    IEnumerable<Placemark> placemarks = await Geocoding.GetPlacemarksAsync(cLatitude, cLongitude);

                    Placemark placemark = placemarks?.FirstOrDefault();

                    // The postal code comes from the first placemark or becomes null; the camera
                    // moves to a 50 m span, but mLatitude, mLongitude and the pin stay unchanged.
                    perpin.Text = placemark?.PostalCode;
                    var mapspan = MapSpan.FromCenterAndRadius(
                       new Position(cLatitude, cLongitude), Distance.FromMeters(50));
                    myMaps.MoveToRegion(mapspan);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }
    }
}
