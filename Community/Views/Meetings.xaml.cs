/*
 * Lists a community's meetings from a web service and lets the user open one as a read-only detail
 * view, an edit form, or a QR card for the meeting, depending on the user type and the meeting's
 * flags. Adding, saving and deleting go through the AddEdit_Data form. Attendees are recorded by
 * scanning a QR code and shown in the View_Presents panel. The field mID is the shared "current
 * meeting". Every entry point sets it before calling ShowQRCode, PresentView, QRScan_Clicked,
 * AddUpdateData or the delete request. ListViewData and PickerDatas_MeetingType hold the last
 * loaded meetings and meeting types.
 */
using Community.AppResources;
using Community.Controls;
using Community.Models;
using Community.Services;
using Newtonsoft.Json;
using Plugin.Screenshot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Meetings : ContentPage
    {
        /// <summary>
        /// Replaced on each successful LoadData and searched by ShowQRCode for the meeting whose id
        /// is in mID; null until the first load succeeds.
        /// </summary>
        private ObservableCollection<ModelMeetings> ListViewData;
        private ObservableCollection<ModelPresent> ListViewPresent;
        /// <summary>
        /// Meeting types from the server, used both ways: the code-to-name lookup when filling the
        /// edit form, and the name-to-code lookup when saving.
        /// </summary>
        private ObservableCollection<ModelMeetingType> PickerDatas_MeetingType;
        /// <summary>
        /// Current meeting id. An empty string is what the save sends for a new meeting;
        /// FloatingActionButton_Clicked resets it to that.
        /// </summary>
        private string mID = "";
        /// <summary>
        /// Toggled once for each cell that gets colored, so the colors alternate in the order cells
        /// appear rather than by item index.
        /// </summary>
        private bool isRowEven;

        public Meetings()
        {
            InitializeComponent();
            // Both loads are async void and are not awaited, so the constructor returns while both
            // requests are still running.
            LoadPickerData();
            LoadData();

            //Menu Option with Help menu so all pages display help menu
            if (InitData.HelpURL != "")
            {
                var tool1 = new ToolbarItem();
                tool1 = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromResource("Community.Images.icon_info.png"),
                };
                tool1.Clicked += MnuHelp_Clicked;
                ToolbarItems.Add(tool1);
            }
            Appearing += Appring;
            // Placeholder holding only the prefix; ShowQRCode appends the meeting id to it.
            QRCode.BarcodeValue = "MeetingID:";
            // Only user types 0 and 2 see the add button, and ListDetail_ItemSelected opens the
            // edit form only while it is visible.
            if (InitData.UserType == 0 || InitData.UserType == 2)
            {
                FloatingAction.IsVisible = true;
            }
            // One recognizer is shared by both stacks, so tapping either one opens the attendee
            // list for the meeting in mID.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => PresentView();
            Stk_Present01.GestureRecognizers.Add(tap);
            Stk_Present02.GestureRecognizers.Add(tap);
        }

        private void Appring(object sender, EventArgs e)
        {
            Title = "Meetings";
        }

        /// <summary>
        /// A cell is colored only while its background is still Default, so a cell that appears
        /// again keeps its color. The first cell gets "ListviewEvenRow" (flag false), the second
        /// "ListviewOddRow", and so on. Both resources must be hex color strings because they pass
        /// through ToString and FromHex.
        /// </summary>
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var view = (ViewCell)sender;
            if (view.View != null && view.View.BackgroundColor == Color.Default)
            {
                view.View.BackgroundColor = isRowEven ? Color.FromHex(Xamarin.Forms.Application.Current.Resources["ListviewOddRow"].ToString()) : Color.FromHex(Xamarin.Forms.Application.Current.Resources["ListviewEvenRow"].ToString());
                isRowEven = !isRowEven;
            }
        }

        /// <summary>
        /// For user types 0, 2 and 4, adds three context actions to each meeting cell. Each action
        /// carries the cell's meeting as CommandParameter, and its handler reads the meeting id
        /// from that.
        /// </summary>
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            ViewCell myCell = (ViewCell)sender;

            if (myCell.BindingContext is ModelMeetings _item)
            {
                if (InitData.UserType == 0 || InitData.UserType == 2 || InitData.UserType == 4)
                {
                    MenuItem mnuitem = new MenuItem();
                    mnuitem.Clicked += QrCode;
                    mnuitem.Text = "Show QRCode";
                    mnuitem.IsDestructive = true;
                    mnuitem.CommandParameter = myCell.BindingContext;
                    myCell.ContextActions.Add(mnuitem);

                    mnuitem = new MenuItem();
                    mnuitem.Clicked += AddPresent;
                    mnuitem.Text = "Add Present";
                    mnuitem.IsDestructive = true;
                    mnuitem.CommandParameter = myCell.BindingContext;
                    myCell.ContextActions.Add(mnuitem);

                    mnuitem = new MenuItem();
                    mnuitem.Clicked += ShowPresent;
                    mnuitem.Text = "Show Present";
                    mnuitem.IsDestructive = true;
                    mnuitem.CommandParameter = myCell.BindingContext;
                    myCell.ContextActions.Add(mnuitem);
                };
            }
        }

        /// <summary>
        /// Picks one of three outcomes for a tapped meeting. For user types 0 or 2, an editable
        /// agenda or minutes opens the edit form; otherwise showqrcode opens the QR card. Every
        /// other case opens the read-only detail view. Example: user type 2 with agendaedit false
        /// and minutesinfoedit true opens the form with type, dates and delete disabled and only
        /// the minutes editable. User type 4 always gets the detail view.
        /// </summary>
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ModelMeetings _items = (ModelMeetings)e.SelectedItem;

                if (InitData.UserType == 0 || InitData.UserType == 2)
                {
                    if (_items.agendaedit || _items.minutesinfoedit)
                    {
                        // Selection is cleared and nothing opens while the add button is hidden.
                        if (FloatingAction.IsVisible == false) { ListDetail.SelectedItem = null; return; }

                        // The minimum date is set first, to the meeting's own start, so assigning
                        // Date next is not held back by an earlier, later minimum.
                        startdate.MinimumDate = _items.startdate;
                        mID = _items.meetingid;
                        // Maps the stored type code to its name and then to the picker index. With
                        // no match, IndexOf(null) gives -1, which leaves no type selected, and
                        // BtnSave_Clicked then rejects the form.
                        PicMeetingType.SelectedIndex = PicMeetingType.Items.IndexOf(PickerDatas_MeetingType?.FirstOrDefault(x => x.meetingtype.Equals(_items.meetingtype))?.meetingname.ToString());
                        startdate.Date = _items.startdate;
                        starttime.Time = _items.startdate.TimeOfDay;
                        // enddate carries only a time of day; the save combines it with
                        // startdate's day.
                        enddate.Time = _items.enddate.TimeOfDay;
                        txtAgenda.Text = _items.agenda;
                        txtMinutesInfo.Text = _items.minutesinfo;
                        txtPlace.Text = _items.place;

                        PicMeetingType.IsEnabled = _items.agendaedit;
                        txtMinutesInfo.IsReadOnly = !_items.minutesinfoedit;
                        txtMinutesInfo.IsEnabled = true;
                        startdate.IsEnabled = _items.agendaedit;
                        starttime.IsEnabled = _items.agendaedit;
                        enddate.IsEnabled = _items.agendaedit;
                        BtnDelete.IsVisible = _items.agendaedit;

                        BtnSave.IsVisible = true;
                        AddEdit_Data.IsVisible = true;
                        // Clearing the selection lets the same row be tapped again. The handler
                        // re-entry this causes has a null SelectedItem and is ignored by the check
                        // above.
                        ListDetail.SelectedItem = null;
                        return;
                    }
                }
                if (InitData.UserType == 0 || InitData.UserType == 2)
                {
                    if (_items.showqrcode)
                    {
                        mID = _items.meetingid;
                        ShowQRCode();
                        ListDetail.SelectedItem = null;
                        return;
                    }
                }
                mID = _items.meetingid;
                lblMeetingType.Text = _items.meetingname;
                // The end shows only its time, because a meeting is shown and saved as lasting
                // within one day.
                lblmeetingdate.Text = _items.startdate.ToString("dd-MMM-yyyy hh:mm tt") + " to " + _items.enddate.ToString("hh:mm tt");
                lblPlace.Text = _items.place;
                lblAgenda.Text = _items.agenda;
                lblMinutesInfo.Text = _items.minutesinfo;
                lblPresent.Text = _items.present.ToString();
                Cont_ViewData.IsVisible = true;
            }
            ListDetail.SelectedItem = null;
        }

        /// <summary>
        /// Context action: makes the cell's meeting current and shows its QR card.
        /// </summary>
        private void QrCode(object sender, EventArgs e)
        {
            var customobj = ((MenuItem)sender).CommandParameter;
            var mtng = (ModelMeetings)customobj;
            mID = mtng.meetingid;
            ShowQRCode();
        }

        /// <summary>
        /// Context action: makes the cell's meeting current and starts a scan that records an
        /// attendee for it.
        /// </summary>
        private void AddPresent(object sender, EventArgs e)
        {
            var customobj = ((MenuItem)sender).CommandParameter;
            var mtng = (ModelMeetings)customobj;
            mID = mtng.meetingid;
            QRScan_Clicked();
        }

        /// <summary>
        /// Context action: makes the cell's meeting current and opens its attendee list.
        /// </summary>
        private void ShowPresent(object sender, EventArgs e)
        {
            var customobj = ((MenuItem)sender).CommandParameter;
            var mtng = (ModelMeetings)customobj;
            mID = mtng.meetingid;
            PresentView();
        }

        private void ShowQRCode()
        {
            // Requires ListViewData to be loaded and to contain mID; the card is filled from that
            // list entry.
            ModelMeetings _items = ListViewData.FirstOrDefault(x => x.meetingid == mID);

            // Scanning this code yields the "MeetingID:" prefix followed by the meeting id.
            QRCode.BarcodeValue = "MeetingID:" + _items.meetingid;
            AppName.Text = InitData.AppName;
            MeetingType.Text = _items.meetingname;
            MeetingDate.Text = _items.startdate.ToString("dd-MMM-yyyy");
            MeetingTime.Text = _items.startdate.ToString("hh:mm tt") + " to " + _items.enddate.ToString("hh:mm tt");
            lblBarPresent.Text = _items.present.ToString();
            SCR_ViewQR.IsVisible = true;
        }

        /// <summary>
        /// Posts with no body and the community id in the query string. A non-empty reply is bound
        /// as the meeting list, with a count label. An empty reply clears the list. Save and delete
        /// call this again to refresh, and the overlay is hidden after either branch or an
        /// exception.
        /// </summary>
        protected async void LoadData()
        {
            overlay.IsVisible = true;

            try
            {
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Meeting/get?communityid=" + InitData.CommunityID, null);

                var responseString = await response.Content.ReadAsStringAsync();

                if (responseString != "" && responseString != null)
                {
                    var items = JsonConvert.DeserializeObject<List<ModelMeetings>>(responseString);

                    ListViewData = new ObservableCollection<ModelMeetings>(items);
                    ListDetail.ItemsSource = ListViewData;
                    RowCounts.Text = string.Format("{0} {1}", ListViewData.Count(), Community.AppResources.Resources.NoOfRecords);
                }
                else
                {
                    ListDetail.ItemsSource = null;
                }
            }
            catch (Exception)
            {
                // The previous list's count is kept and the literal "0" takes the label's place: 7
                // earlier rows give "7 0", and no earlier load gives "0 0".
                RowCounts.Text = string.Format("{0} {1}", ListViewData?.Count() ?? 0, "0");
            }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Fetches meeting types with a GET. The picker is bound only when the list is non-empty,
        /// and PickerDatas_MeetingType stays null if the request or parsing throws.
        /// </summary>
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "meeting/meetingtype");
                var responseString = await response.Content.ReadAsStringAsync();
                var items = JsonConvert.DeserializeObject<List<ModelMeetingType>>(responseString);

                PickerDatas_MeetingType = new ObservableCollection<ModelMeetingType>(items);

                if (PickerDatas_MeetingType.Count > 0)
                {
                    PicMeetingType.ItemsSource = PickerDatas_MeetingType;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the form for a new meeting. The empty mID makes the save a new record, and
        /// minutes are disabled because a new meeting has none yet.
        /// </summary>
        private void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            mID = "";
            PicMeetingType.IsEnabled = true;

            startdate.IsEnabled = true;
            starttime.IsEnabled = true;
            enddate.IsEnabled = true;

            txtPlace.Text = "";
            txtMinutesInfo.Text = "";
            txtAgenda.Text = "";
            txtAgenda.IsReadOnly = false;
            txtMinutesInfo.IsEnabled = false;

            startdate.Date = DateTime.Today;
            // User types 0 and 4 may schedule from today; any other user type must start from
            // tomorrow.
            if (InitData.UserType == 0 || InitData.UserType == 4)
            {
                startdate.MinimumDate = DateTime.Today;
            }
            else
            {
                startdate.MinimumDate = DateTime.Today.AddDays(1);
            }

            // DateTime.Today has a zero time, so the end time starts at 00:00, and saving is
            // rejected until it is set later than the start.
            enddate.Time = DateTime.Today.TimeOfDay;
            AddEdit_Data.IsVisible = true;
            BtnSave.IsVisible = true;
        }

        /// <summary>
        /// Maps the picked type name back to its code and posts the form as URL-encoded fields.
        /// Start and end both use startdate's day plus a time: with a start of 18:30 the start
        /// field is the "dd-MMM-yyyy" date followed by " 18:30:00", since TimeSpan.ToString gives
        /// hh:mm:ss. The list is reloaded after the post, and any non-empty reply is shown as a
        /// message.
        /// </summary>
        protected async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;
                // BtnSave_Clicked has already checked that a type is selected, so SelectedIndex is
                // not -1 here.
                int typeval = PickerDatas_MeetingType.FirstOrDefault(x => x.meetingname.Equals(PicMeetingType.Items[PicMeetingType.SelectedIndex])).meetingtype;
                var param = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("meetingid", mID),
                    new KeyValuePair<string, string>("communityid", InitData.CommunityID.ToString()),
                    new KeyValuePair<string, string>("meetingtype", typeval.ToString()),
                    new KeyValuePair<string, string>("startdate", startdate.Date.ToString("dd-MMM-yyyy") + " " + starttime.Time.ToString()),
                    new KeyValuePair<string, string>("enddate", startdate.Date.ToString("dd-MMM-yyyy") + " " + enddate.Time.ToString()),
                    new KeyValuePair<string, string>("place", txtPlace.Text),
                    new KeyValuePair<string, string>("minutesinfo", txtMinutesInfo.Text),
                    new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("agenda", txtAgenda.Text)
                });

                var client = new HttpClient();

                var response = await client.PostAsync(InitData.URL + "Meeting/Save", param);

                var responseString = await response.Content.ReadAsStringAsync();
                LoadData();
                overlay.IsVisible = false;
                if (responseString != "")
                {
                    await DisplayAlert("Message", responseString, "Ok");
                }
            }
            catch (Exception ex)
            {
                // The form comes back with what was entered, so the save can be tried again.
                overlay.IsVisible = false;
                AddEdit_Data.IsVisible = true;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// Collects every failed rule, each on its own line, and saves only when none failed. Place
        /// and agenda need more than 10 characters: 10 are rejected and 11 accepted. Equal start
        /// and end times are rejected as well.
        /// </summary>
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            string mss = "";
            if (PicMeetingType.SelectedIndex < 0)
            {
                mss = mss + "\nSelect Meeting Type";
            }
            if (starttime.Time >= enddate.Time)
            {
                mss = mss + "\nMismatch start time and end time";
            }
            if (txtPlace.Text.Length <= 10)
            {
                mss = mss + "\nMeeting Place requied....!";
            }
            if (txtAgenda.Text.Length <= 10)
            {
                mss = mss + "\nMeeting Agenda requied....!";
            }
            if (mss == "")
            {
                AddUpdateData();
                // The form is hidden as soon as the save is started. It is not awaited; a failed
                // save reopens it.
                AddEdit_Data.IsVisible = false;
            }
            else
            {
                DisplayAlert("Error", mss, "Close");
            }
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        /// <summary>
        /// Hides the button bar and navigation bar and shows the app name, so the captured screen
        /// is only the QR card with the app name. The capture is saved to a file, which is passed
        /// to the platform share sheet. The button bar comes back after both the success and the
        /// error path.
        /// </summary>
        private async void BtnQRShare_Clicked(object sender, EventArgs e)
        {
            BTNBar.IsVisible = false;
            try
            {
                //We will need to disable the Navigation bar to avoid appearing in the screen capture.
                NavigationPage.SetHasNavigationBar(this, false);
                AppName.IsVisible = true;

                var filename = await CrossScreenshot.Current.CaptureAndSaveAsync();
                await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(filename)
                });
                // Restored only once the share request has returned.
                AppName.IsVisible = false;
                //After capturing the screen we will re-enable the Navigation Bar
                NavigationPage.SetHasNavigationBar(this, true);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "ok");
            }
            BTNBar.IsVisible = true;
        }

        private void BtnQRClose_Clicked(object sender, EventArgs e)
        {
            SCR_ViewQR.IsVisible = false;
        }

        /// <summary>
        /// Closes the form, posts a delete for mID and reloads the list. The reply is shown only
        /// when its upper-cased text lacks "SUCCESS": a reply of "Deleted successfully" shows
        /// nothing, while any other text is displayed.
        /// </summary>
        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                AddEdit_Data.IsVisible = false;
                overlay.IsVisible = true;
                int typeval = PickerDatas_MeetingType.FirstOrDefault(x => x.meetingname.Equals(PicMeetingType.Items[PicMeetingType.SelectedIndex])).meetingtype;

                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Meeting/DeleteMeeting?meetingid=" + mID, null);
                var responseString = await response.Content.ReadAsStringAsync();

                LoadData();
                overlay.IsVisible = false;
                if (!responseString.ToUpper().Contains("SUCCESS"))
                {
                    await DisplayAlert("Message", responseString, "Ok");
                }
            }
            catch (Exception ex)
            {
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        private void BtnCloseView_Clicked(object sender, EventArgs e)
        {
            Cont_ViewData.IsVisible = false;
        }

        /// <summary>
        /// Fetches attendees of the meeting in mID and shows their count with a fixed suffix. The
        /// panel opens whatever the outcome, so if the request throws it shows whatever list it
        /// held before.
        /// </summary>
        private async void PresentView()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Meeting/GetMeetingsPresent?meetingid=" + mID, null);
                var responseString = await response.Content.ReadAsStringAsync();

                if (responseString != "" && responseString != null)
                {
                    var items = JsonConvert.DeserializeObject<List<ModelPresent>>(responseString);

                    ListViewPresent = new ObservableCollection<ModelPresent>(items);
                    ListPresents.ItemsSource = ListViewPresent;
                    PresentCounts.Text = string.Format("{0} રેકોર્ડ", ListViewPresent.Count());
                }
                else
                {
                    ListPresents.ItemsSource = null;
                    PresentCounts.Text = string.Format("{0} રેકોર્ડ", 0);
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
            View_Presents.IsVisible = true;
        }

        /// <summary>
        /// Closes the attendee panel; the list stays bound until the next PresentView.
        /// </summary>
        private void btnViewLogs_Close_Clicked(object sender, EventArgs e)
        {
            View_Presents.IsVisible = false;
        }

        /// <summary>
        /// Opens the help page for meetings: HelpURL followed by "admin/meetings?language=" and the
        /// app language.
        /// </summary>
        private void MnuHelp_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "admin/meetings" + "?language=" + InitData.AppLanguage));
        }

        /// <summary>
        /// Creates a scanner for this page and listens for its result. Results with an empty type
        /// are ignored, and any error from handling one is swallowed.
        /// </summary>
        private void QRScan_Clicked()
        {
            //Instantiate New Class on Demand
            QRScanner _scanner = new QRScanner(this, InitData.AppAsemblyName);
            _scanner.ResultFromQR += (qrtype, qrcode) =>
            {
                try
                {
                    if (qrtype != "")
                    {
                        QRCommands(qrtype, qrcode);
                    }
                }
                catch (Exception)
                {
                }
            };
        }

        /// <summary>
        /// Handles only results whose type is "PROFILEID" in any letter case; other types do
        /// nothing. The code is read as a person id and posted as present at the meeting in mID,
        /// with bypassrule set to "True". Any non-empty server reply is shown.
        /// </summary>
        private async void QRCommands(string qrtype, string qrcode)
        {
            try
            {
                string webresult = "";
                if (qrtype.ToUpper() == "PROFILEID")
                {
                    // Parsed before the overlay is shown, so a non-numeric code throws to the
                    // outer catch and nothing appears on screen.
                    int personid = int.Parse(qrcode.ToString());
                    overlay.IsVisible = true;

                    try
                    {
                        var param = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("personid", personid.ToString()),
                        new KeyValuePair<string, string>("meetingid", mID),
                        new KeyValuePair<string, string>("bypassrule", "True")
                    });

                        var client = new HttpClient();
                        var response = await client.PostAsync(InitData.URL + "meeting/addpresent", param);
                        webresult = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                    }
                    overlay.IsVisible = false;
                    // If the request threw, webresult is still empty, so no message is shown.
                    if (webresult != "")
                    {
                        await DisplayAlert("Information", webresult, "Ok");
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
