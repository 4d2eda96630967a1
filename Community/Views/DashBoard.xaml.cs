/*
 * Runs the home page a signed-in member sees. The constructor adds toolbar items, fills the member
 * labels and starts loading the dashboard items. Every Appearing event reloads the viewed
 * community's details. While InitData.isLoad is set, that event also handles a pending push
 * command first, or else checks the store version and then loads the startup prompts. The startup
 * prompts are alerts, pending relations, a matrimonial fair, an event attendance panel and mass
 * wedding confirmations, and LoadStartApp clears isLoad when it ends. The event panel's state sits
 * in the m-prefixed fields: LoadStartApp sets it, and the pax entry, submit, payment and
 * offline-record methods read it in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Community.AppResources;
using Community.Models;
using Community.Services;
using Newtonsoft.Json;
using Plugin.Screenshot;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DashBoard : ContentPage
    {
        /// <summary>
        /// LoadDashboard replaces this with a new collection and rebinds it as the items source, so
        /// a failed load leaves the previous items shown.
        /// </summary>
        ObservableCollection<ModelDashboard> CollectionDashboard = new ObservableCollection<ModelDashboard>();
        /// <summary>
        /// Stays false until LoadTitles first gets community data; it then becomes true even when
        /// no donation item is added, so the donation check runs once per page instance.
        /// </summary>
        bool LoadToolBar = false;
        #region Present
        /// <summary>
        /// Copied from the startup event only when the server's presentid is 0, so it is 0 whenever
        /// the panel opens; RecOffLineRequest posts it.
        /// </summary>
        int mPresentID;
        int mEventID;
        /// <summary>
        /// Upper bound for the pax entry, checked in EventSubmit_Clicked; 4 here rejects an entry
        /// of 5.
        /// </summary>
        int mTotalPerson = 0;
        /// <summary>
        /// Recomputed on each pax text change as pax times mAmountPerPax; a value above zero is
        /// needed before online payment is offered.
        /// </summary>
        double mTotalAmount = 0;
        double mAmountPerPax = 0;
        #endregion
        public DashBoard()
        {
            InitializeComponent();
            // Appearing also fires when the user comes back from any pushed page, so _Appring's
            // network work repeats; the startup checks are guarded by InitData.isLoad.
            Appearing += _Appring; 
            #region Help Icon
            // The help item is added before the notification item, so when both exist the help
            // icon comes first in the toolbar.
            if (InitData.HelpURL != "")
            {
                var helpitem = new ToolbarItem();
                helpitem = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromResource("Community.Images.icon_info.png")
                };
                helpitem.Clicked += MnuHelp_Clicked;
                ToolbarItems.Add(helpitem);
            }
            #endregion
            // Title is blanked before the push and restored by LoadTitles on the next appearance.
            // The push is not awaited, so the overlay is hidden straight after the navigation
            // starts.
            STK_LoggedDetails.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                        {
                            overlay.IsVisible = true;
                            Title = "";
                            Navigation.PushAsync(new FamilyDetails(InitData.CommunityID,InitData.FamilyID, InitData.UserName));
                            overlay.IsVisible = false;
                        })
            });
            #region Notification
            var _icon =new ToolbarItem();
            _icon = new ToolbarItem
            {
                IconImageSource = ImageSource.FromResource("Community.Images.icon_notification_bw.png")
            };
            _icon.Clicked += BTN_Notification_Clicked;
            ToolbarItems.Add(_icon);
            #endregion
            // Builds text such as "Name ( Native : Place )" from the session values and the
            // localized label.
            LoggedName.Text = InitData.UserName + " ( " + AppResources.Resources.Native + " : " + InitData.NativeName + " )";
            // A country code of 91 with a number of 9876543210 shows as "+919876543210" after the
            // localized label.
            LoggedMobile.Text = AppResources.Resources.MobileNo + " +" + InitData.CountryCode + InitData.MobileNo;
            MyCommunity.Text = InitData.MyCommunityName;
            // LoadDashboard is async void, so the constructor goes on without waiting for the
            // request.
            LoadDashboard();
            Advertise advertise = new Advertise(this, true, false, false);
        }
        /// <summary>
        /// LoadTitles is not awaited, so its request runs alongside the push-command and version
        /// checks below.
        /// </summary>
        async void _Appring(object sender, EventArgs e)
        {
            LoadTitles();
            // The command is copied and cleared before it is shown, so a later appearance does not
            // replay it. The early return skips the update check and startup data for this
            // appearance, but isLoad stays set, so they run on the next one.
            if (InitData.FCMCommand != null && InitData.FCMCommand != "")
            {
                var _notify = InitData.FCMCommand;
                InitData.FCMCommand = "";
                NotificationService notificationService = new NotificationService(this, _notify);
                notificationService.ShowNotification();
                return;
            }
            if (InitData.isLoad)
            {
                // The store lookup runs only on iOS and only while StoreVersion is 0. On Android,
                // StoreVersion is used as it already is.
                if (InitData.StoreVersion == 0 && Device.RuntimePlatform == "iOS")
                {
                    // Kept if any step below fails or finds no version, which makes StoreVersion 0
                    // again and lets the lookup run on the next load.
                    var _storeversion = "0.00";
                    string url = "http://itunes.apple.com/in/lookup?bundleId=" + InitData.AppsIdentityName;
                    try
                    {
                        using var webClient = new WebClient();
                        var resultada = webClient.DownloadString(url);
                        // The reply is parsed in layers: a top-level dictionary holds resultCount
                        // and results, results is turned back into text and parsed as a list, and
                        // the first entry is parsed as a dictionary to read "version".
                        var Datanow = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultada);
                        if (Datanow != null)
                        {
                            if (Datanow.Count >= 1)
                            {
                                if (Datanow["resultCount"] != null)
                                {
                                    if (Convert.ToInt32(Datanow["resultCount"].ToString()) > 0)
                                    {
                                        var firstResult = JsonConvert.DeserializeObject<List<object>>(Datanow["results"].ToString());
                                        if (firstResult != null)
                                        {
                                            if (firstResult.Count > 0)
                                            {
                                                var FireDetails = JsonConvert.DeserializeObject<Dictionary<string, object>>(firstResult[0].ToString());
                                                // A missing version key gives an empty string, which
                                                // fails TryParse below and leaves StoreVersion at 0.
                                                _storeversion = FireDetails.ContainsKey("version") ? FireDetails["version"].ToString() : String.Empty;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    // Parsing uses the invariant culture, so "2.15" becomes 2.15 whatever the
                    // device's decimal separator is.
                    InitData.StoreVersion = decimal.TryParse(_storeversion, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var storeVersion) ? storeVersion : 0;
                }
                // AppVersion has to be a plain decimal such as "2.10" for this parse to succeed.
                var AppVer = decimal.Parse(InitData.AppVersion, System.Globalization.CultureInfo.InvariantCulture);
                if (AppVer < InitData.StoreVersion)
                {
                    // The gap is counted in hundredths and truncated: store 2.15 and app 2.10 give
                    // (0.05 × 100) = 5.
                    InitData.UpdateRequired = (int)((InitData.StoreVersion - AppVer) * 100);
                }
                if (InitData.UpdateRequired > 0)
                {
                    // At or above the verdiff threshold, the root page is replaced by the
                    // forced-update page and isLoad is cleared, so startup data is never loaded.
                    // With verdiff 10 and a gap of 5, only the optional prompt below is shown.
                    if (InitData.UpdateRequired >= InitData.verdiff)
                    {
                        Application.Current.MainPage = new UpdateAppsRequired(InitData.StoreVersion);
                        InitData.isLoad = false;
                        return;
                    }
                    // The prompt text shows InitData.AppsVersion, not the StoreVersion compared
                    // above.
                    if (await DisplayAlert("Confirmation", string.Format("New Version {0} is available on Store\nDo you update it", InitData.AppsVersion), "Yes", "No"))
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            // On iOS the store page opens and the method goes on to LoadStartApp.
                            // On Android the store page opens and the process then exits with code
                            // 0.
                            await Launcher.OpenAsync(new Uri("https://itunes.apple.com/us/app/apple-store/id" + InitData.iosappstoreid + "?mt=8"));
                        }
                        if (Device.RuntimePlatform == "Android")
                        {
                            await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=" + InitData.AppsIdentityName));
                            System.Environment.Exit(0);
                        }
                    }
                }
                // Reached when no update is pending, when the prompt is declined, or after the iOS
                // store page opens.
                LoadStartApp();
            }
        }
        /// <summary>
        /// Fetches the community with id mCommunityID, which is the one being viewed and can differ
        /// from the member's own CommunityID. Only the first record is used, and any failure is
        /// swallowed, so the title and payment settings keep their earlier values.
        /// </summary>
        async void LoadTitles()
        {
            try
            {
                var myHttpClient = new HttpClient();
                var response = await myHttpClient.GetAsync(InitData.URL + "community/" + InitData.mCommunityID.ToString());
                var DataDashboard = new ObservableCollection<ModelCommunity>(JsonConvert.DeserializeObject<List<ModelCommunity>>(await response.Content.ReadAsStringAsync()));
                if (DataDashboard.Count > 0)
                {
#pragma warning disable CS8602
                    var CommunityData = DataDashboard.FirstOrDefault();
#pragma warning restore CS8602
                    #region Set Title from CommunityName
                    // Also restores the title that was blanked before each push from this page.
                    Title = InitData.AppName;
                    WelComeTitle.Text = CommunityData.communityname + ", " + CommunityData.communityalias;
                    // These payment and store settings go into shared InitData;
                    // AddUpdateEventPresent and ShareApps read them later.
                    InitData.storeurl = CommunityData.storeurl;
                    InitData.merchantid = CommunityData.merchantid;
                    InitData.merchantkey = CommunityData.merchantkey;
                    InitData.transactionstatusurl = CommunityData.transactionstatusurl;
                    InitData.transactionwebsite = CommunityData.transactionwebsite;
                    InitData.getdonation = CommunityData.getdonation;
                    InitData.Communitylang = CommunityData.defaultlang;
                    // A null link is stored as an empty string.
                    InitData.YouTubeLink = CommunityData.youtubelink == null ? "" : CommunityData.youtubelink;
                    // The welcome line is hidden when the viewed community, written as "name,
                    // alias", matches the member's own community name.
                    if (InitData.MyCommunityName == CommunityData.communityname + ", " + CommunityData.communityalias)
                    {
                        STK_WelComeTitle.IsVisible = false;
                    }
                    else
                    {
                        STK_WelComeTitle.IsVisible = true;
                    }
                    #endregion
                    #region Load Toolbar
                    if (LoadToolBar == false)
                    {
                        #region Show Donation Payment Link
                        // Donation is offered only when the member views their own community or
                        // has UserType 0, and only if the community accepts donations.
                        if (InitData.CommunityID == InitData.mCommunityID || InitData.UserType == 0)
                        {
                            if (InitData.getdonation)
                            {
                                var item = new ToolbarItem();
                                item = new ToolbarItem
                                {
                                    IconImageSource = "icon_toolbar_donation.png",
                                    Text = "Donation"
                                };
                                item.Clicked += ToolBarDonation_Clicked;
                                ToolbarItems.Add(item);
                            }
                        }
                        #endregion
                        LoadToolBar = true;
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Sends a POST with the person and community ids in the query string and no body. The
        /// first record's dashboard list becomes the bound collection, and failures are swallowed.
        /// </summary>
        async void LoadDashboard()
        {
            try
            {
                var response = await InitData.GetDataFromHostUrl(InitData.URL + "community/getdashboard?personid=" + InitData.LoginID.ToString() + "&communityid=" + InitData.mCommunityID.ToString(), "POST",null);
                var DataDashboard = new ObservableCollection<ModelCommunity>(JsonConvert.DeserializeObject<List<ModelCommunity>>(await response.Content.ReadAsStringAsync()));
                if (DataDashboard.Count > 0)
                {
#pragma warning disable CS8602
                    var CommunityData = DataDashboard.FirstOrDefault();
#pragma warning restore CS8602
                    CollectionDashboard = new ObservableCollection<ModelDashboard>(CommunityData.dashboard);
                    CollectionView_Dashboard.ItemsSource = CollectionDashboard;
                }
            }
            catch (Exception)
            {

            }
        }
        // Other
        async void ShareApps()
        {
            // The overlay is hidden before the share sheet opens, and again at the end so that
            // early exits and failures clear it too.
            overlay.IsVisible = true;
            try
            {
                var myHttpClient = new HttpClient();
                // The server returns message templates. The first template has its placeholders
                // for app name, store url, sender name and sender mobile replaced with session
                // values before it is shared.
                var res = await myHttpClient.PostAsync(InitData.URL + "community/GetShareApps?personid=" + InitData.LoginID.ToString(),null);
                var resup = await res.Content.ReadAsStringAsync();
                var dataSource = new ObservableCollection<ShareAppMsg>(JsonConvert.DeserializeObject<List<ShareAppMsg>>(resup));
                if (dataSource.Count > 0)
                {
                    var sharedatas = dataSource.FirstOrDefault();
                    string shareMsg = sharedatas.msg;
                    shareMsg = shareMsg.Replace("{appname}", InitData.sharelinktitle);
                    shareMsg = shareMsg.Replace("{storeurl}", InitData.storeurl);
                    shareMsg = shareMsg.Replace("{sendername}", InitData.UserName);
                    shareMsg = shareMsg.Replace("{sendermobile}","+" + InitData.CountryCode + InitData.MobileNo);
                    overlay.IsVisible = false;
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Text = shareMsg,
                    });
                }
            }
            catch (Exception)
            {

            }
            overlay.IsVisible = false;
        }
        /// <summary>
        /// The scanner is built with this page and the assembly name. Each result with a non-empty
        /// type is passed to SetQRCommands, and an empty type is ignored.
        /// </summary>
        void QRScan_Clicked()
        {
            QRScanner reader = new QRScanner(this, InitData.AppAsemblyName);
            reader.ResultFromQR += (qrtype, qrcode) =>
            {
                try
                {
                    if (qrtype != "")
                    {
                        SetQRCommands(qrtype, qrcode);
                    }
                }
                catch (Exception ex)
                {
                    DisplayAlert("Error", ex.Message, AppResources.Resources.BTNClose);
                }
            };
        }

        /// <summary>
        /// The type is compared in upper case, so "profileid" and "ProfileID" both match. The three
        /// checks are independent, and unknown types do nothing.
        /// </summary>
        async void SetQRCommands(string qrtype,string qrcode)
        {
            try
            {
                var webresult = "";
                if (qrtype.ToUpper() == "PROFILEID")
                {
                    // A code that is not numeric throws here, and the outer catch drops it without
                    // a message.
                    var pid = int.Parse(qrcode.ToString());
                    Title = "";
                    await Navigation.PushAsync(new PersonDetails(pid, "QRCODE", true));
                }
                if (qrtype.ToUpper() == "MEETINGID")
                {
                    var mid = qrcode.ToString();
                    overlay.IsVisible = true;
                    try
                    {
                        // Registers the member as present at the meeting, with bypassrule sent as
                        // "False".
                        var content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                            new KeyValuePair<string, string>("meetingid", mid),
                            new KeyValuePair<string, string>("bypassrule", "False")
                        });
                        var myHttpClient = new HttpClient();
                        var result = await myHttpClient.PostAsync(InitData.URL + "meeting/addpresent", content);
                        webresult = await result.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                    }
                    overlay.IsVisible = false;
                    // The server's reply is shown as it is; an empty reply or a failed request
                    // shows nothing.
                    if (webresult != "")
                    {
                        await DisplayAlert("Information", webresult, "Ok");
                    }
                }
                if (qrtype.ToUpper() == "EVENTID")
                {
                    var eid = qrcode.ToString();
                    overlay.IsVisible = true;
                    try
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                            new KeyValuePair<string, string>("eventid", eid),
                        });
                        var myHttpClient = new HttpClient();
                        var result = await myHttpClient.PostAsync(InitData.URL + "events/AddEventPerson", content);
                        webresult = await result.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                    }
                    overlay.IsVisible = false;
                    if (webresult != "")
                    {
                        // The reply is read as a JSON list, and its first entry fills the
                        // greeting. An empty list throws at index 0, the outer catch drops it, and
                        // the panel stays hidden.
                        var jsonResult = JsonConvert.DeserializeObject<List<EventPerson>>(webresult);
                        lblMName.Text = "Hello, " + jsonResult[0].membername;
                        // A leftpax of 3 gives "Now you have 3 dishes left".
                        LeftPax.Text = "Now you have " + jsonResult[0].leftpax.ToString() + " dishes left";
                        SCR_Presented.IsVisible = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        void ToolBarUpdate_Clicked(object sender, EventArgs e)
        {
            // Replacing the root page means back navigation cannot return to this dashboard.
            Application.Current.MainPage = new UpdateAppsRequired(InitData.AppsVersion);
        }

        void ToolBarDonation_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Donation());
        }
        void ToolBarMessage_Clicked(object sender, EventArgs e)
        {
        }
        void EventClose_Clicked(object sender, EventArgs e)
        {
            // Closes the attendance panel without sending anything; the entered pax stays in the
            // field.
            centerview.IsVisible = false;
        }
        #region Present
        /// <summary>
        /// Sections of the first startup record are handled in a fixed order: alert, pending
        /// relations, matrimonial fair, events, mass wedding. Each dialog is awaited, so the
        /// prompts come one after another. isLoad is cleared at the end even after an error, so
        /// these prompts appear once per load.
        /// </summary>
        async void LoadStartApp()
        {
            try
            {
                var myHttpClient = new HttpClient();
                var res = await myHttpClient.PostAsync(InitData.URL + "Login/LoadStartApp?personid=" + InitData.LoginID.ToString(), null);
                var resup = await res.Content.ReadAsStringAsync();
                if (resup != null && resup != "")
                {
                    var dataSource = new ObservableCollection<StartApp>(JsonConvert.DeserializeObject<List<StartApp>>(resup));
                    if (dataSource != null)
                    {
                        // An empty list gives null here, the next line throws, and the catch shows
                        // it as a startup error.
                        var Datas = dataSource.FirstOrDefault();
                        if (Datas.alert != null)
                        {
                            var _alertjson = Datas.alert;
                            if (_alertjson.Count > 0)
                            {
                                // Only the first alert is shown.
                                await DisplayAlert("Information", _alertjson[0].alert, AppResources.Resources.Ok);
                            }
                        }
                        if (Datas.pendingrelations != null)
                        {
                            if (Datas.pendingrelations.Count > 0)
                            {
                                Title = "";
                                // The root page is replaced, but this method keeps running, so the
                                // later sections can still show their dialogs.
                                Application.Current.MainPage = new NavigationPage(new PendingRelationRequest());
                            }
                        }
                        if (Datas.matrimonialfairs != null)
                        {
                            var _jsonMF = Datas.matrimonialfairs;
                            if (_jsonMF.Count > 0)
                            {
#pragma warning disable CS8602
                                var MatDatas = _jsonMF.FirstOrDefault();
#pragma warning restore CS8602
                                // The localized template takes eight values in this order:
                                // community, date, time, address, end date, female amount, male
                                // amount, remarks.
                                var Details = string.Format(AppResources.Resources.MatrimonialFairDetails, MatDatas.communityname, MatDatas._fairdate, MatDatas._fairtime, MatDatas.address, MatDatas._enddate, MatDatas.femaleamount, MatDatas.maleamount, MatDatas.remarks);
                                var _confirm = await DisplayAlert(AppResources.Resources.InformationTitle, Details, AppResources.Resources.BTNNext, AppResources.Resources.BTNClose);
                                if (_confirm)
                                {
                                    await Navigation.PushAsync(new MatrimonialFairPresent(MatDatas.fairid, Details));
                                }
                            }
                        }
                        if (Datas.events != null)
                        {
                            var _jsonEvent = Datas.events;
                            if (_jsonEvent.Count > 0)
                            {
#pragma warning disable CS8602
                                var EventDatas = _jsonEvent.FirstOrDefault();
#pragma warning restore CS8602
                                // Only the first event is considered, and the attendance panel
                                // opens only when no presence has been recorded (presentid 0).
                                if (EventDatas.presentid == 0)
                                {
                                    mPresentID = (int)EventDatas.presentid;
                                    mEventID = (int)EventDatas.eventid;
                                    mTotalPerson = EventDatas.persons;
                                    mAmountPerPax = EventDatas.amountperpax;
                                    // The custom format gives two decimals, so 12.5 shows as
                                    // "12.50".
                                    lblAmountPerPerson.Text = string.Format("{0:#####.#0}", EventDatas.amountperpax);
                                    EventNotes.Text = EventDatas.notes;
                                    noofpersons.Text = " / " + mTotalPerson.ToString();
                                    // The payment row shows only for events with a charge per
                                    // person.
                                    if (EventDatas.amountperpax > 0)
                                    {
                                        STK_Pay.IsVisible = true;
                                    }
                                    else
                                    {
                                        STK_Pay.IsVisible = false;
                                    }
                                    centerview.IsVisible = true;
                                }
                            }
                        }
                        if (Datas.masswedding != null)
                        {
                            var _jsonMassWedding = Datas.masswedding;
                            if (_jsonMassWedding.Count > 0)
                            {
                                // Each pending wedding gets its own Yes/No prompt. Yes posts a
                                // confirmation and shows thanks when the reply contains "SUCCESS"
                                // in any case, and No posts a decline whose reply is not checked.
                                // The same HttpClient is reused for every request.
                                for (var i = 0; i < _jsonMassWedding.Count; i++)
                                {
                                    ModelStartMassWedding MassWedding = _jsonMassWedding[i];
                                    var confirm = await DisplayAlert("", MassWedding.details + "\n\n" + MassWedding.msg, AppResources.Resources.Yes, AppResources.Resources.No);
                                    if (confirm == true)
                                    {
                                        overlay.IsVisible = true;
                                        var _resultMW = await myHttpClient.PostAsync(InitData.URL + "Events/AddMassWeddingConfirmation?personid=" + MassWedding.personid + "&weddingid=" + MassWedding.weddingid.ToString() + "&confirmby=" + InitData.LoginID.ToString(), null);
                                        var _resultMW1 = await _resultMW.Content.ReadAsStringAsync();
                                        overlay.IsVisible = false;
                                        if (_resultMW1.ToString().ToUpper().Contains("SUCCESS"))
                                        {
                                            await DisplayAlert("", AppResources.Resources.ThankYouMassWedding, AppResources.Resources.BTNClose);
                                        }
                                    }
                                    else
                                    {
                                        overlay.IsVisible = true;
                                        var _resultMW = await myHttpClient.PostAsync(InitData.URL + "Events/NoMassWeddingConfirmation?personid=" + MassWedding.personid + "&weddingid=" + MassWedding.weddingid.ToString() + "&confirmby=" + InitData.LoginID.ToString(), null);
                                        var _resultMW1 = await _resultMW.Content.ReadAsStringAsync();
                                        overlay.IsVisible = false;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error in Startup App", ex.Message, "Close");
            }
            // Cleared here rather than at the start, so an early push-command return in _Appring
            // leaves the startup load for the next appearance.
            InitData.isLoad = false;
        }
        void Noofpax_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Resets the red error colouring set by EventSubmit_Clicked as soon as the entry
            // changes.
            noofpax.BackgroundColor = Color.Transparent;
            noofpax.TextColor = Color.Black;
            if (!string.IsNullOrEmpty(noofpax.Text))
            {
                // Text that is not a number counts as 0 pax: with 150 per pax, "3" gives 450 and
                // shows "450.00", while "x" gives ".00".
                mTotalAmount = ((double.TryParse(noofpax.Text, out double pax) ? pax : 0) * mAmountPerPax);
            }
            else
            {
                mTotalAmount = 0;
            }
            TotalAmount.Text = string.Format("{0:######.#0}", mTotalAmount);
        }

        void EventSubmit_Clicked(object sender, EventArgs e)
        {
            // An empty entry does nothing. Submit needs a whole number no larger than
            // mTotalPerson, while the amount above also accepts decimals such as "2.5".
            if (!string.IsNullOrEmpty(noofpax.Text))
            {
                if (int.TryParse(noofpax.Text, out int pax) && pax <= mTotalPerson)
                {
                    // Disabled before sending so a second tap cannot send again; only the failure
                    // path in RecOffLineRequest turns it back on.
                    EventSubmit.IsEnabled = false;
                    AddUpdateEventPresent();
                }
                else
                {
                    noofpax.BackgroundColor = Color.Red;
                    noofpax.TextColor = Color.White;
                }
            }
        }
        /// <summary>
        /// Online payment is offered only when a merchant id is set and the amount is above zero;
        /// every other case records attendance offline. RecOffLineRequest is not awaited, so the
        /// panel is hidden before that request finishes.
        /// </summary>
        protected async void AddUpdateEventPresent()
        {
            try
            {
                if (InitData.merchantid != "" && mTotalAmount > 0)
                {
                    var _confirm = await DisplayAlert("Confirmation", "Do you want to Pay Online", "Yes", "No");
                    if (_confirm == true)
                    {
                        Title = "";
                        // Family 12, event 7 and pax "3" give the order reference "12-7-3".
                        var orderRef = InitData.FamilyID.ToString() + "-" + mEventID.ToString() + "-" + noofpax.Text;
                        // The merchant settings are joined with commas into one string in a fixed
                        // order, and the callback points at the event callback path on the same
                        // server.
                        await Navigation.PushAsync(new PaymentPaytm(
                            InitData.LoginID.ToString(), 
                            orderRef,
                            mTotalAmount.ToString(),
                            InitData.merchantid + "," + InitData.merchantkey + "," + InitData.industrytype + "," + InitData.transactionurl + "," + InitData.transactionwebsite + "," + InitData.transactionstatusurl,
                            InitData.URL + "paytm/EventCallBack"));
                    }
                    else
                    {
                        RecOffLineRequest();
                    }
                }
                else
                {
                    RecOffLineRequest();
                }
                centerview.IsVisible = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// Posts the attendance form with the present id, event, family, pax and updater. A
        /// non-empty server reply is shown as a message.
        /// </summary>
        protected async void RecOffLineRequest()
        {
            try
            {
                var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("presentid", mPresentID.ToString()),
                        new KeyValuePair<string, string>("eventid", mEventID.ToString()),
                        new KeyValuePair<string, string>("familyid", InitData.FamilyID.ToString()),
                        new KeyValuePair<string, string>("noofpax", noofpax.Text),
                        new KeyValuePair<string, string>("updateby", InitData.LoginID.ToString()),
                });
                var myHttpClient = new HttpClient();
                var result = await myHttpClient.PostAsync(InitData.URL + "Events/SetPresent", content);
                var resultStr = await result.Content.ReadAsStringAsync();
                if (resultStr != "")
                {
                    await DisplayAlert("Message", resultStr, "Ok");
                }
            }
            catch (Exception ex)
            {
                // The panel comes back with its entry, so the attendance can be sent again.
                EventSubmit.IsEnabled = true;
                centerview.IsVisible = true;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }
        #endregion
        void MnuHelp_Clicked(object sender, EventArgs e)
        {
            // The app language is added as a query parameter so the help page can match it.
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "?language=" + InitData.AppLanguage));
        }
        void btnClosePresented_Tapped(object sender, EventArgs e)
        {
            // Hides the greeting panel that an EVENTID scan showed.
            SCR_Presented.IsVisible = false;
        }
        void BTN_Notification_Clicked(object sender, EventArgs e)
        {
            // Title is blanked before the push and restored by LoadTitles when this page appears
            // again.
            Title = "";
            Navigation.PushAsync(new ListNotifications());
        }
    }
}
