/*
 * Edits the members of one family: it loads the family list and the picker lookup lists from a web
 * service, fills an edit form when a row is tapped, and posts adds, updates, deletes and
 * matrimonial-fair registrations back. LoadPickerData must fill the lookup collections (Pickers,
 * the PickerDatas_ lists, ListCountryData, PickerCommunityArea, ListBusinessCityData) before
 * ListDetail_ItemSelected or AddUpdateData map between display text and ids. Fields such as mID,
 * imgPath, isBusiness, mLatitude and mLongitude are set when a row is selected and read when
 * saving, deleting or registering. Each network call shows the overlay while it runs. Saves and
 * deletes reload the list through LoadData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Community.Models;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        /// <summary>
        /// Handles a tap on a family row by copying that member into the edit form. It only does
        /// this while the floating button is visible, and LoadData hides that button when the
        /// family list comes back empty.
        /// </summary>
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (FloatingActionButton.IsVisible)
            {
                if (e.SelectedItem != null)
                {
                    // Clearing imgPath stops a photo picked for a previously shown member from
                    // being sent with this member's save, because AddUpdateData reads the file
                    // only when imgPath is non-empty.
                    imgPath = "";

                    var Datas = (Models.ModelFamilyDetails)e.SelectedItem;

                    // mID is the person id that AddUpdateData, DeleteRecord and AddMatrimonialFair
                    // send, so it has to be set before the form is shown.
                    mID = (int)Datas.personid;
                    BtnDelete.IsVisible = Datas.btndelete;
                    // The logged-in person's own record never shows the delete button, even when
                    // the row allows deletion.
                    if (InitData.LoginID == mID) BtnDelete.IsVisible = false;


                    // A delete-locked member keeps gender, marital status and the three name
                    // fields read-only. The lock flag itself is shown in the deletelock check box
                    // further down.
                    PicGender.IsEnabled = !Datas.deletelock;
                    PicMatStatus.IsEnabled = !Datas.deletelock;
                    firstname.IsEnabled = !Datas.deletelock;
                    midname.IsEnabled = !Datas.deletelock;
                    lastname.IsEnabled = !Datas.deletelock;

                    // The stored name is split on single spaces into first, middle and last parts.
                    // For example "A B C" gives three parts. Extra words beyond the third are not
                    // shown. When there are fewer parts, the missing middle and last fields are
                    // left empty.
                    var p = Datas.membername.Split(" ");
                    firstname.Text = (p[0]);
                    midname.Text = p.Count() >= 2 ? p[1] : "";
                    lastname.Text = p.Count() >= 3 ? p[2] : "";
                    // oldName and oldMobileNo hold the values as loaded, before any edit in the
                    // form.
                    oldName = Datas.membername;

                    // Pickers are selected by matching display text with IndexOf. Text that is not
                    // among the items gives -1, which leaves the picker with no selection.
                    PicRelation.SelectedIndex = PicRelation.Items.IndexOf(Datas.relation);
                    // The main member's relation cannot be changed, and the native-area section is
                    // shown only for the main member.
                    PicRelation.IsEnabled = !Datas.ismain;
                    maternalhome.Text = Datas.maternalhome;
                    PicDOB.Date = Convert.ToDateTime(Datas.dob);
                    BirthPlace.Text = Datas.birthplace;
                    PicBirthTime.Time = (Datas.birthtime.TimeOfDay);

                    // Gender is stored as an id. The matching entry is found in
                    // PickerDatas_Gender, and its text is then looked up in the picker items to
                    // get the index.
                    PicGender.SelectedIndex = PicGender.Items.IndexOf(PickerDatas_Gender.FirstOrDefault(x => x.genderid.Equals(Convert.ToInt32(Datas.gender))).gender.ToString());
                    // Marital status and occupation are used directly as picker indexes, so the
                    // picker lists must be ordered to match those values. For example, a matstatus
                    // of 2 selects the third item.
                    PicMatStatus.SelectedIndex = (int)Datas.matstatus;
                    inlaw_native.Text = Datas.inlaw_native;
                    husbandname.Text = Datas.husbandname;
                    height.Text = (Datas.height);
                    weight.Text = (Datas.weight);
                    education.Text = Datas.education;
                    PicOccupation.SelectedIndex = (int)Datas.occupation_id;
                    JobCompany.Text = Datas.jobcompany;
                    JobDesignation.Text = Datas.jobdesignation;
                    nativearea.Text = Datas.nativearea;
                    STK_NativeArea.IsVisible = (Datas.ismain);
                    PicEducation_Type.SelectedIndex = PicEducation_Type.Items.IndexOf(Datas.education_type);
                    peraddr.Text = Datas.peraddr;
                    perarea.Text = Datas.perarea;
                    // Because of the null-conditional, an unknown city name gives IndexOf(null),
                    // which is -1, so no city is selected.
                    PicCity.SelectedIndex = PicCity.Items.IndexOf(PickerDatas_City.FirstOrDefault(x => x.cityname.Equals(Datas.cityname))?.cityname.ToString());
                    perpin.Text = Datas.perpin;
                    // Resident type is stored as an id and mapped through Pickers[0].residenttype
                    // to its display text before the index lookup.
                    PicResidentType.SelectedIndex = PicResidentType.Items.IndexOf(
                        Pickers[0].residenttype.FirstOrDefault(x => x.residentid.Equals(Convert.ToInt32(Datas.residentid))).residenttype.ToString());
                    mobileno.Text = Datas.mobileno;
                    oldMobileNo = Datas.mobileno;
                    isMain = Datas.ismain;
                    alternateno.Text = Datas.alternateno;
                    emailid.Text = Datas.emailid;
                    PicBloodgroup.SelectedIndex = PicBloodgroup.Items.IndexOf(Datas.bloodgroup);
                    // The coordinates are kept in fields so AddUpdateData sends them back. The
                    // label shows them with localized captions.
                    mLongitude = Datas.longitude;
                    mLatitude = Datas.latitude;
                    LBLLatiLong.Text = $"{AppResources.Resources.Latitude}: {mLatitude}, {AppResources.Resources.Longitude}: {mLongitude}";

                    // For one specific app identity, an empty note is prefilled with a fixed label
                    // for the user to complete. Otherwise the stored note is shown as it is.
                    if (Datas.notes == "" && InitData.AppsIdentityName == "com.zaldazo.dranonor")
                    {
                        notes.Text = "ગોત્ર : ";
                    }
                    else
                    {
                        notes.Text = Datas.notes;
                    }



                    deletelock.IsChecked = Datas.deletelock;

                    // Country preferences arrive as one string. Every country whose name appears
                    // anywhere in it (tested with Contains) is selected by its row position in
                    // ListCountryData, which matches the order of PicCountry's items set in
                    // LoadPickerData.
                    int irow = 0;
                    List<int> countryidx = new List<int>();
                    foreach (var i in ListCountryData)
                    {
                        if (Datas.preferredcountry.Contains(i.country))
                            countryidx.Add(irow);
                        irow += 1;
                    }
                    // When more than one country matched, the entry whose value is 1 is taken out
                    // of the index list, because List.Remove removes by value, not by position.
                    if (countryidx.Count > 1) countryidx.Remove(1);
                    PicCountry.SelectedIndices = countryidx;

                    // Community preferences are split on ", " and each part is matched exactly
                    // against the titles. A part with no match adds nothing, and the break keeps
                    // only the first matching row. For example, "X, Y" selects the rows of X and
                    // Y.
                    var aa = Datas.preferredcommunity.Split(", ");
                    List<int> ia = new List<int>();
                    for (int j = 0; j <= aa.Count() - 1; j++)
                    {
                        irow = 0;
                        foreach (var i in PickerCommunityArea)
                        {
                            if (aa[j].Equals(i.communitygrouptitle))
                            {
                                ia.Add(irow);
                                break;
                            }
                            irow += 1;
                        }
                    }
                    PicCommunityAreaTitle.SelectedIndices = ia;

                    ChkDonateBlood.IsChecked = (Datas.donateblood);

                    translateservice = Datas.translateservice;
                    translate_to = Datas.communitylanguage;


                    // When business data is present, only its first entry is shown, and isBusiness
                    // is set so that AddUpdateData sends the business fields.
                    if (Datas.businessdata != null)
                    {
                        isBusiness = true;
                        businessname.Text = Datas.businessdata[0].businessname;
                        description.Text = Datas.businessdata[0].description;
                        businessaddress.Text = Datas.businessdata[0].businessaddress;
                        businessarea.Text = Datas.businessdata[0].businessarea;
                        txtGSTNO.Text = Datas.businessdata[0].gstno ?? "";

                        PicCategory.SelectedIndex = PicCategory.Items.IndexOf(Pickers[0].businesscategory.FirstOrDefault(x => x.categoryid.Equals(Datas.businessdata[0].categoryid)).categoryname.ToString());
                        PicBusinessCity.SelectedIndex = PicBusinessCity.Items.IndexOf(Pickers[0].businesscity.FirstOrDefault(x => x.cityid.Equals(Datas.businessdata[0].cityid)).cityname.ToString());
                        // A null selling area is shown as "All". Every business city whose name
                        // occurs in that text is then selected by its position in
                        // ListBusinessCityData.
                        PicSellingArea.Text = Datas.businessdata[0].sellingarea ?? "All";

                        irow = 0;
                        PicSellingArea.SelectedIndices.Clear();
                        foreach (var i in ListBusinessCityData)
                        {
                            if (PicSellingArea.Text.Contains(i.cityname))
                            {
                                PicSellingArea.SelectedIndices.Add(irow);
                            }
                            irow += 1;
                        }
                        // CHK_SkipBusinessInfo is checked for a member with business data.
                        // Otherwise it is unchecked, the business fields are emptied, and the
                        // category and city pickers go back to their first items.
                        CHK_SkipBusinessInfo.IsChecked = true;
                    }
                    else
                    {
                        CHK_SkipBusinessInfo.IsChecked = false;
                        businessname.Text = "";
                        description.Text = "";
                        businessaddress.Text = "";
                        businessarea.Text = "";
                        txtGSTNO.Text = "";
                        PicCategory.SelectedIndex = 0;
                        PicBusinessCity.SelectedIndex = 0;
                        PicSellingArea.Text = "All";
                    }

                    // The photo is loaded by person id after all fields are filled, and then the
                    // edit panel is shown.
                    LoadImage(Convert.ToInt32(Datas.personid));
                    AddEdit_Data.IsVisible = true;
                }

            }
            // Setting SelectedItem to null raises this handler again with a null item, which the
            // null check above ignores. It also lets the same row be tapped again.
            ListDetail.SelectedItem = null;
        }

        /// <summary>
        /// Fetches all members of family mFamilyID for the logged-in person and app language, binds
        /// them to ListDetail and updates the record count. Being async void, it returns to its
        /// caller at the first await, so callers carry on before the list is refreshed.
        /// </summary>
        protected async void LoadData()
        {
            isRowEven = false;
            overlay.IsVisible = true;
            try
            {
                // The request body is form-encoded with personid, familyid and lang keys.
                FormUrlEncodedContent myPostData = new FormUrlEncodedContent
                        (
                            new KeyValuePair<string, string>[]
                            {
                                new KeyValuePair<string, string>("personid",InitData.LoginID.ToString()),
                                new KeyValuePair<string, string>("familyid",mFamilyID.ToString()),
                                new KeyValuePair<string, string>("lang", InitData.AppLanguage)
                            }
                        );

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "FamilyDetails/GetFamilyDetails", myPostData);
                var result = await response.Content.ReadAsStringAsync();

                // The reply is parsed as a JSON array of ModelFamilyDetails. Any failure in the
                // request or the parsing lands in the empty catch, which leaves the previous list
                // bound.
                List<Models.ModelFamilyDetails> DataTable = JsonConvert.DeserializeObject<List<Models.ModelFamilyDetails>>(result);
                ListViewData = new ObservableCollection<Models.ModelFamilyDetails>(DataTable);

                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
                    // For user type 1, the global fullview flag is taken from the first returned
                    // row.
                    if (InitData.UserType == 1)
                    {
                        InitData.fullview = ListViewData.FirstOrDefault().fullview;
                    }
                }
                else
                {
                    // An empty family hides the floating button, which also stops
                    // ListDetail_ItemSelected from opening the form.
                    ListDetail.ItemsSource = null;
                    FloatingActionButton.IsVisible = false;
                }
                RowCounts.Text = string.Format("{0} રેકોર્ડ", ListViewData.Count());
            }
            catch (Exception ex)
            {

            }
            // While isInit is set, the overlay stays up. LoadPickerData clears isInit and hides
            // the overlay when it finishes.
            if (!isInit) overlay.IsVisible = false;
        }

        /// <summary>
        /// Builds a ModelFamilyDetailsSet from the form and posts it as JSON to the familydetails
        /// endpoint, using mID from ListDetail_ItemSelected as the person id. The reply text
        /// decides the outcome: success reloads the list and closes the form, a photo problem
        /// offers to retry without the photo, and any other reply is shown as a message.
        /// </summary>
        protected async void AddUpdateData()
        {
            int cityid;
            // With no city selected, city id 0 is sent.
            if (PicCity.SelectedIndex < 0)
            {
                cityid = 0;
            }
            else
            {
                cityid = (int)PickerDatas_City.FirstOrDefault(x => x.cityname.Equals(PicCity.Items[PicCity.SelectedIndex])).cityid;
            }

            // Each picker's selected text is mapped back to its id by searching the matching
            // lookup list that LoadPickerData filled.
            int gender = (int)PickerDatas_Gender.FirstOrDefault(x => x.gender.Equals(PicGender.Items[PicGender.SelectedIndex])).genderid;
            int occupation = (int)PickerDatas_Occupation.FirstOrDefault(x => x.occupation.Equals(PicOccupation.Items[PicOccupation.SelectedIndex])).occuid;
            int relationid = (int)PickerDatas_Relation.FirstOrDefault(x => x.relation.Equals(PicRelation.Items[PicRelation.SelectedIndex])).relationid;
            int residentid = Pickers[0].residenttype.FirstOrDefault(x => x.residenttype.Equals(PicResidentType.Items[PicResidentType.SelectedIndex])).residentid;
            try
            {
                overlay.IsVisible = true;

                string myBase64String = "";
                // The chosen image file is read whole into memory and sent as Base64 text. With no
                // image chosen, photoimage is never assigned.
                if (imgPath != "")
                {
                    FileStream f = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                    byte[] b = new byte[f.Length];
                    f.Read(b, 0, Convert.ToInt32(f.Length));
                    f.Close();
                    myBase64String = Convert.ToBase64String(b);
                }

                // string.Format with an empty argument leaves the URL unchanged when it has no
                // placeholders.
                Uri uri = new Uri(string.Format(InitData.URL + "familydetails", string.Empty));
                Models.ModelFamilyDetailsSet ModelData = new Models.ModelFamilyDetailsSet();

                ModelData.personid = mID;
                ModelData.familyid = (int)mFamilyID;
                ModelData.fname = firstname.Text.Trim();
                ModelData.mname = midname.Text.Trim();
                ModelData.lname = lastname.Text.Trim();
                // membername joins the trimmed parts with single spaces, so an empty middle name
                // gives "A  C". Reading that back in ListDetail_ItemSelected splits it into "A",
                // "" and "C", which restores an empty middle field and C as the last name.
                ModelData.membername = firstname.Text.Trim() + " " + midname.Text.Trim() + " " + lastname.Text.Trim();
                ModelData.relation = PicRelation.Items[PicRelation.SelectedIndex];
                ModelData.relation_id = relationid;
                ModelData.maternalhome = maternalhome.Text.Trim();

                // The date of birth is formatted with en-US month names whatever the device
                // language, so 5 March 1990 becomes "05-Mar-1990".
                var culture = new CultureInfo("en-US");
                ModelData.dob = PicDOB.Date.ToString("dd-MMM-yyyy", culture);

                // TimeSpan.ToString gives the constant hh:mm:ss form, for example "14:30:00".
                ModelData.birthtime = PicBirthTime.Time.ToString();
                ModelData.birthplace = BirthPlace.Text.Trim();

                ModelData.gender = gender;
                // Marital status is sent as the picker index, the same convention used when it is
                // loaded.
                ModelData.matstatus = PicMatStatus.SelectedIndex;
                ModelData.inlaw_native = inlaw_native.Text;
                ModelData.husbandname = husbandname.Text;
                ModelData.height = height.Text;
                ModelData.weight = weight.Text;
                ModelData.education_type = PicEducation_Type.Items[PicEducation_Type.SelectedIndex];
                ModelData.education = education.Text;
                ModelData.occupation = PicOccupation.Items[PicOccupation.SelectedIndex];
                ModelData.occupation_id = occupation;
                ModelData.jobcompany = JobCompany.Text;
                ModelData.jobdesignation = JobDesignation.Text;
                ModelData.nativearea = nativearea.Text.Trim();
                ModelData.peraddr = peraddr.Text;
                ModelData.perarea = perarea.Text.Trim();
                ModelData.percityid = cityid;
                ModelData.perpin = perpin.Text;
                ModelData.residentid = residentid;
                ModelData.bloodgroup = PicBloodgroup.Items[PicBloodgroup.SelectedIndex];

                ModelData.notes = notes.Text;


                ModelData.mobileno = mobileno.Text;
                ModelData.alternateno = alternateno.Text;
                // All spaces are stripped from the email address before it is sent.
                ModelData.emailid = emailid.Text.Replace(" ", "");

                ModelData.update_by = (int)InitData.LoginID;
                ModelData.deletelock = (deletelock.IsChecked);

                // The selections of the two multi-select pickers are sent as their Text values.
                ModelData.preferredcountry = PicCountry.Text;
                ModelData.preferredcommunity = PicCommunityAreaTitle.Text;
                ModelData.donateblood = (ChkDonateBlood.IsChecked);
                ModelData.latitude = mLatitude;
                ModelData.longitude = mLongitude;
                ModelData.communitylanguage = InitData.Communitylang;
                ModelData.lang = InitData.AppLanguage;
                ModelData.isbusiness = isBusiness;


                // Business fields are filled only when isBusiness is set. Category and city names
                // are mapped back to ids through Pickers[0].
                if (isBusiness)
                {
                    ModelData.categoryid = (int)Pickers[0].businesscategory.FirstOrDefault(x => x.categoryname.Equals(PicCategory.Items[PicCategory.SelectedIndex])).categoryid;
                    ModelData.businessname = businessname.Text;
                    ModelData.description = description.Text;
                    ModelData.businessaddress = businessaddress.Text;
                    ModelData.businesscityid = (int)Pickers[0].businesscity.FirstOrDefault(x => x.cityname.Equals(PicBusinessCity.Items[PicBusinessCity.SelectedIndex])).cityid;
                    ModelData.businessarea = businessarea.Text;
                    ModelData.gstno = txtGSTNO.Text;
                    ModelData.sellingarea = PicSellingArea.Text;
                }

                if (myBase64String != "")
                {
                    ModelData.photoimage = myBase64String;
                }

                var client = new HttpClient();
                // Reference loops are ignored during serialization, and the body goes out as UTF-8
                // JSON.
                var content = new StringContent(JsonConvert.SerializeObject(ModelData, Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore }), Encoding.UTF8, "application/json");

                var response = await client.PostAsync(uri, content);
                var result = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                // Success is detected by the reply containing "SUCCESS" in any letter case.
                // LoadData then refreshes the list without being awaited.
                if (result.ToUpper().Contains("SUCCESS"))
                {
                    LoadData();
                    AddEdit_Data.IsVisible = false;
                    return;
                }
                else if (result.ToUpper().Contains("PHOTO"))
                {
                    // DisplayAlert returns true for its first button. Choosing it clears imgPath
                    // and calls this method again, so the second attempt carries no photo. The
                    // other button leaves the form open for changes.
                    if (await DisplayAlert("Photo Error", result, AppResources.Resources.BTNWithoutPhoto, AppResources.Resources.BTNClose))
                    {
                        imgPath = "";
                        AddUpdateData();
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Message", result, "Ok");
                }
            }
            catch (Exception ex)
            {
                // Failures in the request or the serialization hide the overlay and show the
                // exception message.
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");

            }
        }

        /// <summary>
        /// Posts mID, with the logged-in id as update_by, to DeletePerson. It then reloads the
        /// list, shows the service reply whatever it says, and closes the form.
        /// </summary>
        protected async void DeleteRecord()
        {
            try
            {
                overlay.IsVisible = true;
                var content = new FormUrlEncodedContent(
                                    new KeyValuePair<string, string>[]
                                    {
                                new KeyValuePair<string, string>("personid",mID.ToString()),
                                new KeyValuePair<string, string>("update_by",InitData.LoginID.ToString())
                                    }
                                );

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "familydetails/DeletePerson", content);
                var result = await response.Content.ReadAsStringAsync();

                // LoadData is not awaited, so the reply alert appears while the list is still
                // reloading.
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("", result, "Ok");
                AddEdit_Data.IsVisible = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// Fetches every lookup list for community mCommunityID in one call and binds them to the
        /// pickers. The collections stored here are what the other methods use to map between ids
        /// and display text.
        /// </summary>
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                var client = new HttpClient();
                // The parameters travel in the query string, and the post has no body.
                var response = await client.PostAsync(InitData.URL + "Familydetails/GetPickerData?communityid=" + mCommunityID.ToString() + "&loginid=" + InitData.LoginID, null);
                var result = await response.Content.ReadAsStringAsync();
                List<ModelPickers> DataTable = JsonConvert.DeserializeObject<List<ModelPickers>>(result);

                Pickers = new ObservableCollection<ModelPickers>(DataTable);

                // Only the first returned ModelPickers element is used. An empty reply leaves all
                // pickers unbound.
                if (Pickers.Count > 0)
                {
                    PicCategory.ItemsSource = Pickers[0].businesscategory;
                    PicBusinessCity.ItemsSource = Pickers[0].businesscity;

                    PicResidentType.ItemsSource = Pickers[0].residenttype;
                    // PicCity is given its own copy of the business city list, and
                    // PickerDatas_City is the copy used for city id lookups.
                    PickerDatas_City = new ObservableCollection<Community.Models.ClassCityMst>(Pickers[0].businesscity);
                    PicCity.ItemsSource = PickerDatas_City;

                    ObservableCollection<ClsEducation> _PickerValGroup_Education_Type =
                       new ObservableCollection<Models.ClsEducation>(Pickers[0].educationtype);
                    PicEducation_Type.ItemsSource = _PickerValGroup_Education_Type;
                    // Education type and blood group start on their first item.
                    PicEducation_Type.SelectedIndex = 0;

                    ObservableCollection<ClsBloodgroup> _PickerValGroup_Bloodgroup =
                       new ObservableCollection<Models.ClsBloodgroup>(Pickers[0].bloodgrouptype);
                    PicBloodgroup.ItemsSource = _PickerValGroup_Bloodgroup;
                    PicBloodgroup.SelectedIndex = 0;

                    PickerDatas_Gender = new ObservableCollection<Models.ClsGender>(Pickers[0].gendertype);
                    PicGender.ItemsSource = PickerDatas_Gender;

                    PickerDatas_MatStatus = new ObservableCollection<Models.ClsMatstatus>(Pickers[0].matstatusmst);
                    PicMatStatus.ItemsSource = PickerDatas_MatStatus;

                    PickerDatas_Relation = new ObservableCollection<Models.ClsRelation>(Pickers[0].relationmst);
                    PicRelation.ItemsSource = PickerDatas_Relation;

                    PickerDatas_Occupation = new ObservableCollection<Models.ClsOccupation>(Pickers[0].occupationmst);
                    PicOccupation.ItemsSource = PickerDatas_Occupation;
                    // Each multi-select block has its own empty catch, so a missing or malformed
                    // list leaves that picker unset without stopping the other blocks.
                    try

                    {
                        // Country names fill PicCountry in the same order as ListCountryData, so
                        // row positions double as picker indexes. Any entry named "All" starts
                        // selected.
                        ListCountryData = new ObservableCollection<MatrimonialCountry>(Pickers[0].matrimonial_country);
                        int irow = 0;
                        List<int> idx = new List<int>();
                        List<string> countryarr = new List<string>();
                        foreach (var i in ListCountryData)
                        {
                            countryarr.Add(i.country);
                            if (i.country == "All") idx.Add(irow);
                            irow += 1;
                        }
                        PicCountry.ItemsSource = countryarr;
                        PicCountry.SelectedIndices = idx;
                    }
                    catch { }

                    try
                    {
                        // Community titles follow the same pattern: PicCommunityAreaTitle items
                        // follow PickerCommunityArea's order, which ListDetail_ItemSelected relies
                        // on, and "All" starts selected.
                        PickerCommunityArea = new ObservableCollection<MatrimonialCommunityArea>(Pickers[0].communitygrouptitle);
                        int irow = 0;
                        List<int> idx = new List<int>();
                        List<string> communityarr = new List<string>();
                        foreach (var i in PickerCommunityArea)
                        {
                            communityarr.Add(i.communitygrouptitle);
                            if (i.communitygrouptitle == "All") idx.Add(irow);
                            irow += 1;
                        }
                        PicCommunityAreaTitle.ItemsSource = communityarr;
                        PicCommunityAreaTitle.SelectedIndices = idx;
                    }
                    catch { }

                    try
                    {
                        // Selling-area cities follow the same pattern with ListBusinessCityData,
                        // so "All" starts selected and row positions match PicSellingArea's
                        // indexes.
                        ListBusinessCityData = new ObservableCollection<modelBusinessCity>(Pickers[0].businessarea);
                        int irow = 0;
                        List<int> idxc = new List<int>();
                        List<string> cityarr = new List<string>();
                        foreach (var i in ListBusinessCityData)
                        {
                            cityarr.Add(i.cityname);
                            if (i.cityname == "All") idxc.Add(irow);
                            irow += 1;
                        }
                        PicSellingArea.ItemsSource = cityarr;
                        PicSellingArea.SelectedIndices = idxc;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }

            overlay.IsVisible = false;
            // Clearing isInit here lets later LoadData calls hide the overlay themselves.
            isInit = false;
        }

        /// <summary>
        /// Registers member mID for a matrimonial fair, sending fair id "0", the logged-in user as
        /// registrant, and the height and weight label text. The add button is hidden after any
        /// reply. An empty reply counts as success, and any other reply is shown as the message.
        /// </summary>
        private async void AddMatrimonialFair()
        {
            try
            {
                overlay.IsVisible = true;
                var content = new FormUrlEncodedContent(
                                    new KeyValuePair<string, string>[]
                                    {
                                        new KeyValuePair<string, string>("fairid", "0"),
                                        new KeyValuePair<string, string>("personid", mID.ToString()),
                                        new KeyValuePair<string, string>("registerby", InitData.LoginID.ToString()),
                                        new KeyValuePair<string, string>("height",lblheight.Text),
                                        new KeyValuePair<string, string>("weight",lblweight.Text)
                                    }
                                );

                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Events/RegisterMatrimonialMember", content);
                var result = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                AddInMatrimonialFair.IsVisible = false;
                if (result != "")
                {
                    await DisplayAlert("Message", result, "Ok");
                    return;
                }

                await DisplayAlert("Message", "Add Successfully...", "Ok");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }
    }
}
