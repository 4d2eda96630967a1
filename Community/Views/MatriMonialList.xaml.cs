/*
 * Lets the logged-in member search matrimonial profiles for a chosen marriageable family member,
 * using a filter panel, and lists the matches. The constructor starts LoadPickerData, which fills
 * each filter control from its own server call. Choosing a person in PicViewFor sets the age
 * slider, marital status, preferred country and community areas from that person's record, and a
 * change in the area text reloads the community groups. The search button or pull-to-refresh calls
 * LoadData, which posts the filters and replaces ListViewData; the search box then filters that
 * cached list locally, and tapping a row opens PersonDetails.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;

using Community.AppResources;
using Community.Services;
using Community.Models;

using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatriMonialList : ContentPage
    {
        /// <summary>
        /// Holds the last server result; the search box filters this list without another request,
        /// and it starts empty, so typing before any search finds nothing.
        /// </summary>
        private ObservableCollection<ClsMatriMonial> ListViewData = new ObservableCollection<ClsMatriMonial>();
        /// <summary>
        /// Lookup lists from the server, used to map picker display text back to ids and fields;
        /// each stays null if its load fails.
        /// </summary>
        private ObservableCollection<MatrimonialCountry> ListCountryData;
        private ObservableCollection<ClsMatstatus> PickerStatus;
        private ObservableCollection<ClsMarriageable> PickerMarriageable;
        private ObservableCollection<ClsCommunityArea> ListCommunityArea;
        private ObservableCollection<ClsCommunityGroup> ListCommunityGroup;
        private ObservableCollection<ClsEducation> PickerEducation;
        private ObservableCollection<ClsResident> PickerResident;

        /// <summary>
        /// Flipped for every cell that gets coloured, so rows alternate colours; it is not reset
        /// when a new result is loaded.
        /// </summary>
        bool isRowEven;
        int mPersonID = 0;
        string mMemberName = "";
        int mFamilyID = 0;
        /// <summary>
        /// Person id of the family member being searched for, taken from PicViewFor; sent as
        /// viewfor and passed on to PersonDetails, and 0 until a person is chosen.
        /// </summary>
        int mViewFor = 0;
        /// <summary>
        /// Search age range written by ShowAgeRange and sent as minage and maxage.
        /// </summary>
        int mMinAge = 0;
        int mMaxAge = 0;
        /// <summary>
        /// Gender of the person chosen in PicViewFor.
        /// </summary>
        int mfType = 0;
        string mTItle = "";

        public MatriMonialList(string PageTitle)
        {
            InitializeComponent();
            ListDetail.ItemTemplate = new DataTemplate(CreateMatrimonyCell);
            BindingContext = this;

            mTItle = PageTitle;
            // ListDetail_ItemSelected clears Title before opening PersonDetails, so the title is
            // set again each time the page reappears.
            Appearing += _Appring;

            // The help toolbar icon is added only when a help URL is configured.
            if (InitData.HelpURL != "")
            {
                var HelpIcon = new ToolbarItem();
                HelpIcon = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromResource("Community.Images.icon_info.png"),
                };
                HelpIcon.Clicked += MnuHelp_Clicked;
                ToolbarItems.Add(HelpIcon);

            }

            // LoadPickerData is async void, so the constructor continues at its first await and
            // the filter controls are filled later.
            LoadPickerData();

            if (Device.RuntimePlatform == Device.Android) { SearchinListView.HeightRequest = 40; }
            View_Selection.IsVisible = true;
            // Starting value 25 gives a minimum of 25 - 6 = 19, which ShowAgeRange raises to 21,
            // so the label reads "( 21 - 25 )".
            AgeRange.Value = 25;
            ShowAgeRange();

            new Advertise(this, false, false, true);

        }

        void _Appring(object sender, EventArgs e)
        {
            this.Title = mTItle;
        }

        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end of this method raises ItemSelected again with
            // null, which must return here instead of navigating.
            if (e.SelectedItem == null)
            {
                return;
            }
            else
            {
                ClsMatriMonial mMatriMonial = (ClsMatriMonial)e.SelectedItem;
                mPersonID = (int)mMatriMonial.personid;
                mMemberName = mMatriMonial.membername;
                mFamilyID = (int)mMatriMonial.familyid;
                Title = "";
                // PushAsync is not awaited; the details page gets the row's person, the "MAT"
                // mode, and the member being searched for.
                Navigation.PushAsync(new PersonDetails(mPersonID, "MAT", true,mViewFor));
            }
            // Clearing the selection lets the same row be tapped again.
            ListDetail.SelectedItem = null;
        }

        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData returns at its first await, so IsBusy goes back to false before the results
            // arrive; LoadData's own overlay covers the wait.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        protected async void LoadData()
        {
            // The overlay is hidden at the end of the method, outside the try, so it closes after
            // both success and error.
            overlay.IsVisible = true;
            string _Result = "";

            try
            {
                // Maps the chosen status name back to its id by matching display text; with no
                // selection or no loaded statuses this throws, and the catch shows the message.
                ClsMatstatus result0 = PickerStatus.FirstOrDefault(x => x.statusname.Equals(PicMatStatus.Items[PicMatStatus.SelectedIndex]));
                int mMatStatus = (int)result0.statusid;

                // Same lookup for the chosen person, giving the gender sent as srhMFType.
                ClsMarriageable result_mf = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex]));
                int srhMFType = (int)result_mf.gender;

                // Multi-select filters send their Text, country sends the picker's displayed item;
                // personid is the logged-in member while viewfor is the family member searched
                // for.
                var values = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("minage", mMinAge.ToString()),
                    new KeyValuePair<string, string>("maxage", mMaxAge.ToString()),
                    new KeyValuePair<string, string>("edutype", PicEducation_Type.Text),
                    new KeyValuePair<string, string>("country", PicCountry.Items[PicCountry.SelectedIndex].ToString()),
                    new KeyValuePair<string, string>("communityarea", PicCommunityArea.Text),
                    new KeyValuePair<string, string>("statusid", mMatStatus.ToString()),
                    new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("viewfor", mViewFor.ToString()),
                    new KeyValuePair<string, string>("residenttype", PicResidentType.Text),
                    new KeyValuePair<string, string>("communitygrouptitle", PicCommunityGroup.Text),
                    new KeyValuePair<string, string>("srhMFType", srhMFType.ToString()),
                });

                HttpClient client = new HttpClient();
                var _Response = await client.PostAsync(InitData.URL + "matrimonial/GETMatrimonialList", values);

                _Result = await _Response.Content.ReadAsStringAsync();

                // An empty body counts as no matches: the list and count are cleared and an alert
                // is shown.
                if (_Result != "" && _Result != null)
                {
                    var _records = JsonConvert.DeserializeObject<List<ClsMatriMonial>>(_Result);
                    // Replacing ListViewData keeps the search box filtering the newest result; the
                    // filter panel is hidden once results are shown.
                    ListViewData = new ObservableCollection<ClsMatriMonial>(_records);
                    ListDetail.ItemsSource = ListViewData;
                    RecordCount.Text = string.Format("{0} {1}", AppResources.Resources.NoOfRecords, ListViewData.Count());
                    View_Selection.IsVisible = false;
                }
                else
                {
                    RecordCount.Text = string.Format("{0} {1}", AppResources.Resources.NoOfRecords, "0");
                    ListDetail.ItemsSource = null;
                    await DisplayAlert("Information", "No Record(s) as your criteria", AppResources.Resources.BTNClose);
                }
            }
            catch (Exception ex)
            {
                // When the server returned a body that could not be read as a list, that body is
                // shown as the error text; otherwise the exception message is shown.
                if (_Result != "")
                {
                    await DisplayAlert("Error", _Result, AppResources.Resources.BTNClose);
                }
                else
                {
                    await DisplayAlert("Error", ex.Message, AppResources.Resources.BTNClose);
                }
            }
            overlay.IsVisible = false;
        }

        void BtnFilter_Clicked(object sender, EventArgs e)
        {
            // Reopens the filter panel; the controls keep their earlier values.
            View_Selection.IsVisible = true;
        }

        void BtnFilterSearch_Clicked(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Filters ListViewData on the device. Member name matches anywhere, case-insensitively;
        /// city and native names must start with the text; profile id must start with it,
        /// case-sensitively. Typing "ra" matches a name with "RA" in the middle but a city only if
        /// it begins with "RA".
        /// </summary>
        void SearchinListView_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            int mRecordCount = 0;

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                mRecordCount = ListViewData.Count();
            }
            else
            {
                var result_query = ListViewData.Where(x => x.membername.ToUpper().Contains(e.NewTextValue.ToUpper())
                     || x.cityname.ToUpper().StartsWith(e.NewTextValue.ToUpper())
                     || x.nativename.ToUpper().StartsWith(e.NewTextValue.ToUpper())
                     || x.profileid.StartsWith(e.NewTextValue)
                     );
                ListDetail.ItemsSource = result_query;
                // result_query is a deferred query, so Count() runs the filter again to get the
                // number of visible rows.
                mRecordCount = result_query.Count();
            }

            RecordCount.Text = string.Format("{0} {1}", AppResources.Resources.NoOfRecords, mRecordCount);
        }

        void Cell_Appearing(object sender, EventArgs e)
        {
            var mViewCell = (ViewCell)sender;
            // Only a view still at the default background is coloured, so a view keeps its colour
            // and the toggle moves only when a view is newly coloured.
            if (mViewCell.View != null && mViewCell.View.BackgroundColor == Color.Default)
            {
                // Colours come from application resources as hex strings; true picks
                // ListviewOddRow, false picks ListviewEvenRow.
                mViewCell.View.BackgroundColor = isRowEven ? Color.FromHex(Application.Current.Resources["ListviewOddRow"].ToString()) : Color.FromHex(Application.Current.Resources["ListviewEvenRow"].ToString());
                isRowEven = !isRowEven;
            }
        }

        /// <summary>
        /// Loads the five lookups one after another; each has its own try, so one failed call
        /// leaves only its control empty and the rest still load.
        /// </summary>
        async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient client_education = new HttpClient();
                // Every education type is preselected by setting indices 0..n-1; with three types
                // SelectedIndices is [0, 1, 2], so the default search covers all of them.
                var _resp = await client_education.GetAsync(InitData.URL + "sql/GetJsonResult?query=select cast((select edutype from educationtype for json path) as nvarchar(MAX))");
                string _allowededucationtype = await _resp.Content.ReadAsStringAsync();
                var _allowededucationtypes = JsonConvert.DeserializeObject<List<ClsEducation>>(_allowededucationtype);
                PickerEducation = new ObservableCollection<ClsEducation>(_allowededucationtypes);

                int mEduType = 0;
                List<int> lis_edu = new List<int>();
                List<string> source_edu = new List<string>();
                foreach (ClsEducation item_rel in PickerEducation)
                {
                    source_edu.Add(item_rel.edutype);
                    lis_edu.Add(mEduType);
                    mEduType = mEduType + 1;
                }
                PicEducation_Type.ItemsSource = source_edu;
                PicEducation_Type.SelectedIndices = lis_edu;
            }
            catch (Exception) { }

            try
            {
                HttpClient client_country = new HttpClient();
                var _resp = await client_country.GetAsync(InitData.URL + "Matrimonial/allcountry?communityid=" + InitData.CommunityID);
                string _Result = await _resp.Content.ReadAsStringAsync();

                var _records = JsonConvert.DeserializeObject<List<MatrimonialCountry>>(_Result);
                ListCountryData = new ObservableCollection<MatrimonialCountry>(_records);
                if (ListCountryData.Count > 0)
                {
                    PicCountry.ItemsSource = ListCountryData;
                    // IndexOf returns -1 when no country is named "All", which leaves the picker
                    // with no selection.
                    PicCountry.SelectedIndex = PicCountry.Items.IndexOf("All");
                }
            }
            catch (Exception) { }

            try
            {
                HttpClient client_status = new HttpClient();
                // The app language is sent as a quoted argument, with each single quote doubled so
                // it stays inside the quotes.
                var _response = await client_status.GetAsync(InitData.URL + "sql?query=GETMatrimonialStatus '" + InitData.AppLanguage?.Replace("'", "''") + "'");
                string _Result = await _response.Content.ReadAsStringAsync();

                var _records = JsonConvert.DeserializeObject<List<ClsMatstatus>>(_Result);
                PickerStatus = new ObservableCollection<ClsMatstatus>(_records);
                if (PickerStatus.Count > 0)
                {
                    PicMatStatus.ItemsSource = PickerStatus;
                    // The first status is preselected; choosing a person later replaces it with
                    // that person's status.
                    PicMatStatus.SelectedIndex = 0;
                }
            }
            catch (Exception) { }

            try
            {
                HttpClient client_resident = new HttpClient();
                var _resp = await client_resident.GetAsync(InitData.URL + "sql/GetJsonResult?query=select cast((select * from residentmst for json path) as nvarchar(MAX))");
                string _residentype = await _resp.Content.ReadAsStringAsync();
                var _residenttype = JsonConvert.DeserializeObject<List<ClsResident>>(_residentype);
                PickerResident = new ObservableCollection<ClsResident>(_residenttype);

                int mResidentType = 0;
                List<int> lis = new List<int>();
                List<string> source = new List<string>();
                foreach (ClsResident item_rel in PickerResident)
                {
                    source.Add(item_rel.residenttype);
                    lis.Add(mResidentType);
                    mResidentType = mResidentType + 1;
                }
                PicResidentType.ItemsSource = source;
                // All resident types are preselected, the same way as education types.
                PicResidentType.SelectedIndices = lis;
            }
            catch (Exception) { }

            try
            {
                HttpClient client_marriageable = new HttpClient();
                // Gets the marriageable persons linked to the logged-in member and preselects the
                // first.
                var _response = await client_marriageable.PostAsync(InitData.URL + "matrimonial/GetMarriageable?loginid=" + InitData.LoginID, null);
                string _Result = await _response.Content.ReadAsStringAsync();
                var _records = JsonConvert.DeserializeObject<List<ClsMarriageable>>(_Result);
                // A null list means there is nobody to search for: search is disabled, the panel
                // hidden and an alert shown. An empty JSON array is not null and just gives an
                // empty picker.
                if (_records != null)
                {
                    PickerMarriageable = new ObservableCollection<ClsMarriageable>(_records);
                    PicViewFor.ItemsSource = PickerMarriageable;
                    PicViewFor.SelectedIndex = 0;
                }
                else
                {
                    BtnSearch.IsEnabled = false;
                    View_Selection.IsVisible = false;
                    await DisplayAlert("Error", AppResources.Resources.MatrimonialCharacterError, "Close");
                }
            }
            catch (Exception) { }
            overlay.IsVisible = false;
        }

        void AgeRange_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            ShowAgeRange();
        }

        void ShowAgeRange()
        {
            // The range is the six years up to the slider value, never below 21: value 30 gives 24
            // - 30, value 24 gives 18 raised to 21, so 21 - 24.
            mMinAge = (int)AgeRange.Value - 6;
            if (mMinAge < 21) { mMinAge = 21; }
            mMaxAge = (int)AgeRange.Value;
            LBLAgeRange.Text = string.Format("( {0} - {1} )", mMinAge, mMaxAge);
        }

        async void PicViewFor_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every field of the chosen person is found by matching the displayed name, so when
            // two persons share a name the first one is used.
            mViewFor = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).personid;
            int mAge = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).age;
            int mAgeRange = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).agerange;
            // These locals hide the fields of the same name; they bound the slider, while the
            // search range is set by ShowAgeRange.
            int mMinAge = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).minage;
            int mMaxAge = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).maxage;

            // The bounds are widened to 21 - 65 before the value and the person's own bounds are
            // applied. Going straight from bounds 30 - 40 to 21 - 28 would set a Maximum below the
            // current Minimum, which Slider rejects, and the value could be clamped to the old
            // range.
            AgeRange.Maximum = 65;
            AgeRange.Minimum = 21;
            AgeRange.Value = mAgeRange;
            AgeRange.Maximum = mMaxAge;
            AgeRange.Minimum = mMinAge;

            int _matstatusid = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).matstatus;
            // The person's status id is mapped to its name and then to a picker index; a missing
            // status gives -1 and clears the selection.
            PicMatStatus.SelectedIndex = PicMatStatus.Items.IndexOf(PickerStatus?.FirstOrDefault(x => x.statusid.Equals(Convert.ToInt32(_matstatusid)))?.statusname.ToString());

            // The "##" format prints no digits for an age of 0, and 27 as "27".
            MemberAge.Text = string.Format("{0:##}", mAge);

            mfType = PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).gender;

            LBLPreferredCountry.Text = "( " + PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).preferredcountry + " )";

            var mResIndex = 0;
            overlay.IsVisible = true;
            try
            {
                HttpClient client_area = new HttpClient();
                // Fetches the community areas for the logged-in member; all are selected first and
                // narrowed to the person's areas below.
                var _resp1 = await client_area.GetAsync(InitData.URL + "sql/GetJsonResult?query=GetCommunityArea " + InitData.LoginID);
                string _commarea = await _resp1.Content.ReadAsStringAsync();

                var _records = JsonConvert.DeserializeObject<List<ClsCommunityArea>>(_commarea);
                ListCommunityArea = new ObservableCollection<ClsCommunityArea>(_records);

                mResIndex = 0;
                List<int> lis_area = new List<int>();
                List<string> source_area = new List<string>();
                foreach (ClsCommunityArea item_rel in ListCommunityArea)
                {
                    source_area.Add(item_rel.communityarea);
                    lis_area.Add(mResIndex);
                    mResIndex = mResIndex + 1;
                }
                PicCommunityArea.ItemsSource = source_area;
                PicCommunityArea.SelectedIndices = lis_area;
            }
            catch (Exception ex)
            {
                // Without the areas there is nothing to select below.
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
                return;
            }

            mResIndex = 0;
            List<int> lis = new List<int>();

            // An area is kept when its name occurs in the person's communityarea text, so a person
            // stored as "North,East" gets both "North" and "East" selected. This is substring
            // matching, so an area whose name lies inside a longer one also matches.
            foreach (ClsCommunityArea item_area in ListCommunityArea)
            {
                if (PickerMarriageable.FirstOrDefault(x => x.membername.Equals(PicViewFor.Items[PicViewFor.SelectedIndex])).communityarea.Contains(item_area.communityarea))
                {
                    lis.Add(mResIndex);
                }
                mResIndex = mResIndex + 1;
            }
            PicCommunityArea.SelectedIndices = lis;
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Each change in the selected areas reloads the community groups for those areas and
        /// selects every group.
        /// </summary>
        async void PicCommunityArea_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                // Sends the selected area text together with the app's community group.
                var _response = await client.PostAsync(InitData.URL + "Matrimonial/GetCommunityAreaGroup?communityarea=" + PicCommunityArea.Text + "&communitygroup=" + InitData.CommunityGroup, null);
                string result = await _response.Content.ReadAsStringAsync();

                var _records = JsonConvert.DeserializeObject<List<ClsCommunityGroup>>(result);
                ListCommunityGroup = new ObservableCollection<ClsCommunityGroup>(_records);

                int mResIndex = 0;
                List<int> lis_area = new List<int>();
                List<string> source_area = new List<string>();
                foreach (ClsCommunityGroup item_rel in ListCommunityGroup)
                {
                    source_area.Add(item_rel.communitygrouptitle);
                    lis_area.Add(mResIndex);
                    mResIndex = mResIndex + 1;
                }
                PicCommunityGroup.ItemsSource = source_area;
                PicCommunityGroup.SelectedIndices = lis_area;
            }
            catch (Exception) { }
            overlay.IsVisible = false;
        }

        void MnuHelp_Clicked(object sender, EventArgs e)
        {
            // Opens the matrimonial help page in the app's language.
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "matrimonial?language=" + InitData.AppLanguage));
        }
    }
}
