/*
 * Shows one person's profile: LoadData posts the viewed person, the viewer, the search source and
 * the view purpose to the server. It fills labels, images, tap handlers and button visibility from
 * the first record of the JSON reply, and keeps that record and its ids in page fields (mDatas,
 * mCommunityID, mFamilyID, mMemberName) that the other handlers reuse. The favorite toggle, image
 * rotation and deletion, and the community move post their change and then call LoadData again to
 * redraw the page. The community move runs in order: LoadCommunity fills the community picker,
 * choosing a community sets mCommunityID and loads both city pickers, and saving reads the
 * selected cities back from those pickers. The overlay is shown while most network calls run.
 */
using Community.Models;
using Community.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.IO;
using System.Runtime.CompilerServices;

namespace Community.Views
{
    public partial class PersonDetails : ContentPage
    {
        /// <summary>
        /// Fills the page only when InitData.fullview is true; otherwise it shows the
        /// required-details error and pops the page. Any exception during the request or the fill
        /// ends the fill where it happened, and the steps after the catch still clear isNewLoad and
        /// hide the overlay.
        /// </summary>
        private async void LoadData()
        {
            if (InitData.fullview == true)
            {
                overlay.IsVisible = true;
                try
                {
                    // personid is the profile being viewed and viewby is the logged-in user;
                    // viewfrom and viewfor pass on how the page was opened.
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("personid", mPersonID.ToString()),
                        new KeyValuePair<string, string>("viewby", InitData.LoginID.ToString()),
                        new KeyValuePair<string, string>("viewfrom", mSrchFrom),
                        new KeyValuePair<string, string>("viewfor", mViewFor.ToString())
                    });

                    var client = new HttpClient();
                    var response = await client.PostAsync(InitData.URL + "FamilyDetails/Person", formContent);
                    var DatasFromServer = await response.Content.ReadAsStringAsync();
                    // The reply must be a JSON array; an empty array takes the else branch, which
                    // reports the profile as blocked and leaves the page.
                    var _Datas = new ObservableCollection<ClsPrivar>(JsonConvert.DeserializeObject<List<ClsPrivar>>(DatasFromServer));
                    if (_Datas.Count > 0)
                    {
                        var Datas = _Datas.FirstOrDefault();
                        // Kept so btn_Download can later decode this record's photoimage.
                        mDatas = Datas;
                        // With no stored photo the bundled profile icon is shown, and tapping it
                        // only clears and hides the full-size image view.
                        if (Datas.photoimage == null)
                        {
                            myimg.Source = ImageSource.FromResource("Community.Images.icon_profile.png");
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += (s, e) =>
                            {
                                fullimage.Source = null;
                                View_Image.IsVisible = false;

                            };
                            myimg.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        else
                        {
                            // The same photoImg source serves both the thumbnail and the full-size
                            // view opened by a tap.
                            myimg.Source = Datas.photoImg;
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += (s, e) =>
                            {
                                fullimage.Source = Datas.photoImg;
                                View_Image.IsVisible = true;
                            };
                            myimg.GestureRecognizers.Add(tapGestureRecognizer);
                        }

                        // These ids back the family button and the community move; mCommunityID is
                        // overwritten later when a community is picked in the move panel.
                        mCommunityID = (int)Datas.communityid;
                        mFamilyID = (int)Datas.familyid;
                        CommunityName.Text = Datas.communityname;
                        Title = Datas.membername;
                        mMemberName = Datas.membername;
                        profileid.Text = Datas.profileid;
                        notes.Text = Datas.notes;
                        peraddr.Text = Datas.peraddr_0;

                        // The map tap is wired only when both coordinates are nonzero, so a record
                        // with either coordinate exactly 0 gets no map link.
                        if (Datas.latitude != 0 && Datas.longitude != 0)
                        {
                            NavigationMode NaviMode = NavigationMode.None;
                            // Turn-by-turn navigation is requested only when the viewer's current
                            // country code equals the record's map country code; otherwise the map
                            // opens with NavigationMode.None.
                            if (Community.InitData.curr_countrycode != Datas.mapcountrycode)
                            {
                                NaviMode = NavigationMode.None;
                            }
                            else
                            {
                                NaviMode = NavigationMode.Default;
                            }

                            var tapGestureRecognizer2 = new TapGestureRecognizer();
                            // The handler captures Datas and NaviMode, so a tap uses the values
                            // from the load that added it.
                            tapGestureRecognizer2.Tapped += async (s, et) =>
                            {
                                await Map.OpenAsync(Datas.latitude, Datas.longitude,
                                    new MapLaunchOptions
                                    {
                                        Name = Datas.membername,
                                        NavigationMode = NaviMode
                                    });
                            };
                            STK_PerAddr.GestureRecognizers.Add(tapGestureRecognizer2);
                        }
                        nativename.Text = Datas._nativename;
                        nativearea.Text = Datas.nativearea;
                        maternalhome.Text = Datas._maternalhome;
                        inlaw_native.Text = Datas.inlaw_native;
                        husbandname.Text = Datas.husbandname;
                        ResidentType.Text = Datas.residenttype;
                        STK_InLawInfo.IsVisible = Datas.view_inlaw_native;

                        birthdate.Text = Datas.view_dob;
                        // The height and weight row is shown only for matstatus values 1 and 5.
                        if (Datas.matstatus == 1 || Datas.matstatus == 5)
                        {
                            STK_HeightWeight.IsVisible = true;
                        }
                        else
                        {
                            STK_HeightWeight.IsVisible = false;
                        }
                        matstatus.Text = Datas.statusname;
                        height.Text = Datas.height;
                        weight.Text = Datas.weight;
                        educataion.Text = Datas.education;
                        // Occupation is wrapped in parentheses; a null occupation concatenates as
                        // empty and shows "(  )".
                        occupation.Text = "( " + Datas.occupation + " )";
                        // The job row is only ever made visible here, never hidden, so it is shown
                        // only when jobcompany is neither null nor empty.
                        if (Datas.jobcompany != null && Datas.jobcompany != "")
                        {
                            STK_JobInfo.IsVisible = true;
                        }
                        jobcompany.Text = Datas.jobcompany;
                        jobdesignation.Text = Datas.jobdesignation;
                        bloodgroup.Text = Datas.bloodgroup;
                        // The null fallback keeps both this label and the mynotes copy from being
                        // null.
                        profilenotes.Text = Datas.profilenotes??"";
                        mynotes.Text = profilenotes.Text;
                        // Any resident country code other than the string "91", including null,
                        // shows the resident status row.
                        if (Datas.countrycoderesi != "91")
                        {
                            STK_ResidentStatus.IsVisible = true;
                        }
                        else
                        {
                            STK_ResidentStatus.IsVisible = false;
                        }

                        // update_dt is nullable; a null value throws on .Value and the outer catch
                        // stops the rest of the fill. Dates show as day, short month name and year
                        // with a 12-hour time and AM/PM.
                        Update_Dt.Text = Datas.update_dt.Value.ToString("dd-MMM-yyyy hh:mm tt");
                        UpdateBy.Text = Datas.updateby;
                        // Unlike update_dt, a missing logintime is handled locally: the throw from
                        // .Value is caught and only the login row is hidden.
                        try
                        {
                            LoginTime.Text = Datas.logintime.Value.ToString("dd-MMM-yyyy hh:mm tt");
                            DeviceInfo.Text = Datas.deviceinfo;
                            STK_LoginInfo.IsVisible = true;
                        }
                        catch
                        {
                            STK_LoginInfo.IsVisible = false;
                        }
                        // Both calling URLs are stored for the call menu items.
                        mCallingURL1 = Datas.callingurl;
                        mCallingURL2 = Datas.callingurl2;

                        // One flag hides the marital status, birth date and status row together.
                        STK_MatStatus.IsVisible = !Datas.matrimonialhide;
                        STK_BirthDate.IsVisible = !Datas.matrimonialhide;
                        STK_MatStatus_Row.IsVisible = !Datas.matrimonialhide;

                        // Only an exact empty string disables the second call item; a null
                        // callingurl2 leaves it enabled.
                        if (Datas.callingurl2 == "")
                        {
                            MnuCall2.IsEnabled = false;
                        }
                        else
                        {
                            MnuCall2.IsEnabled = true;
                        }
                        emailid.Text = Datas.emailid;
                        viewcounts.Text = Datas.viewcounts.ToString();

                        // Members of the viewed person's own family and users with UserType 0 can
                        // tap the view count to load and open the view logs; everyone else gets a
                        // tap that clears and hides them.
                        if (Datas.familyid == InitData.FamilyID || InitData.UserType == 0)
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += (s, et) =>
                            {
                                LoadViewLogs();
                                View_Logs.IsVisible = true;
                            };
                            StkViewCounts.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        else
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += (s, et) =>
                            {
                                ListLogs.ItemsSource = null;
                                View_Logs.IsVisible = false;
                            };
                            StkViewCounts.GestureRecognizers.Add(tapGestureRecognizer);
                        }

                        // On an own-family profile the family members list is hidden.
                        if (Datas.familyid == InitData.FamilyID)
                        {
                            btnMyNotes.IsVisible = false;
                            FamilyPersons.IsVisible = false;
                        }
                        btnFavorite.IsVisible = true;
                        if (Datas.isfavorite)
                        {
                            btnFavorite.Source = ImageSource.FromResource("Community.Images.icon_favorite.png");
                        }
                        else
                        {
                            btnFavorite.Source = ImageSource.FromResource("Community.Images.icon_unfavorite.png");
                        }

                        // Contacts are hidden only when both UserType is 1 and the record asks to
                        // hide them.
                        if (InitData.UserType == 1 && Datas.hidecontacts == true)
                        {
                            StkContacts.IsVisible = false;
                        }
                        else
                        {
                            StkContacts.IsVisible = true;
                        }
                        // These server flags decide directly which admin and settings controls
                        // appear.
                        btnSettings.IsVisible = Datas.btnsettings;
                        btnQRCode.IsVisible = Datas.btnqrcode;
                        btn_ChangeCommunity.IsVisible = Datas.btnchangecommunity;
                        btn_AddAsCommittee.IsVisible = Datas.btnaddcommittee;
                        btn_Rights.IsVisible = Datas.btnchangerights;
                        STKUpdateInfo.IsVisible = Datas.updateinfo;

                        // The message button appears only for profiles of another family opened
                        // with search source "MAT"; nothing here hides it again.
                        if (InitData.FamilyID != Datas.familyid && mSrchFrom == "MAT")
                        {
                            btnMessage.IsVisible = true;
                        }


                        if (Datas.businessinfo != null)
                        {
                           // businessinfo is itself a JSON array string and only its first entry
                           // is shown; an empty array gives a null business, and the property
                           // reads below throw into the outer catch.
                           var business = JsonConvert.DeserializeObject<List<businessinfo>>(Datas.businessinfo).FirstOrDefault();
                            STK_BusinessInfo.IsVisible = true;
                            LBLbusinessname.Text = business.businessname;
                            LBLbusinesscategory.Text = business.categoryname;
                            LBLdescription.Text = business.description;
                            LBLbusinessaddress.Text = business.businessaddress + "\n" + business.businessarea + "\n" + business.cityname;
                        }
                        btnFamilyTreeIcon.IsVisible = true;
                        btnMyNotes.IsVisible = true;
                        if (Datas.familypersons != null)
                        {
                            // familypersons is a nested JSON list of the same record type; the
                            // list height is 81 per person, so 3 members request 243.
                            var _DatasPersons = new ObservableCollection<ClsPrivar>(JsonConvert.DeserializeObject<List<ClsPrivar>>(Datas.familypersons));
                            listPersonDetails.ItemsSource = _DatasPersons;
                            listPersonDetails.HeightRequest = _DatasPersons.Count * 81;
                        }
                        else
                        {
                            // Without a family list the family button's visibility comes from
                            // mShowFamilyBtn.
                            FamilyPersons.IsVisible = false;
                            btnFamilyIcon.IsVisible = mShowFamilyBtn;
                        }


                        btn_Edit.IsVisible = Datas.isedit;
                    }
                    else
                    {
                        await DisplayAlert("Error", "Profile is Blocked", "Close");
                        await Navigation.PopAsync();
                    }
                }
                catch (Exception)
                {
                }


