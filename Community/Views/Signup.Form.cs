/*
 * Builds the sign-up form in code, fills its pickers from the server, requests a one-time code for
 * the given number and posts the new member once the typed code matches. The constructor starts
 * LoadPicker and sendOTP without awaiting them, so their requests overlap and both toggle the
 * shared overlay. Choosing a community loads the native and resident city lists. On submit, each
 * picked display text is matched back to its record in the held collections to get the id that is
 * sent.
 */
using Community.Controls;
using Community.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Sign-up of a new member: the view, the picker loads, the OTP and the submit.
    /// </summary>
    public partial class Signup : ContentPage
    {
        CustomPicker PicCommunity;
        CustomPicker picNative;
        CustomPicker picCity;
        CustomPicker PicCommunityArea;
        CustomPicker PicCommunityGroup;
        CustomEntry fname;
        CustomEntry mname;
        CustomEntry lname;
        Label TXTCountryCode;
        CustomEntry MobileNo;
        CustomEntry emailid;
        CustomEntry RefMobileNo;
        Button BTNResendOtp;
        CustomEntry txtOTP;
        Button BtnSubmit;
        ContentView overlay;

        /// <summary>
        /// Held beside the pickers because a picker only yields display text; the handlers search
        /// these collections for the record whose display property equals the selected item.
        /// </summary>
        ObservableCollection<ClassSignupCommunity> PickerCommunity;
        ObservableCollection<ClassSignupCity> PickerNative;
        ObservableCollection<ClassSignupCity> PickerCity;
        ObservableCollection<ClsCommunityArea> PickerCommunityArea;
        ObservableCollection<ClassCommunityGroup> PickerCommunityGroup;
        ClassRefMobileNo mDatas = new ClassRefMobileNo();
        /// <summary>
        /// Holds the whole response body of the last SendOTP call; while it is still empty, submit
        /// is refused.
        /// </summary>
        string mOTP = "";

        public Signup(string countrycode, string mobileno)
        {
            // Must run first: it creates the label and entries that the next two lines write into.
            InitializeComponent();
            TXTCountryCode.Text = "+" + countrycode;
            MobileNo.Text = mobileno;
            // Both calls are async void and return at their first await, so the picker loads and
            // the OTP request run at the same time, and whichever finishes first hides the
            // overlay.
            LoadPicker();
            sendOTP(countrycode, mobileno);
        }

        /// <summary>
        /// The scroll view and the overlay share one AbsoluteLayout with proportional bounds (0, 0,
        /// 1, 1). The overlay is added second, so when visible it draws over the whole form and
        /// blocks taps.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetDynamicResource(StyleProperty, "ContBack");

            PicCommunity = NewPicker("communityalias");
            PicCommunity.SelectedIndexChanged += PicCommunity_SelectedIndexChanged;
            picNative = NewPicker("cityname");
            picNative.SelectedIndexChanged += picNative_SelectedIndexChanged;
            picCity = NewPicker("cityname");
            picCity.SelectedIndexChanged += picCity_SelectedIndexChanged;
            PicCommunityArea = NewPicker("communityarea");
            PicCommunityArea.SelectedIndexChanged += PicCommunityArea_SelectedIndexChanged;
            PicCommunityGroup = NewPicker("communitygrouptitle");
            fname = NewEntry("First Name");
            mname = NewEntry("Middle Name");
            lname = NewEntry("Last Name");
            TXTCountryCode = new Label { VerticalTextAlignment = TextAlignment.Center };
            TXTCountryCode.SetDynamicResource(StyleProperty, "EntryLabel");
            MobileNo = NewEntry(AppResources.Resources.MobileNo);
            MobileNo.Keyboard = Keyboard.Telephone;
            MobileNo.HorizontalOptions = LayoutOptions.FillAndExpand;
            emailid = NewEntry("Email");
            emailid.Keyboard = Keyboard.Email;
            RefMobileNo = NewEntry("Reference Mobile No.");
            RefMobileNo.Keyboard = Keyboard.Telephone;
            RefMobileNo.Unfocused += RefMobileNo_Unfocused;
            RefMobileNo.TextChanged += RefMobileNo_TextChanged;
            BTNResendOtp = new Button { Text = "Resend OTP" };
            BTNResendOtp.SetDynamicResource(StyleProperty, "ThemeButton");
            BTNResendOtp.Clicked += BTNResendOtp_Clicked;
            txtOTP = NewEntry("OTP");
            txtOTP.Keyboard = Keyboard.Numeric;
            BtnSubmit = new Button { Text = "Submit" };
            BtnSubmit.SetDynamicResource(StyleProperty, "ThemeButton");
            BtnSubmit.Clicked += BtnSubmit_Clicked;

            var form = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    NewCaption(AppResources.Resources.Community), PicCommunity,
                    NewCaption(AppResources.Resources.Native), picNative,
                    NewCaption("City"), picCity,
                    NewCaption(AppResources.Resources.CommunityArea), PicCommunityArea,
                    NewCaption("Community Group"), PicCommunityGroup,
                    fname, mname, lname,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { TXTCountryCode, MobileNo } },
                    emailid, RefMobileNo, BTNResendOtp, txtOTP, BtnSubmit
                }
            };
            var main = new ScrollView { Content = form };
            AbsoluteLayout.SetLayoutBounds(main, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(main, AbsoluteLayoutFlags.All);

            overlay = new ContentView { IsVisible = false };
            overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");
            var waiting = new ActivityIndicator { IsRunning = true };
            waiting.SetDynamicResource(StyleProperty, "ThemeActivityIndicator");
            overlay.Content = new StackLayout { Padding = new Thickness(10), BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Children = { waiting } };

            Content = new AbsoluteLayout { Children = { main, overlay } };
        }

        /// <summary>
        /// ItemDisplayBinding names the model property shown for each item. The same property is
        /// what the handlers compare against Items to find the selected record.
        /// </summary>
        static CustomPicker NewPicker(string display)
        {
            var picker = new CustomPicker { ItemDisplayBinding = new Binding(display) };
            picker.SetDynamicResource(StyleProperty, "ObjPicker");
            return picker;
        }

        static CustomEntry NewEntry(string placeholder)
        {
            var entry = new CustomEntry { Placeholder = placeholder };
            entry.SetDynamicResource(StyleProperty, "ObjEntry");
            return entry;
        }

        static Label NewCaption(string text)
        {
            var label = new Label { Text = text };
            label.SetDynamicResource(StyleProperty, "EntryLabel");
            return label;
        }

        /// <summary>
        /// Each request has its own try, so a failed community load still lets the area load run; a
        /// failure leaves that picker without items.
        /// </summary>
        private async void LoadPicker()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                var ls = JsonConvert.DeserializeObject<List<ClassSignupCommunity>>(await (await client.GetAsync(InitData.URL + "community?appsid=" + InitData.AppsIdentityName + "&personid=0&All=False&ISSignup=True")).Content.ReadAsStringAsync());
                PickerCommunity = new ObservableCollection<ClassSignupCommunity>(ls);
                PicCommunity.ItemsSource = PickerCommunity;
                // When the server offers exactly one community, selecting index 0 raises
                // SelectedIndexChanged, which loads the city lists without a tap.
                if (PickerCommunity.Count == 1)
                {
                    PicCommunity.SelectedIndex = 0;
                }
            }
            catch (Exception) { }

            try
            {
                HttpClient client = new HttpClient();
                // The login id is appended after a space inside the query parameter's value.
                var ls = JsonConvert.DeserializeObject<List<ClsCommunityArea>>(await (await client.GetAsync(InitData.URL + "sql/GetJsonResult?query=GetCommunityArea " + InitData.LoginID.ToString())).Content.ReadAsStringAsync());
                PickerCommunityArea = new ObservableCollection<ClsCommunityArea>(ls);
                PicCommunityArea.ItemsSource = PickerCommunityArea;
            }
            catch (Exception) { }
            overlay.IsVisible = false;
        }

        private async void PicCommunity_SelectedIndexChanged(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                // Takes the first record whose communityalias equals the picked text. If none
                // matches, reading communityid throws, the catch below swallows it, and the city
                // pickers keep their old lists.
                int CommunityId = PickerCommunity.FirstOrDefault(x => x.communityalias.Equals(PicCommunity.Items[PicCommunity.SelectedIndex])).communityid;
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "city/GetCity?native=true", new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("communityid", CommunityId.ToString()) }));
                PickerNative = new ObservableCollection<ClassSignupCity>(JsonConvert.DeserializeObject<List<ClassSignupCity>>(await response.Content.ReadAsStringAsync()));
                picNative.ItemsSource = PickerNative;
                // The same community id is posted a second time with resident=true. If this call
                // fails, picNative is already filled from the first call and picCity keeps its old
                // list.
                response = await client.PostAsync(InitData.URL + "city/GetCity?resident=true", new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("communityid", CommunityId.ToString()) }));
                PickerCity = new ObservableCollection<ClassSignupCity>(JsonConvert.DeserializeObject<List<ClassSignupCity>>(await response.Content.ReadAsStringAsync()));
                picCity.ItemsSource = PickerCity;
            }
            catch (Exception) { }
            overlay.IsVisible = false;
        }

        private async void sendOTP(string countrycode, string mobileno)
        {
            overlay.IsVisible = true;
            try
            {
                // Sends InitData.mCommunityID and UserType rather than the picked community, and
                // emailid.Text as it stands when the call is made. The values are appended as they
                // are.
                string URL = InitData.URL + "FamilyDetails/SendOTP?countrycode=" + countrycode + "&mobileno=" + mobileno + "&emailid=" + emailid.Text + "&communityid=" + InitData.mCommunityID.ToString() + "&usertype=" + InitData.UserType.ToString();
                HttpClient httpclient = new HttpClient();
                var r = await httpclient.PostAsync(URL, null);
                // The entire body becomes the expected code, and submit compares it exactly with
                // the typed text.
                mOTP = await r.Content.ReadAsStringAsync();
                txtOTP.Text = "";
                // Hidden before the alert so the spinner does not sit over the dialog; the final
                // line hides it again on both paths.
                overlay.IsVisible = false;
                await DisplayAlert("Information", "OTP has been sent on your mobile", "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }

        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            // Exact ordinal comparison: a typed code with an extra space or different digits
            // fails, and so does any code while no OTP reply has arrived.
            if (mOTP == "" || txtOTP.Text != mOTP)
            {
                await DisplayAlert("Error", "Wrong OTP", "Ok");
                return;
            }
            overlay.IsVisible = true;
            try
            {
                // Community, native and city must each have a selection: with SelectedIndex -1,
                // indexing Items throws, and the catch shows it as an error alert. Area and group
                // send "" when nothing is picked, and the "+" is stripped from the country code
                // label.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("samajid", PickerCommunity.FirstOrDefault(x => x.communityalias.Equals(PicCommunity.Items[PicCommunity.SelectedIndex])).communityid.ToString()),
                    new KeyValuePair<string, string>("fname", fname.Text),
                    new KeyValuePair<string, string>("mname", mname.Text),
                    new KeyValuePair<string, string>("lname", lname.Text),
                    new KeyValuePair<string, string>("countrycode", TXTCountryCode.Text.Replace("+", "")),
                    new KeyValuePair<string, string>("mobileno", MobileNo.Text),
                    new KeyValuePair<string, string>("emailid", emailid.Text),
                    new KeyValuePair<string, string>("nativeid", PickerNative.FirstOrDefault(x => x.cityname.Equals(picNative.Items[picNative.SelectedIndex])).cityid.ToString()),
                    new KeyValuePair<string, string>("cityid", PickerCity.FirstOrDefault(x => x.cityname.Equals(picCity.Items[picCity.SelectedIndex])).cityid.ToString()),
                    new KeyValuePair<string, string>("communityarea", PicCommunityArea.SelectedIndex < 0 ? "" : PicCommunityArea.Items[PicCommunityArea.SelectedIndex]),
                    new KeyValuePair<string, string>("communitygroup", PicCommunityGroup.SelectedIndex < 0 ? "" : PicCommunityGroup.Items[PicCommunityGroup.SelectedIndex]),
                    new KeyValuePair<string, string>("refmobileno", RefMobileNo.Text ?? "")
                });
                var client = new HttpClient();
                var result = await client.PostAsync(InitData.URL + "signup", content);
                var resultStr = await result.Content.ReadAsStringAsync();
                overlay.IsVisible = false;
                // The server's text is shown whatever its HTTP status. The page is then replaced
                // by Login as the new MainPage, which drops this page and its navigation stack.
                await DisplayAlert("Message", resultStr, "Ok");
                Application.Current.MainPage = new Login();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }
    }
}
