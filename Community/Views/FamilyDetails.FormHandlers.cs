/*
 * Handles the family details form's events: it takes or picks a profile photo, loads or removes
 * the stored photo, filters typed input, checks mobile numbers for duplicates, sends and checks an
 * OTP, shows or hides form sections based on picker choices, and runs the swipe actions that make
 * a member main or move them to another family. mID holds the current person id and is read by
 * photo removal, the duplicate check, the move and set-main; the swipe handlers overwrite it.
 * PicCity_SelectedIndexChanged sets mobiledigit and countrycode, which the mobile handlers read.
 * Mobileno_Unfocused sets mOTP, and txtOTP_TextChanged compares against it. Moving a member runs
 * as a chain: SWP_move_Invoked fills the native picker, its selection loads families into
 * PicNewFamily, and BtnSaveNewFamily_Clicked posts the chosen family.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using Community.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Linq;
using Community.Views.MyFamily;
using System.Reflection;

namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        /// <summary>
        /// Hides the selection panel, makes sure camera permission is granted, then takes a
        /// front-camera photo with cropping allowed. Plugin.Media reads CustomPhotoSize as a
        /// percentage, so the photo is scaled to 50% and saved at JPEG quality 85. Any exception
        /// shows an alert and leaves the current image unchanged.
        /// </summary>
        private async void btnFromCamera_Clicked(object sender, EventArgs e)
        {
            Image_Selection.IsVisible = false;
            try
            {
                // Checks the status first, so the system prompt only appears when permission is
                // not already granted.
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CameraPermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The explanation alert only appears when the platform reports that a
                    // rationale should be shown, for example after an earlier denial.
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera))
                    {
                        await DisplayAlert("Camera Permission", "Allow access your camera", "OK");
                    }
                    // status is reassigned so the Granted check below sees the user's answer; if
                    // the user denies, the method ends without any message.
                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.CameraPermission>();
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // Initialize must complete before the availability flags below are read.
                    await CrossMedia.Current.Initialize();
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                        return;
                    }

                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = 50,
                        CompressionQuality = 85,
                        DefaultCamera = CameraDevice.Front,
                        Directory = "DALMELIN",
                        Name = "photoimage.jpg",
                        AllowCropping = true

                    });
                    // A null file means the user cancelled the camera; imgPath and the shown image
                    // stay as they were.
                    if (file == null)
                        return;
                    // imgPath records the new file's location. The stream factory opens the file's
                    // stream and disposes the MediaFile wrapper before handing the stream to the
                    // image.
                    imgPath = file.Path;
                    myimg.Source = ImageSource.FromStream(() =>
                    {
                        var stream = file.GetStream();
                        file.Dispose();
                        return stream;
                    });
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Camera Not Available" + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Gallery version of the camera handler: it asks for storage permission instead, then
        /// picks a photo scaled to 50% at quality 85 and keeps its metadata.
        /// </summary>
        private async void btnFromGallary_Clicked(object sender, EventArgs e)
        {
            Image_Selection.IsVisible = false;
            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.StoragePermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        await DisplayAlert("Storage Permission", "Allow access your Storage", "OK");
                    }
                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.StoragePermission>();
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();
                    // Both picking and taking photos must be reported as supported; if either is
                    // not, the no-camera alert shows and nothing is picked.
                    if (!CrossMedia.Current.IsPickPhotoSupported || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                        return;
                    }

                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        SaveMetaData = true,
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = 50,
                        CompressionQuality = 85
                    });

                    // A null file means the user closed the gallery without choosing.
                    if (file == null)
                        return;
                    imgPath = file.Path;
                    myimg.Source = ImageSource.FromStream(() =>
                    {
                        var stream = file.GetStream();
                        file.Dispose();
                        return stream;
                    });

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Camera Not Available" + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Removes the stored photo for mID, then calls LoadImage to show the default icon and hide
        /// the delete button. LoadImage is async void, so it is not awaited and may still be
        /// running when this method hides the overlay.
        /// </summary>
        private async void BtnDeletePhoto_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            await InitData.RemoveProfileImage(mID);
            LoadImage(mID);
            Image_Selection.IsVisible = false;
            overlay.IsVisible = false;
        }

        private void BtnCancelPhoto_Clicked(object sender, EventArgs e)
        {
            Image_Selection.IsVisible = false;
        }
        /// <summary>
        /// Asks the sql endpoint for this person's photoimage and uses the first returned row. A
        /// null photo shows the embedded default icon, hides the delete button and sets PhotoImage
        /// to false. Otherwise it shows pImg, shows the delete button and sets PhotoImage to true.
        /// Errors are swallowed, and the overlay is hidden on every path.
        /// </summary>
        async void LoadImage(int personid)
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient httpclient = new HttpClient();
                HttpResponseMessage clintreply = await httpclient.GetAsync(InitData.URL + "sql?query=select personid, photoimage from familydetails where personid=" + personid.ToString());
                string stringData = await clintreply.Content.ReadAsStringAsync();
                // A body that is not a JSON list throws here or in the collection constructor, and
                // the empty catch leaves the current image in place.
                ObservableCollection<ModelGetPhotoImage> ResultImage = new ObservableCollection<ModelGetPhotoImage>(JsonConvert.DeserializeObject<List<ModelGetPhotoImage>>(stringData));
                if (ResultImage.Count > 0)
                {
                    ModelGetPhotoImage UI = ResultImage.FirstOrDefault();
                    if (UI.photoimage == null)
                    {
                        myimg.Source = ImageSource.FromResource("Community.Images.icon_profile.png", Assembly.GetExecutingAssembly());
                        btn_deletephoto.IsVisible = false;
                        PhotoImage = false;
                    }
                    else
                    {
                        myimg.Source = UI.pImg;
                        btn_deletephoto.IsVisible = true;
                        PhotoImage = true;
                    }
                }
                else
                {
                    // With no row for the person, imgPath is reset to empty and the image is not
                    // changed.
                    imgPath = "";
                }
            }
            catch (Exception)
            {

            }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Every edit re-applies the edit colours. Both resource keys must exist in the application
        /// resources, or the lookup throws.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).BackgroundColor = (Color)Application.Current.Resources["EditBackground"];
            ((Entry)sender).TextColor = (Color)Application.Current.Resources["EditTextColor"];
        }
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Editor)sender).BackgroundColor = (Color)Application.Current.Resources["EditBackground"];
            ((Editor)sender).TextColor = (Color)Application.Current.Resources["EditTextColor"];
        }

        /// <summary>
        /// Finds the cityid whose cityname matches the selected native, fetches that native's
        /// families and loads them into PicNewFamily, selecting the first one. Any failure is
        /// swallowed and only hides the overlay: no selection (index -1), no matching name, or a
        /// bad response.
        /// </summary>
        private async void PicNewNative_SelectedIndexChanged(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                int native;
                // When several cities share a name, FirstOrDefault picks the first, so its cityid
                // is the one used.
                native = (int)PickerDatas_Native.FirstOrDefault(x => x.cityname.Equals(PicNewNative.Items[PicNewNative.SelectedIndex])).cityid;
                HttpClient Client = new HttpClient();
                HttpResponseMessage Clientmessage = await Client.GetAsync(InitData.URL + "family?nativeid=" + native);
                string stringData = await Clientmessage.Content.ReadAsStringAsync();
                List<ModelFamilyMst> ResultData = JsonConvert.DeserializeObject<List<ModelFamilyMst>>(stringData);
                // The list is replaced even when empty. BtnSaveNewFamily_Clicked looks up the
                // family in this list, while PicNewFamily keeps its previous items when no
                // families come back.
                PickerDatas_FamilyMst = new ObservableCollection<ModelFamilyMst>(ResultData);
                if (PickerDatas_FamilyMst.Count > 0)
                {
                    PicNewFamily.ItemsSource = PickerDatas_FamilyMst;
                    PicNewFamily.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {

            }
            overlay.IsVisible = false;
        }
        private void BtnCancelNewFamily_Clicked(object sender, EventArgs e)
        {
            Move_Data.IsVisible = false;
        }
        /// <summary>
        /// The duplicate check runs once the length reaches mobiledigit; for example, with
        /// mobiledigit 10 it runs on the tenth digit. A duplicate clears the field, which raises
        /// this event again with length 0, so no check runs unless mobiledigit is 0.
        /// </summary>
        private async void Mobileno_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mobileno.Text.Length >= mobiledigit)
            {
                if (await CheckMobileNo(mobileno.Text, countrycode))
                {
                    await DisplayAlert("Error", "Duplicate Mobile No.", "Ok");
                    mobileno.Text = "";
                }
            }
        }
        /// <summary>
        /// Same as the mobile number check. MaxLength is not set here for this field, so every
        /// change at or past mobiledigit repeats the server call.
        /// </summary>
        private async void Alternateno_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (alternateno.Text.Length >= mobiledigit)
            {
                if (await CheckMobileNo(alternateno.Text, countrycode))
                {
                    await DisplayAlert("Error", "Duplicate Alternate No.", "Ok");
                    alternateno.Text = "";
                }
            }
        }

        /// <summary>
        /// Looks up the familyid whose membername matches the picked family, posts personid (mID)
        /// and familyid as form data, reloads the page data and shows the server's reply. A missing
        /// selection or an unmatched name throws, and the catch shows the error.
        /// </summary>
        private async void BtnSaveNewFamily_Clicked(object sender, EventArgs e)
        {
            try
            {
                overlay.IsVisible = true;
                int familyid = PickerDatas_FamilyMst.FirstOrDefault(x => x.membername.Equals(PicNewFamily.Items[PicNewFamily.SelectedIndex])).familyid;
                List<KeyValuePair<string, string>> postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("personid", mID.ToString()));
                postData.Add(new KeyValuePair<string, string>("familyid", familyid.ToString()));
                FormUrlEncodedContent content = new FormUrlEncodedContent(postData);
                HttpClient Client = new HttpClient();
                HttpResponseMessage clintreply = await Client.PostAsync(InitData.URL + "familydetails/MoveToAnotherFamily", content);
                string stringData = await clintreply.Content.ReadAsStringAsync();
                LoadData();
                overlay.IsVisible = false;
                // The reply text is shown as it comes back; the HTTP status code is not checked.
                await DisplayAlert("", stringData, "Ok");
                Move_Data.IsVisible = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// Calls checkduplicatemobile with the number, mID and the country code, and treats any
        /// returned row as a duplicate. Single quotes are doubled so each value stays inside its
        /// quoted literal; for example 12'3 becomes 12''3, and a null becomes an empty string. Any
        /// network or parse failure returns false, which callers treat as not a duplicate.
        /// </summary>
        async Task<bool> CheckMobileNo(string mobileno, string countrycode)
        {
            try
            {
                HttpClient httpclient = new HttpClient();
                string safeMobileNo = (mobileno ?? "").Replace("'", "''");
                string safeCountryCode = (countrycode ?? "").Replace("'", "''");
                var l = await httpclient.GetAsync(InitData.URL + "sql?query=checkduplicatemobile '" + safeMobileNo + "'," + mID + ",'" + safeCountryCode + "'");
                ObservableCollection<CheckMobileNo> ResultCnt = new ObservableCollection<CheckMobileNo>(JsonConvert.DeserializeObject<List<CheckMobileNo>>(await l.Content.ReadAsStringAsync()));
                if (ResultCnt.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private void BtnFairClose_Clicked(object sender, EventArgs e)
        {
            AddInMatrimonialFair.IsVisible = false;
        }
    
        private void BtnRegister_Clicked(object sender, EventArgs e)
        {
            AddMatrimonialFair();
        }

        /// <summary>
        /// Copies the selected city's mobiledigit and countrycode into fields, caps the mobile
        /// field's length, and appends "+" and the code to both phone labels; for example, code 44
        /// adds " +44". For any code other than "91" the resident type choice is shown. For "91" it
        /// is hidden and the residenttype with residentid 1 is selected.
        /// </summary>
        private void PicCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns early for index -1, which a picker reports when its selection is cleared.
            if (PicCity.SelectedIndex < 0) return;
            mobiledigit = (int)PickerDatas_City.FirstOrDefault(x => x.cityname.Equals(PicCity.Items[PicCity.SelectedIndex])).mobiledigit;
            countrycode = PickerDatas_City.FirstOrDefault(x => x.cityname.Equals(PicCity.Items[PicCity.SelectedIndex])).countrycode;
            mobileno.MaxLength = mobiledigit;
            if (countrycode != "91")
            {
                STK_ResidentType.IsVisible = true;
            }
            else
            {
                STK_ResidentType.IsVisible = false;
                // IndexOf returns -1 if that text is not in Items, which leaves the picker with no
                // selection.
                PicResidentType.SelectedIndex = PicResidentType.Items.IndexOf(Pickers[0].residenttype.FirstOrDefault(x => x.residentid.Equals(1)).residenttype.ToString());
            }
            LBLMobileNo.Text = AppResources.Resources.MobileNo + " " + "+" + countrycode;
            LBLAlterNateNo.Text = AppResources.Resources.AlternateNo + " " + "+" + countrycode ;
        }
        private void maternalhome_Unfocused(object sender, FocusEventArgs e)
        {
        }
        /// <summary>
        /// On leaving the mobile field, runs the same duplicate check as while typing. An OTP is
        /// then posted only when the number is not empty, the person is the main member and the
        /// number differs from oldMobileNo. Updating oldMobileNo means leaving the field again with
        /// the same number does not send a new OTP.
        /// </summary>
        private async void Mobileno_Unfocused(object sender, FocusEventArgs e)
        {
            overlay.IsVisible = true;
            if (mobileno.Text.Length >= mobiledigit)
            {
                if (await CheckMobileNo(mobileno.Text, countrycode))
                {
                    await DisplayAlert("Error", "Duplicate Mobile No.", "Ok");
                    mobileno.Text = "";
                }
            }
            // After a duplicate, Text is "" at this point, so no OTP is requested.
            if (mobileno.Text != "" && isMain && oldMobileNo != mobileno.Text)
            {
                try
                {
                    string URL = InitData.URL + "FamilyDetails/SendOTP?countrycode=" + countrycode + "&mobileno=" + mobileno.Text + "&emailid=" + emailid.Text + "&communityid=" + InitData.mCommunityID.ToString()+"&usertype="+InitData.UserType.ToString();
                    HttpClient httpclient = new HttpClient();
                    var r = await httpclient.PostAsync(URL, null);
                    string stringData = await r.Content.ReadAsStringAsync();
                    // The whole response body is stored as the expected OTP, and
                    // txtOTP_TextChanged compares typed input against it.
                    mOTP = stringData;
                    oldMobileNo = mobileno.Text;
                    txtOTP.Text = "";
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Close");
                }
            }

            overlay.IsVisible = false;
        }
        /// <summary>
        /// The check runs only when the typed length equals otpDigit; for example, with otpDigit 4
        /// it runs on the fourth character. A mismatch clears the box and shows an alert that is
        /// not awaited. A match closes the OTP panel and calls AddUpdateData.
        /// </summary>
        private void txtOTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtOTP.Text.Length == otpDigit)
            {
                if (txtOTP.Text != mOTP)
                {
                    txtOTP.Text = "";
                    DisplayAlert("Ohhh", "Wrong OTP", "Close");
                }
                else
                {
                    Cont_OTP.IsVisible = false;
                    AddUpdateData();
                }
            }
        }
        private void BTNOTPClose_Clicked(object sender, EventArgs e)
        {
            Cont_OTP.IsVisible = false;
        }

        /// <summary>
        /// occuid 3 shows the job fields; any other occupation hides them and clears company and
        /// designation. A business occupation shows the business section and checks
        /// CHK_SkipBusinessInfo. Its CheckedChanged handler then shows STK_Businessdata and sets
        /// isBusiness. With no selection the Items lookup throws, and this handler does not catch
        /// it.
        /// </summary>
        private void PicOccupation_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PickerDatas_Occupation.FirstOrDefault(x => x.occupation.Equals(PicOccupation.Items[PicOccupation.SelectedIndex])).occuid == 3)
            {
                GRD_JobInfo.IsVisible = true;
            }
            else
            {
                GRD_JobInfo.IsVisible = false;
                JobCompany.Text = "";
                JobDesignation.Text = "";
            }

            if (PickerDatas_Occupation.FirstOrDefault(x => x.occupation.Equals(PicOccupation.Items[PicOccupation.SelectedIndex])).isbusiness)
            {
                STK_BusinessInfo.IsVisible = true;
                CHK_SkipBusinessInfo.IsChecked = true;
            }
            else
            {
                STK_BusinessInfo.IsVisible = false;
                CHK_SkipBusinessInfo.IsChecked = false;
            }
        }

        /// <summary>
        /// statusid 1 or 5 shows the height/weight, birth and preferred country sections. Any other
        /// status hides them and resets height and weight to "0.00". The in-law section shows only
        /// for statusid 0 together with relationid 6, 8 or 10.
        /// </summary>
        private void PicMatStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                int matstatusid = (int)PickerDatas_MatStatus.FirstOrDefault(x => x.statusname.Equals(PicMatStatus.Items[PicMatStatus.SelectedIndex])).statusid;
                if (matstatusid == 1 || matstatusid == 5)
                {
                    GRD_HeightWeight.IsVisible = true;
                    BirthDetails.IsVisible = true;
                    STK_PreferredCountry.IsVisible = true;
                }
                else
                {
                    GRD_HeightWeight.IsVisible = false;
                    BirthDetails.IsVisible = false;
                    STK_PreferredCountry.IsVisible = false;
                    // These assignments raise height_TextChanged and weight_TextChanged, so "0.00"
                    // passes through numberRegex like typed input.
                    height.Text = "0.00";
                    weight.Text = "0.00";
                }

                // If PicRelation has nothing selected, this lookup throws into the empty catch.
                // The section visibility set above stays, and GRD_InLawInfo is left as it was.
                int relationid;
                relationid = (int)PickerDatas_Relation.FirstOrDefault(x => x.relation.Equals(PicRelation.Items[PicRelation.SelectedIndex])).relationid;
                if (matstatusid == 0 && (relationid == 6 || relationid == 8 || relationid == 10))
                {
                    GRD_InLawInfo.IsVisible = true;
                }
                else
                {
                    GRD_InLawInfo.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// When the new text fails jobsRegex, its last character is dropped. Setting Text raises
        /// this event again with the shorter value, so characters keep being trimmed until the text
        /// matches or is blank; for example, if "Acme#" fails it becomes "Acme" and is checked
        /// again. A match taking longer than 250 ms throws RegexMatchTimeoutException.
        /// </summary>
        private void JobCompany_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = Regex.IsMatch(args.NewTextValue, jobsRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// Applies the same jobsRegex trimming as the company field.
        /// </summary>
        private void JobDesignation_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = Regex.IsMatch(args.NewTextValue, jobsRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
        /// <summary>
        /// Applies numberRegex with the same trim-and-recheck loop.
        /// </summary>
        private void height_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = Regex.IsMatch(args.NewTextValue, numberRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
        /// <summary>
        /// Same numberRegex filter as height.
        /// </summary>
        private void weight_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = Regex.IsMatch(args.NewTextValue, numberRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
        /// <summary>
        /// EngCharRegex filter with the same last-character trimming.
        /// </summary>
        private void inlaw_native_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = Regex.IsMatch(args.NewTextValue, EngCharRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// EngCharRegex filter with the same last-character trimming.
        /// </summary>
        private void husbandname_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = Regex.IsMatch(args.NewTextValue, EngCharRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// Once the picker text lists more than one comma-separated item, any "All" entry is
        /// deselected, so "All" cannot be combined with specific countries. The index removed is
        /// the entry's position in ListCountryData, which must match the picker's item order.
        /// </summary>
        private void PicCountry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PicCountry.Text.Split(",").Count() > 1)
            {
                int count = 0;

                foreach (MatrimonialCountry md in ListCountryData)
                {
                    if (md.country == "All")
                    {
                        this.PicCountry.SelectedIndices.Remove(count);
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Same "All" deselection, using positions in PickerCommunityArea.
        /// </summary>
        private void PicCommunityAreaTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PicCommunityAreaTitle.Text.Split(",").Count() > 1)
            {
                int count = 0;

                foreach (MatrimonialCommunityArea md in PickerCommunityArea)
                {
                    if (md.communitygrouptitle == "All")
                    {
                        this.PicCommunityAreaTitle.SelectedIndices.Remove(count);
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Opens the help page for this screen in the app's current language.
        /// </summary>
        private void MnuHelp_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "myfamily" + "?language=" + InitData.AppLanguage));
        }

        private void PicSellingArea_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CHK_SkipBusinessInfo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The checkbox drives both the visibility of the business data section and the
            // isBusiness flag.
            STK_Businessdata.IsVisible = CHK_SkipBusinessInfo.IsChecked;
            isBusiness = CHK_SkipBusinessInfo.IsChecked;
        }
        /// <summary>
        /// Only the last character is tested, and a match with specialRegex removes it; for
        /// example, typing a matching character after "ab" leaves "ab". Pasted text is checked only
        /// at its final character. The edit colours are applied as well.
        /// </summary>
        private void not_validate_space_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                string check = args.NewTextValue.Substring((args.NewTextValue.Length - 1), 1);
                bool isValid = Regex.IsMatch(check, specialRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).Text = !isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                ((Entry)sender).BackgroundColor = (Color)Application.Current.Resources["EditBackground"];
                ((Entry)sender).TextColor = (Color)Application.Current.Resources["EditTextColor"];
            }
        }


        /// <summary>
        /// Takes the person from the swipe item's binding context and sets mID to them before the
        /// request, so mID keeps that value even if the request fails. It posts SetisMain and then
        /// reloads the page data.
        /// </summary>
        private async void SWP_setmain_Invoked(object sender, EventArgs e)
        {
            ModelFamilyDetails u = new ModelFamilyDetails();
            var item = sender as SwipeItem;
            u = item.BindingContext as ModelFamilyDetails;
            mID = (int)u.personid;
            try
            {
                overlay.IsVisible = true;
                List<KeyValuePair<string, string>> postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("personid", mID.ToString()));
                FormUrlEncodedContent content = new FormUrlEncodedContent(postData);
                HttpClient Client = new HttpClient();
                HttpResponseMessage clintreply = await Client.PostAsync(InitData.URL + "familydetails/SetisMain", content);
                string stringData = await clintreply.Content.ReadAsStringAsync();
                LoadData();
                overlay.IsVisible = false;
                // An empty reply, or one containing "SUCCESS" in any letter case, shows nothing;
                // for example, "Not allowed" is shown, while "success: saved" is not.
                if (!stringData.ToUpper().Contains("SUCCESS") && stringData != "")
                {
                    await DisplayAlert("Info", stringData, "Close");
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// Sets mID to the swiped person, loads the community's native cities into PicNewNative and
        /// selects the first one. It then opens the move panel even if the load failed.
        /// </summary>
        private async void SWP_move_Invoked(object sender, EventArgs e)
        {
            ModelFamilyDetails u = new ModelFamilyDetails();
            var item = sender as SwipeItem;
            u = item.BindingContext as ModelFamilyDetails;
            mID = (int)u.personid;
            overlay.IsVisible = true;
            try
            {
                HttpClient Client = new HttpClient();
                HttpResponseMessage Clientmessage = await Client.PostAsync(InitData.URL + "city/native?communityid=" + InitData.CommunityID, null);
                string stringData = await Clientmessage.Content.ReadAsStringAsync();
                List<ClassCityMst> ResultData = JsonConvert.DeserializeObject<List<ClassCityMst>>(stringData);
                PickerDatas_Native = new ObservableCollection<ClassCityMst>(ResultData);
                if (PickerDatas_Native.Count > 0)
                {
                    PicNewNative.ItemsSource = PickerDatas_Native;
                    // Changing SelectedIndex raises PicNewNative_SelectedIndexChanged, which loads
                    // the families for the first native.
                    PicNewNative.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {

            }
            overlay.IsVisible = false;
            Move_Data.IsVisible = true;
        }
    }
}