                // isNewLoad is cleared after every full-view load, successful or not; the action
                // handlers set it to true before reloading.
                isNewLoad = false;
                overlay.IsVisible = false;
            }
            else
            {
                await DisplayAlert("Error", Community.AppResources.Resources.ERRFamilyDetailsRequired, Community.AppResources.Resources.Ok);
                await Navigation.PopAsync();
            }

        }

        /// <summary>
        /// LoadViewLogs is async void and returns at its first await, so IsBusy is set back to
        /// false before the log request finishes.
        /// </summary>
        private void ListLogs_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadViewLogs();
            IsBusy = false;
        }

        /// <summary>
        /// The list is cleared first so old entries disappear even when the request fails, which
        /// leaves it empty.
        /// </summary>
        private async void LoadViewLogs()
        {

            ListLogs.ItemsSource = null;
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("personid", mPersonID.ToString())
                });

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Matrimonial/ViewLogs", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                // The log endpoint is keyed only by the viewed person's id.
                var Datas = new ObservableCollection<ProfileViewLogs>(JsonConvert.DeserializeObject<List<ProfileViewLogs>>(DatasFromServer));

                ListLogs.ItemsSource = Datas;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selecting a log entry opens the viewer's family page using that entry's family id and
        /// member name.
        /// </summary>
        private void ListLogs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var SValue = (ProfileViewLogs)e.SelectedItem;

                Title = "";
                Navigation.PushAsync(new ViewFamilyDetails(mCommunityID, SValue.familyid, SValue.viewby_membername));
            }
            // Resetting the selection lets the same row be tapped again; the change event this
            // raises carries null and is skipped by the check above.
            ListLogs.SelectedItem = null;
        }

        private void btnViewLogs_Close_Clicked(object sender, EventArgs e)
        {
            View_Logs.IsVisible = false;
        }

        /// <summary>
        /// Uses the ids and name stored by LoadData, so it depends on a load having finished.
        /// </summary>
        private void btnFamily_Clicked()
        {
            Title = "";
            Navigation.PushAsync(new ViewFamilyDetails(mCommunityID, mFamilyID, mMemberName));
        }

        /// <summary>
        /// Here personid is the logged-in user and favorite is the viewed person, the opposite
        /// roles from LoadData. The reply is read but ignored; the reload redraws the star from the
        /// server's isfavorite flag.
        /// </summary>
        private async void btnFavorite_Clicked()
        {
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("favorite", mPersonID.ToString()),
                    new KeyValuePair<string, string>("favoritefrom", mSrchFrom)
                });

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "FamilyDetails/AddUpdateFavorite", formContent);
                await response.Content.ReadAsStringAsync();

                LoadData();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The QR page takes the native name from the label text LoadData set.
        /// </summary>
        private void btnQRCode_Clicked()
        {
            Title = "";
            Navigation.PushAsync(new MyQR(mPersonID, mMemberName, nativename.Text));
        }

        private void BtnSendMessage_Clicked(object sender, EventArgs e)
        {
            // The trimmed text must be longer than 10 characters (11 or more); shorter text leaves
            // the panel open with no message.
            if (txtMessage.Text.Trim().Length > 10)
            {
                // SendMessage is async void and not awaited, so the panel hides while the message
                // is still being sent.
                SendMessage();
                SendMessage_Data.IsVisible = false;
            }
        }

        private void BtnCloseMessage_Clicked(object sender, EventArgs e)
        {
            SendMessage_Data.IsVisible = false;
        }
        /// <summary>
        /// Any non-empty server reply is shown to the user as a message; the overlay is hidden
        /// whether or not the post fails.
        /// </summary>
        protected async void SendMessage()
        {
            try
            {
                overlay.IsVisible = true;
                var formContent = new FormUrlEncodedContent(new[]
                    {
                    new KeyValuePair<string, string>("sender", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("messagetext", txtMessage.Text),
                    new KeyValuePair<string, string>("messagefor", mPersonID.ToString())
                });

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "familydetails/savemessage", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                if (DatasFromServer != "")
                {
                    await DisplayAlert("Message", DatasFromServer, "Ok");
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        

        /// <summary>
        /// The rotation angle travels in the query string, together with the id, while the person
        /// id is also sent as form data. A reply without "SUCCESS" in any letter case is shown as
        /// is, and the page reloads and returns early.
        /// </summary>
        private async void btn_Rotate90_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
            try
            {
                overlay.IsVisible = true;

                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("personid", mPersonID.ToString())
                    });

                var client = new HttpClient();

                var response = await client.PostAsync(InitData.URL + "FamilyDetails/RotateImage?id=" + mPersonID.ToString()+ "&Angle=90", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                if (DatasFromServer.ToUpper().Contains("SUCCESS") == false)
                {
                    await DisplayAlert("Info", DatasFromServer, "Close");
                    LoadData();
                    return;
                }
                
                // On success the page is flagged as a new load and then reloaded after the try
                // block.
                isNewLoad = true;

            }
            catch (Exception ex)
            {
                // On an exception the handler still falls through to the reload below.
                IsBusy = false;
            }
            LoadData();

        }

        /// <summary>
        /// Same flow as the 90-degree rotation with an angle of 180.
        /// </summary>
        private async void btn_Rotate180_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
            try
            {
                overlay.IsVisible = true;

                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("personid", mPersonID.ToString())
                    });

                var client = new HttpClient();

                var response = await client.PostAsync(InitData.URL + "FamilyDetails/RotateImage?id=" + mPersonID.ToString() + "&Angle=180", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                if (DatasFromServer.ToUpper().Contains("SUCCESS") == false)
                {
                    await DisplayAlert("Info", DatasFromServer, "Close");
                    LoadData();
                    return;
                }

                isNewLoad = true;

            }
            catch (Exception)
            {
                IsBusy = false;
            }
            LoadData();

        }

        /// <summary>
        /// Same flow as the 90-degree rotation with an angle of 270.
        /// </summary>
        private async void btn_Rotate270_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
            try
            {
                overlay.IsVisible = true;

                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("personid", mPersonID.ToString())
                    });

                var client = new HttpClient();

                var response = await client.PostAsync(InitData.URL + "FamilyDetails/RotateImage?id=" + mPersonID.ToString() + "&Angle=270", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                if (DatasFromServer.ToUpper().Contains("SUCCESS") == false)
                {
                    await DisplayAlert("Info", DatasFromServer, "Close");
                    LoadData();
                    return;
                }

                isNewLoad = true;

            }
            catch (Exception)
            {
                IsBusy = false;
            }
            LoadData();
        }

        /// <summary>
        /// Removes the stored photo through InitData and reloads; there is no local try, so a
        /// failure escapes this async void handler.
        /// </summary>
        private async void btn_DeleteImage_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
            overlay.IsVisible = true;
            await InitData.RemoveProfileImage(mPersonID);
            overlay.IsVisible = false;
            isNewLoad = true;
            LoadData();
        }

        /// <summary>
        /// Adds the viewed person as a committee member. The success alert is shown whatever the
        /// reply says, and the page is not reloaded.
        /// </summary>
        private async void btn_AddAsCommittee_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
            try
            {
                overlay.IsVisible = true;

                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("personid", mPersonID.ToString())
                    });

                var client = new HttpClient();

                var response = await client.PostAsync(InitData.URL + "Committee/AddMembers", formContent);
                var DatasFromServer = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                await DisplayAlert("Information", "Set as Committee Member Success....", "Ok");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        private void btn_SettingsClose_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
        }

        /// <summary>
        /// LoadCommunity is async void and not awaited, so the panel opens before the community
        /// picker is filled.
        /// </summary>
        private void btn_ChangeCommunity_Clicked(object sender, EventArgs e)
        {
            Settings_Selection.IsVisible = false;
            LoadCommunity();
            CONT_ChangeCommunity.IsVisible = true;
        }

        private void PicCommunity_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A negative index occurs when the selection is cleared and is ignored.
            if (PicCommunity.SelectedIndex < 0) return;
            // The picker's display text is matched back to a community by fullname, and the first
            // match is used; this relies on the picker showing fullname.
            mCommunityID = (int)PickerCommunity.Where(x => x.fullname.Equals(PicCommunity.Items[PicCommunity.SelectedIndex])).FirstOrDefault().communityid;
            LoadNativeCity();
        }

        /// <summary>
        /// Fetches the communities available to the logged-in user for this app. A single result is
        /// preselected, which raises SelectedIndexChanged and loads the city pickers.
        /// </summary>
        private async void LoadCommunity()
        {
            overlay.IsVisible = true;
            try
            {
                var client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "community?appsid=" + InitData.AppsIdentityName + "&personid=" + InitData.LoginID.ToString());
                var _Datas = await response.Content.ReadAsStringAsync();
                var DatasCom = JsonConvert.DeserializeObject<List<ClassSamajMst>>(_Datas);
                PickerCommunity = new ObservableCollection<ClassSamajMst>(DatasCom);
                if (PickerCommunity.Count > 0)
                {
                    PicCommunity.ItemsSource = PickerCommunity;
                    if (PickerCommunity.Count == 1)
                    {
                        PicCommunity.SelectedIndex = 0;
                    }

                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Native and resident cities are requested separately for mCommunityID, each in its own
        /// try, so one failing does not stop the other. Each filled picker preselects its first
        /// city.
        /// </summary>
        private async void LoadNativeCity()
        {
            overlay.IsVisible = true;
            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("communityid", mCommunityID.ToString())
                    });

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "city/GetCity?native=true", formContent);
                var _Datas = await response.Content.ReadAsStringAsync();
                var DatasCom = JsonConvert.DeserializeObject<List<ClassCityMst>>(_Datas);
                PickerNative = new ObservableCollection<ClassCityMst>(DatasCom);
                if (PickerNative.Count > 0)
                {
                    picNative.ItemsSource = PickerNative;
                    picNative.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
            }

            

            try
            {
                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("communityid", mCommunityID.ToString())
                    });

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "city/GetCity?resident=true", formContent);
                var _Datas = await response.Content.ReadAsStringAsync();
                var DatasCom = JsonConvert.DeserializeObject<List<ClassCityMst>>(_Datas);
                PickerCity = new ObservableCollection<ClassCityMst>(DatasCom);
                if (PickerCity.Count > 0)
                {
                    picCity.ItemsSource = PickerCity;
                    picCity.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
            }



            overlay.IsVisible = false;
        }

        private async void BtnSaveNewCommunity_Clicked(object sender, EventArgs e)
        {
            try
            {
                overlay.IsVisible = true;
                // Selected city names are matched back to ids by cityname; no selection gives
                // index -1, which throws and ends in the error alert below.
                var mNativeCityID = (int)PickerNative.Where(x => x.cityname.Equals(picNative.Items[picNative.SelectedIndex])).FirstOrDefault().cityid;
                var mResidentCityID = (int)PickerCity.Where(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).FirstOrDefault().cityid;
              
                var client = new HttpClient();

                // The four ids are joined with commas in the order family, new community, native
                // city, resident city; the reply is read but not checked.
                var responses = await client.GetAsync(InitData.URL + "sql?query=move_to_anothercommunity " + mFamilyID.ToString() + "," + mCommunityID.ToString() + "," + mNativeCityID.ToString() + "," + mResidentCityID.ToString());
                var DatasFromServers = await responses.Content.ReadAsStringAsync();

                // LoadData is not awaited, so the success alert appears while the page is still
                // reloading.
                LoadData();

                overlay.IsVisible = false;

                await DisplayAlert("Information", "Move Success", "Ok");
                isNewLoad = true;
                CONT_ChangeCommunity.IsVisible = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        private void BtnCancelNewCommunity_Clicked(object sender, EventArgs e)
        {
            CONT_ChangeCommunity.IsVisible = false;
        }

        /// <summary>
        /// Saves the current photo under the profile id as a PNG in the local application data
        /// folder and opens the share sheet for it. A missing photo or record raises an exception
        /// that is shown in the alert.
        /// </summary>
        private async void btn_Download_Clicked(object sender, EventArgs e)
        {
            

            try
            {
                var bytes = Convert.FromBase64String(mDatas.photoimage);
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Both platform branches build the same file path.
                if (Device.RuntimePlatform == Device.Android)
                {
                    documentsPath = System.IO.Path.Combine(documentsPath, mDatas.profileid + ".png");
                }
                else
                {
                    documentsPath = System.IO.Path.Combine(documentsPath, mDatas.profileid + ".png");
                }

                await System.IO.File.WriteAllBytesAsync(documentsPath, bytes);


                await Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(documentsPath)
                });
                // The settings panel closes only after sharing returns; on a failure it stays
                // open.
                Settings_Selection.IsVisible = false;

            }
            catch  (System.Exception ex)
            {
                await DisplayAlert("Exception", ex.Message, "Close");
            }
        }
    }
}
