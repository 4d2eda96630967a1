using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        /// <summary>
        /// A name part may hold letters only (any script, with its vowel signs): a space, digit or
        /// symbol typed last is taken out again, so the full name still splits into three parts.
        /// </summary>
        const string specialRegex = @"[^\p{L}\p{M}]";

        /// <summary>
        /// Codes sent per mobile number while the page is open; CheckOTPLimited stops at otpLimit.
        /// </summary>
        readonly Dictionary<string, int> otpSent = new Dictionary<string, int>();
        const int otpLimit = 3;

        private sealed partial class MemberCellTemplate
        {
            internal FamilyDetails root;
        }

        /// <summary>
        /// The field rules of btnAddUpdate_Clicked for names, maternal home, native area and
        /// address, without the colouring.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(firstname.Text) || firstname.Text.Length < 3) return false;
            if (string.IsNullOrEmpty(midname.Text) || midname.Text.Length < 5) return false;
            if (string.IsNullOrEmpty(lastname.Text) || lastname.Text.Length < 3) return false;
            if (string.IsNullOrEmpty(perarea.Text) || perarea.Text.Length < 3) return false;
            if (string.IsNullOrEmpty(maternalhome.Text)) return false;
            if (isMain == true && (string.IsNullOrEmpty(nativearea.Text) || nativearea.Text.Length < 3)) return false;
            if (string.IsNullOrEmpty(peraddr.Text) || peraddr.Text.Length < 15) return false;
            return true;
        }

        /// <summary>
        /// True while fewer than otpLimit codes went to this number.
        /// </summary>
        private bool CheckOTPLimited(string mobile)
        {
            int count;
            otpSent.TryGetValue(mobile, out count);
            return count < otpLimit;
        }

        /// <summary>
        /// Sends a code to the number as Mobileno_Unfocused does and keeps it for txtOTP_TextChanged.
        /// </summary>
        private async void SendOTP(string mobile)
        {
            overlay.IsVisible = true;
            try
            {
                string URL = InitData.URL + "FamilyDetails/SendOTP?countrycode=" + countrycode + "&mobileno=" + mobile + "&emailid=" + emailid.Text + "&communityid=" + InitData.mCommunityID.ToString() + "&usertype=" + InitData.UserType.ToString();
                HttpClient httpclient = new HttpClient();
                var r = await httpclient.PostAsync(URL, null);
                mOTP = await r.Content.ReadAsStringAsync();
                int count;
                otpSent.TryGetValue(mobile, out count);
                otpSent[mobile] = count + 1;
                oldMobileNo = mobile;
                txtOTP.Text = "";
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
            }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Sends the code again to the number in the form.
        /// </summary>
        private async void btnOTPApproval_Clicked(object sender, EventArgs e)
        {
            if (!CheckOTPLimited(mobileno.Text))
            {
                await DisplayAlert("Error", AppResources.Resources.MsgOTPLimited, AppResources.Resources.Close);
                return;
            }
            SendOTP(mobileno.Text);
        }
    }
}
