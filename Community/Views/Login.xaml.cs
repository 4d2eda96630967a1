/*
 * Runs a phone-number sign-in with a one-time code. Typing a full-length number posts it to the
 * Login endpoint, and the returned code and person id are kept in InitData. Entering the matching
 * code, or pressing submit, saves the login and opens the dashboard; a number the server does not
 * know leads to Signup instead. Each time the page appears it loads country codes, the helpline
 * list and the terms link, then preselects a country. The chosen country sets how many digits the
 * number must have, so nothing is sent until the country list has loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Community.AppResources;
using Community.Controls;
using Community.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
       
        /// <summary>
        /// Hooks Appearing rather than loading here, so the server lists and the country selection
        /// are refreshed every time the page is shown.
        /// </summary>
        public Login()
        {
            InitializeComponent();

            CallUS.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    View_CallUS.IsVisible = true;
                })
            });
            LBLReadAgree.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ViewTermsCond();
                })
            });
            Appearing += Appring;
        }

        private async void Appring(object sender, EventArgs e)
        {
            // LoadPicker is async void and is not awaited, so the focus and the location lookup
            // start while its server requests are still running.
            LoadPicker();
            txtMobile.Focus();

            if (InitData.curr_countrycode != "")
            {
                await InitData.GetCurrentLocation();
            }
        }
        
        /// <summary>
        /// Filled by LoadPicker and left null if the country request fails, which is why the later
        /// lookup in LoadPicker uses ?.
        /// </summary>
        ObservableCollection<ClassCountryCode> PickerCountryCode;
        ObservableCollection<ClassSamajMst> PickerCommunity;

        private void TxtMobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With no country selected the digit limit is unknown, so the input is left as typed.
            if (PicCountryCode.SelectedIndex < 0) return;
            string strMobile = txtMobile.Text.Replace(".", "");
            strMobile = strMobile.Replace("-", "").Replace("#","").Replace("*","")
                .Replace("+","").Replace(",","").Replace("(","").Replace(")","").Replace("/","")
                .Replace("N","").Replace(";","");
            // The picker's selected item text is matched against _countrycode to find that
            // country's required digit count.
            int mobile_digit_max = PickerCountryCode.FirstOrDefault(x => x._countrycode.Equals(PicCountryCode.Items[PicCountryCode.SelectedIndex])).mobiledigit;
            if (strMobile.Length > mobile_digit_max)
            {
                // Resetting the text runs this handler again with a number already sent for: the
                // flag keeps it from being sent twice.
                mobileReset = true;
                txtMobile.Text = e.OldTextValue ?? "";
                return;
            }
            // The code is sent once the number is clean: a number typed with separators is sent
            // when the cleaned text comes back here.
            if (strMobile.Length == mobile_digit_max && txtMobile.Text == strMobile && !mobileReset)
            {
                SendOTP();
            }
            // Cleared here, so only the single re-entry caused by the reset above is suppressed.
            mobileReset = false;
            // Example with a limit of 10: "98765-43210" cleans to ten digits but differs from the
            // text, so nothing is sent yet; writing the cleaned text back re-runs this handler,
            // which then finds it clean and sends.
            if (txtMobile.Text.ToString() != strMobile)
            {
                txtMobile.Text = strMobile;
            }
        }
        /// <summary>
        /// Counts automatic sends and resends alike; nothing on this page resets it.
        /// </summary>
        int otpcounter=0;
        bool mobileReset;
        /// <summary>
        /// Requests a code for the number in the box. The first entry of the reply supplies the
        /// person id, the code and the registered numbers that both OTP checks compare against
        /// later.
        /// </summary>
        protected async void SendOTP()
        {
            if (otpcounter < 2)
            {
                otpcounter += 1;
                // The overlay covers the page during the request and is hidden again after
                // success, navigation or an error.
                overlay.IsVisible = true;
                try
                {
                    string strCountryCode = PickerCountryCode.FirstOrDefault(x => x._countrycode.Equals(PicCountryCode.Items[PicCountryCode.SelectedIndex])).countrycode;
                    var values = new FormUrlEncodedContent(new[]
                    {
            new KeyValuePair<string, string>("mobileno", txtMobile.Text),
            new KeyValuePair<string, string>("countrycode", strCountryCode),
            });
                    HttpClient client = new HttpClient();
                    var ls = JsonConvert.DeserializeObject<List<OTPModel>>(await (await client.PostAsync(InitData.URL + "Login", values)).Content.ReadAsStringAsync());
                    ObservableCollection<OTPModel> otps = new ObservableCollection<OTPModel>(ls);

                    // An empty reply means the number is not registered, so the user is sent to
                    // Signup with the country code and number.
                    if (otps.Count > 0)
                    {
                        OTPModel otp = otps.FirstOrDefault();
                        InitData.LoginID = (int)otp.personid;
                        InitData.mOTP = otp.otp;
                        InitData.MobileNo = otp.mobileno;
                        InitData.AlternateNo = otp.alternateno;
                        Stk_Terms.IsVisible = true;

                        int sec = 0;
                        LBLTimer.IsVisible = true;
                        BTNResendOtp.IsVisible = false;
                        bool retValue = true;
                        // Ticks once a second for five minutes: the first tick shows 300 and the
                        // 300th shows 1, then swaps the label for the resend button. retValue is
                        // set inside the main-thread callback, so the timer stops on the first
                        // tick that reads it as false.
                        Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LBLTimer.Text = "wait " + (300 - sec).ToString() + " sec. for OTP";
                                sec = sec + 1;
                                if (sec >= 300)//5min(5*60)
                                {
                                    sec = 0;
                                    LBLTimer.IsVisible = false;
                                    BTNResendOtp.IsVisible = true;
                                    retValue = false;
                                }
                            });
                            return retValue;
                        });

                        // An SMS route gets a plain notice; otherwise an address is named only if
                        // one came back, and with none no notice is shown.
                        if (otp.smsemail == "SMS")
                        {
                            await DisplayAlert("Information", "OTP has been sent on your mobile", "Ok");
                        }
                        else if (otp.emailid != "")
                        {
                            await DisplayAlert("Information", "OTP has been sent in your EMAIL (" + otp.emailid + ")", "Ok");
                        }
                        txtOTP.Focus();
                    }
                    else
                    {
                        Application.Current.MainPage = new Signup(strCountryCode, txtMobile.Text);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                }
                overlay.IsVisible = false;
            }
            else
            {
                // From the third attempt on, the resend button is hidden and the user is told to
                // send an SMS from the phone instead.
                BTNResendOtp.IsVisible = false;
                await DisplayAlert("Info", "if you till not received SMS, Please send SMS from your phone 'Start 1' to 1909 for remove DND", "Close");
            }
        }

        /// <summary>
        /// Checks as soon as the code box is full. The number in the box must still equal the
        /// registered or alternate number returned with the code, so editing the number after
        /// sending makes even a correct code fail.
        /// </summary>
        private void txtOTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtOTP.Text.Length == txtOTP.MaxLength)
            {
                if (InitData.mOTP == txtOTP.Text)
                {
                    if(InitData.MobileNo == txtMobile.Text || InitData.AlternateNo == txtMobile.Text)
                    {
                        GoAhead();
                        return;
                    }
                }
                DisplayAlert("Error", "Wrong OTP", "Ok");
            }
        }

        /// <summary>
        /// Opens Signup straight from the typed number, without asking the server.
        /// </summary>
        private void BtnSignup_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new Signup(txtMobile.Text, "");
        }
        /// <summary>
        /// LoginID is written to the app's persisted properties and the device UI culture is posted
        /// as the person's language before the dashboard opens.
        /// </summary>
        private async void GoAhead()
        {

            Application.Current.Properties["LoginID"] = InitData.LoginID;
            await Application.Current.SavePropertiesAsync();

            InitData.AppLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            FormUrlEncodedContent values = new FormUrlEncodedContent(new[]
            {
                    new KeyValuePair<string, string>("personid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("langcode", InitData.AppLanguage),
                });
            await InitData.GetDataFromHostUrl(InitData.URL + "Language/LanguageChange", "post", values);

            InitData.mLoginID = InitData.LoginID;
            InitData.OpenDashboard(InitData.LoginID);
        }

        /// <summary>
        /// The three requests sit in separate try blocks that ignore failures, so a failed country
        /// list still lets the helpline list and the terms link load.
        /// </summary>
        private async void LoadPicker()
        {
            overlay.IsVisible = true;
            try
            {
                // Apostrophes in the app identity name are doubled because the name is embedded in
                // a quoted string inside the query text.
                HttpResponseMessage resp = await InitData.GetDataFromHostUrl(InitData.URL + "sql?query=GetAllCountryCode '"+ InitData.AppsIdentityName?.Replace("'", "''") +"'", "Get", null);
                if (resp != null)
                {
                    var ls = JsonConvert.DeserializeObject<List<ClassCountryCode>>(await resp.Content.ReadAsStringAsync());
                    PickerCountryCode = new ObservableCollection<ClassCountryCode>(ls);
                    if (PickerCountryCode.Count > 0)
                    {
                        PicCountryCode.ItemsSource = PickerCountryCode;
                        // The default selection is the entry whose countrycode is "91"; its
                        // _countrycode text is then looked up among the picker items.
                        PicCountryCode.SelectedIndex = PicCountryCode.Items.IndexOf(PickerCountryCode.FirstOrDefault(x => x.countrycode.Equals("91"))._countrycode.ToString());
                    }
                }
            }
            catch (Exception) { }

            try
            {
                HttpClient client1 = new HttpClient();
                var ls1 = JsonConvert.DeserializeObject<List<ClassSamajMst>>(await (await client1.GetAsync(InitData.URL + "community?appsid="+InitData.AppsIdentityName+"&personid=0&All=False&ISSignup=True")).Content.ReadAsStringAsync());
                PickerCommunity = new ObservableCollection<ClassSamajMst>(ls1);
                if (PickerCommunity.Count > 0)
                {
                    ListCallUs.ItemsSource = PickerCommunity;
                }
            }
            catch (Exception) { }

            try
            {
                HttpClient client = new HttpClient();
                var ls = JsonConvert.DeserializeObject<List<ClassSamajMst>>(await (await client.GetAsync(InitData.URL + "community/geteula?appsid=" + InitData.AppsIdentityName)).Content.ReadAsStringAsync());
                // Only the first entry's eulalink is kept; ViewTermsCond opens it.
                InitData.EULAURL= new ObservableCollection<ClassSamajMst>(ls).FirstOrDefault().eulalink;

            }
            catch (Exception) { }

            overlay.IsVisible = false;

            if(Device.RuntimePlatform == "iOS")
            {
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            }

            // A known current country overrides the default by matching mapcountrycode.
            // PickerCountryCode is null-checked because its request may have failed above.
            if (InitData.curr_countrycode != "")
            {
                ClassCountryCode currentCountry = PickerCountryCode?.FirstOrDefault(x => x.mapcountrycode.Equals(InitData.curr_countrycode));
                if (currentCountry != null)
                {
                    PicCountryCode.SelectedIndex = PicCountryCode.Items.IndexOf(currentCountry._countrycode.ToString());
                }
            }
        }
        /// <summary>
        /// Shared by all cells, so the colours alternate in the order cells appear, not by row
        /// index.
        /// </summary>
        private bool isRowEven = false;
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // Only uncoloured cells are painted and flip the flag, so a cell that appears
                // again keeps its colour and leaves the alternation alone.
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        viewCell.View.BackgroundColor = Color.FromHex(Application.Current.Resources["ListviewEvenRow"].ToString());
                    else
                        viewCell.View.BackgroundColor = Color.FromHex(Application.Current.Resources["ListviewOddRow"].ToString());
                    isRowEven = !isRowEven;
                }
            }
        }
        private void ListCallUs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with null, which this
            // check skips; the clearing also lets the same row be tapped again.
            if (e.SelectedItem != null)
            {
                var item = (ClassSamajMst)e.SelectedItem;

                // Dials the community's customer-care number through the tel: scheme.
                Launcher.OpenAsync(new Uri("tel:" + item.custcareno));
            }
            ListCallUs.SelectedItem = null;
        }

        private void ListCallUs_Refreshing(object sender, EventArgs e)
        {
        }

        private void btnView_CallUS_Close_Clicked(object sender, EventArgs e)
        {
            View_CallUS.IsVisible = false;
        }
        private void ViewTermsCond()
        {
            Launcher.OpenAsync(new Uri(InitData.EULAURL));
        }

        private void SW_Agree_IsCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Submit can only be pressed while the agreement switch is on.
            if (SW_Agree.IsChecked)
                BtnSubmit.IsEnabled = true;
            else BtnSubmit.IsEnabled = false;
        }

        /// <summary>
        /// Runs the same checks as automatic code entry, but on demand and without needing a
        /// full-length code.
        /// </summary>
        private void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            if (InitData.mOTP == txtOTP.Text )
            {
                if (InitData.MobileNo == txtMobile.Text || InitData.AlternateNo == txtMobile.Text)
                {
                    GoAhead();
                    return;
                }
            }
            DisplayAlert("Error", "Wrong OTP", "Ok");
        }

        private void BtnNewCommunity_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new SignUpCommunity("", "");
        }

        /// <summary>
        /// Each resend counts toward the two-attempt limit in SendOTP.
        /// </summary>
        private void BTNResendOtp_Clicked(object sender, EventArgs e)
        {
            SendOTP();
        }
    }
}
