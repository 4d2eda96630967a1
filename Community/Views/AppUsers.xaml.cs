/*
 * Shows an admin list of community app users fetched from the server, with search, alternating row
 * colours and per-row swipe actions. The constructor starts LoadData and LoadPickerData without
 * awaiting them; they fill the user list and the user-type picker, and both toggle the shared
 * overlay. Selecting a row opens the AddEdit_Data panel with mID and the picker set from that row,
 * and Save posts the chosen type and then reloads. Swipe actions dial, message, notify, force
 * logout, open family pages or switch the logged-in identity. ListViewData holds the full
 * download; search only swaps ItemsSource and never changes it.
 */
using System;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Community.AppResources;
using Xamarin.Forms.Xaml;
using Community.Controls;
using Newtonsoft.Json;
using Community.Models;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUsers : ContentPage
    {
        /// <summary>
        /// Personid of the last selected row, posted by AddUpdateData; it is set only in
        /// ListDetail_ItemSelected and is 0 until a row is opened.
        /// </summary>
        int mID;
        /// <summary>
        /// Full result of the last LoadData, replaced on every load; search filters from this
        /// collection.
        /// </summary>
        ObservableCollection<ModelUserMst> ListViewData = new ObservableCollection<ModelUserMst>();
        /// <summary>
        /// Stays null until LoadPickerData succeeds; AddUpdateData maps the picker's display text
        /// back to a type id through this list.
        /// </summary>
        ObservableCollection<ModelUserType> PickerUserType;
        /// <summary>
        /// Flips each time a cell is coloured; LoadData resets it so a freshly loaded list starts
        /// with the odd-row colour.
        /// </summary>
        Boolean isRowEven;
        /// <summary>
        /// Target set by SWP_Notification_Invoked and read by BtnSend_Clicked; it keeps the
        /// previous target until another row's notification swipe replaces it.
        /// </summary>
        string notification_id = "";
        public AppUsers()
        {
            InitializeComponent();
            // The list's IsRefreshing is bound to the page's IsBusy.
            BindingContext = this;
            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }
            // The help toolbar item is added only when a help URL is configured; MnuHelp_Clicked
            // opens that URL.
            if (InitData.HelpURL != "")
            {
                ToolbarItem mnuHelp = new ToolbarItem();
                {
                    mnuHelp = new ToolbarItem();
                    mnuHelp.IconImageSource = ImageSource.FromResource("Community.Images.icon_info.png");
                    mnuHelp.Clicked += MnuHelp_Clicked;
                }
                this.ToolbarItems.Add(mnuHelp);
            }

            // Both loaders are async void, so they run at the same time and the constructor
            // returns before either finishes.
            LoadData();
            LoadPickerData();
            // Navigation handlers blank Title before pushing another page, so it is restored each
            // time this page appears.
            this.Appearing += _Appring;
        }
        private void _Appring(object sender, EventArgs e)
        {
            Title = AppResources.Resources.Menu08;
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData returns at its first await, so IsBusy is cleared right after the request
            // starts and the overlay covers the rest of the wait.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        private void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // Only cells still at the default background are painted, and isRowEven flips only
                // when a colour is applied. For example, the first three new cells get the odd,
                // even and odd colours.
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        viewCell.View.BackgroundColor = Color.FromHex(Xamarin.Forms.Application.Current.Resources["ListviewEvenRow"].ToString());
                    else
                        viewCell.View.BackgroundColor = Color.FromHex(Xamarin.Forms.Application.Current.Resources["ListviewOddRow"].ToString());
                    isRowEven = !isRowEven;
                }
            }
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Without a selected user type nothing is posted, but the panel still closes and the
            // edits are dropped.
            if (usertype.SelectedIndex >= 0)
            {
                AddUpdateData();
            }
            AddEdit_Data.IsVisible = false;
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ModelUserMst Datas = (ModelUserMst)e.SelectedItem;
                mID = (int)Datas.personid;
                membername.Text = Datas.membername;
                // Finds the type whose id matches the row's usertype and looks up its display name
                // in the picker items; if there is no match or the picker is not loaded, IndexOf
                // gives -1 and the picker shows no selection.
                usertype.SelectedIndex = usertype.Items.IndexOf(PickerUserType?.Where(x => x.usertype.Equals(Datas.usertype)).FirstOrDefault()?.usertypename.ToString());
                AddEdit_Data.IsVisible = true;
            }
            // Clearing the selection lets the same row be tapped again; the resulting null
            // SelectedItem event is ignored by the check above.
            ListDetail.SelectedItem = null;
        }
        protected async void LoadData()
        {
            overlay.IsVisible = true;
            isRowEven = false;
            try
            {
                HttpClient httpClient = new HttpClient();
                // Community and login ids travel in the query string with an empty POST body; the
                // reply is read as a JSON array of users.
                var response = await httpClient.PostAsync(InitData.URL + "appusers/GetUsers?communityid=" + InitData.CommunityID.ToString() + "&loginid=" + InitData.LoginID.ToString(), null);
                var content = await response.Content.ReadAsStringAsync();
                var message = JsonConvert.DeserializeObject<List<ModelUserMst>>(content);
                ListViewData = new ObservableCollection<ModelUserMst>(message);
                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
                }
                else
                {
                    // An empty result clears ItemsSource rather than binding an empty collection.
                    ListDetail.ItemsSource = null;
                }
                RowCounts.Text = String.Format("{0} રેકોર્ડ", ListViewData.Count());
            }
            catch (Exception ex)
            {
                // Network and JSON errors are reported here; the overlay line below is outside the
                // try, so it runs on both paths.
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient httpClient = new HttpClient();
                var response = await httpClient.PostAsync(InitData.URL + "sql/GetJsonResult?query=GetUserTypeMst " + InitData.LoginID.ToString(), null);
                var content = await response.Content.ReadAsStringAsync();
                // An empty reply leaves the picker as it was, and the empty catch below swallows
                // any failure, which leaves PickerUserType unchanged.
                if (content != null && content != "")
                {
                    var message = JsonConvert.DeserializeObject<List<ModelUserType>>(content);
                    PickerUserType = new ObservableCollection<ModelUserType>(message);
                    if (PickerUserType.Count > 0)
                    {
                        usertype.ItemsSource = PickerUserType;
                    }
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }
        protected async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;
                // Converts the selected display text back to an id by taking the first type with
                // an equal usertypename.
                int usertypeid = (int)PickerUserType.Where(x => x.usertypename.Equals(usertype.Items[usertype.SelectedIndex])).FirstOrDefault().usertype;
                var values = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("personid",mID.ToString()),
                    new KeyValuePair<string,string>("usertype",usertypeid.ToString())
                });
                var httpClient = new HttpClient();
                var response = await httpClient.PostAsync(InitData.URL + "appusers", values);
                var content = await response.Content.ReadAsStringAsync();
                // The reload is not awaited, so the alert below shows the server's raw reply while
                // the list refreshes.
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("Message", content, "Ok");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
        }

        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            var Count = 0;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                Count = ListViewData.Count();
            }
            else
            {
                // Matching is case-insensitive because both sides are upper-cased, and it tests
                // the member name or the type name; for example, "ad" matches "Admin".
                // filteredData is a lazy query, so Count() runs the filter again.
                var filteredData = ListViewData.Where(x => x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()) || x.usertypename.ToUpper().Contains(e.NewTextValue.ToUpper()));
                ListDetail.ItemsSource = filteredData;
                Count = filteredData.Count();
            }
            RowCounts.Text = string.Format("Record(s) {0}", Count);
        }

        protected async void BtnSend_Clicked(object sender, EventArgs e)
        {
            try
            {
                overlay.IsVisible = true;
                // Title and body are URI-escaped, and a null entry is sent as an empty string.
                string title = Uri.EscapeDataString(noti_title.Text ?? "");
                string body = Uri.EscapeDataString(noti_body.Text ?? "");
                string reqURL = InitData.URL + "notification/send?title=" + title + "&body=" + body + "&to=" + notification_id;
                // When appcommand.Text is null, the comparison is still true and an escaped empty
                // appcommand is appended.
                if (appcommand.Text != "")
                {
                    reqURL = InitData.URL + "notification/send?title=" + title + "&body=" + body + "&to=" + notification_id + "&appcommand=" + Uri.EscapeDataString(appcommand.Text ?? "");
                }
                HttpClient httpClient = new HttpClient();
                var response = await httpClient.GetAsync(reqURL);
                var content = await response.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                // Success means the reply contains "SUCCESS" anywhere, in any case; any other
                // reply is shown as is.
                if (content.ToUpper().Contains("SUCCESS"))
                {
                    await DisplayAlert("Message", "Send Success", "Ok");
                }
                else
                    await DisplayAlert("Message", content, "Ok");

            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Close");
            }
            // The notification panel closes after every attempt, whether it succeeded, failed or
            // threw.
            Notification_View.IsVisible = false;
        }
        private void BtnClose1_Clicked(object sender, EventArgs e)
        {
            Notification_View.IsVisible = false;
        }

        private void OpenPerson_Invoked(object sender, EventArgs e)
        {
            // The SwipeItemView's CommandParameter carries the row model.
            ModelUserMst Datas = (ModelUserMst)(sender as SwipeItemView).CommandParameter;
            // Blanked before navigating; _Appring restores it when this page reappears.
            Title = "";
            Navigation.PushAsync(new FamilyDetails((int)Datas.communityid, (int)Datas.familyid, Datas.membername));
        }
        private void Call_Invoked(object sender, EventArgs e)
        {
            ModelUserMst Datas = (ModelUserMst)(sender as SwipeItemView).CommandParameter;
            Launcher.OpenAsync(new Uri("tel:" + Datas.fullmobileno));
        }

        private void SWP_Call_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            // The swipe item inherits the row's BindingContext, so the cast gives that row's user.
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            if (ModelUserMst != null)
            {
                Launcher.OpenAsync(new Uri("tel:" + ModelUserMst.fullmobileno));
            }
        }

        private void SWP_Notification_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            if (ModelUserMst != null)
            {
                notification_id = ModelUserMst.notification_id;
                // The app-command field is shown only when the logged-in user's type is 0, and
                // nothing here hides it again.
                if (InitData.UserType == 0)
                {
                    STK_AppCommand.IsVisible = true;
                }
                Notification_View.IsVisible = true;
            }
        }

        private async void SWP_Logout_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            if (ModelUserMst != null)
            {
                try
                {
                    overlay.IsVisible = true;
                    var httpClient = new HttpClient();
                    // On a reply containing "SUCCESS" the list reloads; otherwise the server text
                    // is shown.
                    var response = await httpClient.PostAsync(InitData.URL + "misc/sendlogout?personid=" + ModelUserMst.personid, null);
                    var content = await response.Content.ReadAsStringAsync();
                    overlay.IsVisible = false;
                    if (content.ToUpper().Contains("SUCCESS"))
                    {
                        LoadData();
                    }
                    else
                        await DisplayAlert("Message", content, "Ok");
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    overlay.IsVisible = false;
                    await DisplayAlert("Error", ex.Message, "Close");
                }
            }
        }

        private async void SWP_BulkLogout_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            if (ModelUserMst != null)
            {
                try
                {
                    overlay.IsVisible = true;
                    var httpClient = new HttpClient();
                    // Sends the row's login time as day, abbreviated month and four-digit year,
                    // using the current culture's month name, together with the row's personid.
                    var response = await httpClient.PostAsync(InitData.URL + "misc/sendBulklogout?logintime=" + ModelUserMst.logintime.ToString("dd-MMM-yyyy") + "&personid=" + ModelUserMst.personid, null);
                    var content = await response.Content.ReadAsStringAsync();
                    overlay.IsVisible = false;
                    if (content.ToUpper().Contains("SUCCESS"))
                    {
                        LoadData();
                    }
                    else
                        await DisplayAlert("Message", content, "Ok");
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    overlay.IsVisible = false;
                    await DisplayAlert("Error", ex.Message, "Close");
                }
            }
        }

        private void SWP_family_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            Title = "";
            // Opens the read-only family view for the row's community and family.
            Navigation.PushAsync(new ViewFamilyDetails((int)ModelUserMst.communityid, (int)ModelUserMst.familyid, ModelUserMst.membername));
        }

        private void SWP_WhatsApp_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            try
            {
                // Builds a messaging URI with the row's number and a prefilled greeting; the catch
                // covers exceptions thrown while building the URI or starting the launch call.
                Launcher.OpenAsync(new Uri("whatsapp://send?phone=" + ModelUserMst.fullmobileno + "&text=Hi\n"));
            }
            catch (Exception ex)
            {
                DisplayAlert("Not Installed", "Whatsapp Not Installed...!\n" + ex.Message, "ok");
            }
        }

        private void SWP_Login_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var ModelUserMst = swipeItem.BindingContext as ModelUserMst;
            // Makes the app act as the selected user: it sets isLoad, replaces the global LoginID
            // with the row's personid and opens that user's dashboard.
            InitData.isLoad = true;
            InitData.LoginID = (int)ModelUserMst.personid;
            InitData.OpenDashboard(InitData.LoginID);
        }

        private void MnuHelp_Clicked(object sender, EventArgs e)
        {
            // The help page path is fixed to this screen, and the current app language is passed
            // as a query value.
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "admin/AppUsers?language=" + InitData.AppLanguage));
        }
    }
}
