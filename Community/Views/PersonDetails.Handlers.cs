/*
 * Event handlers for a person-details page: uploading a profile photo, opening a family edit page,
 * viewing and saving user-type rights, saving profile notes, opening help, and opening another
 * person's profile from a list. The photo and notes saves post to the server and then call
 * LoadData to refresh the page. Rights editing first fetches user types into PickerUserType, which
 * BtnSaveRights_Clicked later reads to turn the picker selection back into a numeric type. The
 * overlay is shown while each network request runs. Settings_Selection, AddEdit_Rights and
 * AddEdit_Notes are shown and hidden in place rather than opened as new pages.
 */
using Community.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using ZXing.Net.Mobile.Forms;
using Community.Helper;
using System.Text;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Type = System.Type;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Community.Views
{
    public partial class PersonDetails : ContentPage
    {
        /// <summary>
        /// Checks storage permission and asks for it if not yet granted, then picks a gallery
        /// photo, encodes it as Base64 and posts it as JSON with the person id and login id to
        /// familydetails/saveimage. If permission is denied, nothing more happens; if the pick is
        /// cancelled, the method returns before the overlay is shown.
        /// </summary>
        private async void btn_Upload_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (result != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Storage Permission", "Allow access your Storage", "OK");
                    }
                    // result is overwritten so the single Granted check below covers both the
                    // already-granted case and the newly-granted case.
                    result = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                if (result == PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsPickPhotoSupported || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Gallery", ":( No gallery avaialble.", "OK");
                        return;
                    }

                    // PhotoSize.Custom with CustomPhotoSize 50 scales the picked image to 50
                    // percent, and CompressionQuality 85 sets the JPEG quality; both shrink the
                    // file before it is buffered and Base64-encoded.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        SaveMetaData = true,
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = 50,
                        CompressionQuality = 85
                    });

                    if (file == null)
                        return;

                    var path = file.Path;

                    try
                    {
                        overlay.IsVisible = true;

                        var img = "";
                        // When path is empty, img stays empty, so photoimage is left unset on the
                        // model below and the post carries only personid and update_by.
                        if (path != "")
                        {
                            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                            // The whole file is read into memory in one buffer; Convert.ToInt32
                            // throws OverflowException for files over int.MaxValue bytes, and the
                            // inner catch reports that error.
                            byte[] imageArray = new byte[fs.Length];
                            fs.Read(imageArray, 0, Convert.ToInt32(fs.Length));

                            fs.Close();
                            img = System.Convert.ToBase64String(imageArray);
                        }

                        Uri uri = new Uri(string.Format(InitData.URL + "familydetails/saveimage", string.Empty));

                        ModelFamilyDetailsSet lst = new ModelFamilyDetailsSet();

                        lst.personid = (int)mDatas.personid;
                        if (img != "")
                        {
                            lst.photoimage = img;
                        }
                        lst.update_by = InitData.LoginID;

                        HttpClient httpClient = new HttpClient();
                        StringContent httpContent = new StringContent(JsonConvert.SerializeObject(lst, Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }), Encoding.UTF8, "application/json");
                        HttpResponseMessage send = await httpClient.PostAsync(uri, httpContent);
                        var result2 = await send.Content.ReadAsStringAsync();

                        overlay.IsVisible = false;

                        // Success is judged only from the response body by a case-insensitive
                        // substring match; for example "Image saved successfully" contains SUCCESS
                        // after ToUpper. Any other reply is shown to the user as is.
                        if (result2.ToUpper().Contains("SUCCESS"))
                        {
                            LoadData();
                            Settings_Selection.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert("Message", result2, "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("Error", ex.Message, "Close");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Gallery Not Available" + ex.Message, "OK");
            }
        }

        private void btn_Edit_Clicked(object sender, EventArgs e)
        {
            // Opens FamilyDetails for the current community, family and member name; the push is
            // not awaited, so the handler returns at once.
            Navigation.PushAsync(new FamilyDetails(mCommunityID, mFamilyID, mMemberName));
        }

        /// <summary>
        /// Fetches user types by sending a query name and the login id, joined by a space, as one
        /// query-string value, then fills the picker, preselects the person's current type and
        /// swaps Settings_Selection for the AddEdit_Rights panel. An empty reply or empty list
        /// leaves the panels as they were, and any exception only ends with the overlay hidden.
        /// </summary>
        private async void btn_Rights_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                var client = new System.Net.Http.HttpClient();
                var response = await client.GetAsync(InitData.URL + "sql/GetJsonResult?query=" + "GetUserTypeMst" + " " + InitData.LoginID.ToString());
                var json = await response.Content.ReadAsStringAsync();
                if (json != null && json != "")
                {
                    var lst = JsonConvert.DeserializeObject<List<ModelUserType>>(json);
                    PickerUserType = new ObservableCollection<ModelUserType>(lst);

                    if (PickerUserType.Count > 0)
                    {
                        usertype.ItemsSource = PickerUserType;
                        // mDatas.usertype is cast to int and then to decimal for the Equals match,
                        // and the matched type's name is then looked up in the picker's Items to
                        // get an index. If no type matches, FirstOrDefault returns null, the
                        // property access throws and the catch skips opening the panel.
                        usertype.SelectedIndex = usertype.Items.IndexOf(PickerUserType.FirstOrDefault(x => x.usertype.Equals((decimal)(int)mDatas.usertype)).usertypename.ToString());

                        Settings_Selection.IsVisible = false;

                        AddEdit_Rights.IsVisible = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Maps the selected picker name back to its numeric usertype through PickerUserType, so
        /// btn_Rights_Clicked must have filled that list first. It then posts personid and usertype
        /// form-encoded to appusers and shows the server's reply. With SelectedIndex at -1, the
        /// Items lookup throws and the catch shows the error.
        /// </summary>
        private async void BtnSaveRights_Clicked(object sender, EventArgs e)
        {
            try
            {
                overlay.IsVisible = true;

                var pickerValue = (int)PickerUserType.FirstOrDefault(x => x.usertypename.Equals(usertype.Items[usertype.SelectedIndex])).usertype;

                var formContent = new FormUrlEncodedContent(new[]
                {new KeyValuePair<string, string>("personid",mPersonID.ToString()), new KeyValuePair<string, string>("usertype", pickerValue.ToString())
                                });

                var client = new System.Net.Http.HttpClient();
                var response = await client.PostAsync(InitData.URL + "appusers", formContent);
                var result = await response.Content.ReadAsStringAsync();

                AddEdit_Rights.IsVisible = false;
                overlay.IsVisible = false;
                await DisplayAlert("Message", result, "Ok");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        private void BtnCloseRights_Clicked(object sender, EventArgs e)
        {
            AddEdit_Rights.IsVisible = false;
        }

        private void BtnMyNotes_Clicked(object sender, EventArgs e)
        {
            AddEdit_Notes.IsVisible = true;
        }

        private void BtnCloseNotes_Clicked(object sender, EventArgs e)
        {
            AddEdit_Notes.IsVisible = false;
        }

        /// <summary>
        /// Posts the person id, the logged-in family id and the notes text form-encoded to
        /// familydetails/SaveProfileNotes. On success it closes the notes panel and calls LoadData;
        /// the server's reply is not shown to the user. On failure the panel stays open.
        /// </summary>
        private async void BtnSaveNotes_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("personid",mPersonID.ToString()),
                new KeyValuePair<string, string>("notesfamilyid", InitData.FamilyID.ToString()),
                new KeyValuePair<string, string>("profilenotes",profilenotes.Text)
                                });

                var client = new System.Net.Http.HttpClient();
                var response = await client.PostAsync(InitData.URL + "familydetails/SaveProfileNotes", formContent);
                var result = await response.Content.ReadAsStringAsync();

                AddEdit_Notes.IsVisible = false;
                LoadData();
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            overlay.IsVisible = false;
        }

        private void MnuHelp_Clicked(object sender, EventArgs e)
        {
            // The help page address is built from the help base URL, the page name and the current
            // app language as a query parameter.
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "profileview?language=" + InitData.AppLanguage));
        }

        /// <summary>
        /// Opens the selected person's profile only when viewprofile is set. The selection is
        /// always cleared afterwards so tapping the same row again raises the event again; clearing
        /// it calls this handler once more with a null item, which the null check ignores.
        /// </summary>
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var datas = (ClsPrivar)e.SelectedItem;
                if (datas.viewprofile)
                {
                    Title = "";
                    Navigation.PushAsync(new PersonDetails((int)datas.personid, mSrchFrom));
                }
            }
            listPersonDetails.SelectedItem = null;
        }

    }
}
