/*
 * Validates the family-member form when the add/update button is pressed, and passes the record to
 * AddUpdateData only if every check passes. Failing entry fields turn red, and other failures add
 * a line to a message shown in one alert at the end. The checks depend on the selected relation,
 * marital status and occupation, each found by matching picker text against its PickerDatas list.
 * They also read flags shared with the rest of the partial class, such as isMain, isBusiness,
 * imgPath, mOTP and mLongitude. Two cases stop without an alert: a missing home location for the
 * logged-in user's own record, and an empty or wrong OTP.
 */
using Community.AppResources;
using Plugin.FirebasePushNotification;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Screenshot;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Community.Models;
using Community.Models.UserData;
using System;
using System.Globalization;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Newtonsoft.Json;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        /// <summary>
        /// Validates the whole form on save. hasError is set to true when any check fails, and
        /// the record is saved only when it is still false at the end.
        /// </summary>
        private async void btnAddUpdate_Clicked(object sender, EventArgs e)
        {
            bool hasError = false;
            string ErrMsg = "";

            int min_age = 0;
            // Finds the relation whose text equals the selected picker item, and relationid is
            // read from it on the next line, so the picker needs a selection that matches an entry
            // in PickerDatas_Relation.
            ClsRelation tmpRelation = PickerDatas_Relation.FirstOrDefault(x => x.relation.Equals(PicRelation.Items[PicRelation.SelectedIndex]));
            int relationid = tmpRelation.relationid;

            ClsMatstatus tmpMatStatus = PickerDatas_MatStatus.FirstOrDefault(x => x.statusname.Equals(PicMatStatus.Items[PicMatStatus.SelectedIndex]));
            int matstatusid = tmpMatStatus.statusid;

           

            // Relation ids in this set need an age of at least 21, ids 21 and 22 need 40, and any
            // other relation starts with no minimum.
            if (relationid == 0 || relationid == 1 || relationid == 2 || relationid == 3 || relationid == 5 || relationid == 11 || relationid == 23)
            {
                min_age = 21;
            }

            if (relationid == 21 || relationid == 22)
            {
                min_age = 40;
            }



            // This runs after the relation checks and overwrites their result. For example,
            // relationid 21 with matstatusid 2 ends with a minimum of 21, while relationid 21 with
            // matstatusid 1 keeps 40.
            if(matstatusid==0 || matstatusid==2 || matstatusid==3 || matstatusid==4 || matstatusid==5 || matstatusid==6)
            {

                    min_age = 21;

            }

            // The name and address checks below only colour the field and add nothing to ErrMsg,
            // so a form failing only these shows red fields but no alert.
            if (string.IsNullOrEmpty(firstname.Text) || firstname.Text.Length < 3) { hasError = true; firstname.BackgroundColor = Color.Red; firstname.TextColor = Color.White; firstname.Focus(); }
            if (string.IsNullOrEmpty(midname.Text) || midname.Text.Length < 5) { hasError = true; midname.BackgroundColor = Color.Red; midname.TextColor = Color.White; midname.Focus(); }
            if (string.IsNullOrEmpty(lastname.Text) || lastname.Text.Length < 3) { hasError = true; lastname.BackgroundColor = Color.Red; lastname.TextColor = Color.White; lastname.Focus(); }

            if (matstatusid == 1 || matstatusid == 5)
            {
                // BirthPlace is required only for status ids 1 and 5, the same statuses that
                // require height and weight further down.
                if (BirthPlace.Text == "" || BirthPlace.Text == null) { hasError = true; BirthPlace.BackgroundColor = Color.Red; BirthPlace.TextColor = Color.White; }
            }

            if (string.IsNullOrEmpty(perarea.Text) || perarea.Text.Length < 3) { hasError = true; perarea.BackgroundColor = Color.Red; perarea.TextColor = Color.White; }
            if (string.IsNullOrEmpty(maternalhome.Text)) { hasError = true; maternalhome.BackgroundColor = Color.Red; maternalhome.TextColor = Color.White; }
            if (isMain == true) { if (string.IsNullOrEmpty(nativearea.Text) || nativearea.Text.Length < 3) { hasError = true; nativearea.BackgroundColor = Color.Red; nativearea.TextColor = Color.White; } }
            if (string.IsNullOrEmpty(peraddr.Text) || peraddr.Text.Length < 15) { hasError = true; peraddr.BackgroundColor = Color.Red; peraddr.TextColor = Color.White; }



            // PhotoImage is only ever set to true in this method, so a true value set elsewhere on
            // the page also satisfies the photo check.
            if (imgPath != "")
            {
                PhotoImage = true;
            }
               

            CultureInfo culture = new CultureInfo("en-US");
            // Formats the date and parses it back, which keeps only the calendar date. Both use
            // en-US, so the English month names are read whatever the phone's language.
            DateTime DOB = DateTime.Parse(PicDOB.Date.ToString("dd-MMM-yyyy", culture), culture);
            var DaysDiff = DateTime.Now - DOB.Date;

            // Age is the day count divided by 365, which ignores leap days. A 21st birthday falls
            // about 7670 days after birth, and 7670 / 365 is about 21.01, so the check already
            // passes a few days before that birthday.
            if (DaysDiff.TotalDays / 365 < min_age)
            {
                hasError = true;
                ErrMsg += AppResources.Resources.ERRWrongBirthDate + "\n";
            }
            // User types 0, 2 and 4 are exempt from the photo requirement.
            if (InitData.UserType == 0 || InitData.UserType == 2 || InitData.UserType == 4)
            { PhotoImage = true; }

            if (PhotoImage == false)
            {
                hasError = true;
                ErrMsg += AppResources.Resources.ERRPhotoRequired + "\n";
            }

            // A relation id of 0 is refused only while the relation picker is enabled.
            if (PicRelation.IsEnabled == true && relationid == 0)
                { hasError = true; ErrMsg += "You select Wrong Relation\n"; }

            // When allrelation is false, relation id 9 is refused while the marital status picker
            // is on its first item.
            if(InitData.allrelation == false && PicMatStatus.SelectedIndex == 0 && relationid == 9 )
            { hasError = true; ErrMsg += AppResources.Resources.ERRNotValidRelation + "\n"; }

            if (matstatusid == 1 || matstatusid == 5)
            {
                if (string.IsNullOrEmpty(height.Text) || string.IsNullOrEmpty(weight.Text)) { hasError = true; ErrMsg += AppResources.Resources.ERRHeightWeight + "\n"; }
                else
                {
                    // The fields take only digits and dots, so they are read with a dot whatever the
                    // phone's language; text that is not a number fails the check like a zero.
                    double.TryParse(height.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double heightValue);
                    if ((!double.TryParse(weight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double weightValue) || weightValue <= 0) || (heightValue <= 0)) { hasError = true; ErrMsg += AppResources.Resources.ERRHeightWeight + "\n"; }
                }

            }
            // The mobile number is required only for the main member, and this message has no
            // trailing newline.
            if (isMain == true && mobileno.Text=="") { hasError = true;  ErrMsg += "Mobile No is required.....!"; }
            


            // The occupation is found the same way as the relation, so the occupation picker also
            // needs a matching selection.
            ClsOccupation tmpOccu = PickerDatas_Occupation.FirstOrDefault(x => x.occupation.Equals(PicOccupation.Items[PicOccupation.SelectedIndex]));
            int iOccu = tmpOccu.occuid;

            // Occupation id 3 needs a company and a designation for every user type except 0.
            if (InitData.UserType != 0 && iOccu == 3)
            {
                if (string.IsNullOrEmpty(JobCompany.Text) || string.IsNullOrEmpty(JobDesignation.Text)) { hasError = true; ErrMsg += AppResources.Resources.ERRJobsData + "\n"; }
            }

            // A SelectedIndex of -1 means no resident type was chosen, and this is checked only
            // while its panel is visible.
            if ((STK_ResidentType.IsVisible == true) && (PicResidentType.SelectedIndex < 0)) { hasError = true; ErrMsg += AppResources.Resources.ResidentType + " Required."; }
            if(matstatusid == 0)
            {
                if (relationid == 6 || relationid == 8 || relationid == 10)
                {
                    // For status 0 with relation 6, 8 or 10, the in-law native place and the
                    // husband's name both need at least three characters.
                    if (string.IsNullOrEmpty(inlaw_native.Text) || string.IsNullOrEmpty(husbandname.Text) || inlaw_native.Text.Length < 3 || husbandname.Text.Length < 3) { hasError = true; ErrMsg += AppResources.Resources.ERRInLawData + "\n"; }
                }
            }

            if(isBusiness == true)
            {
                // Business fields are checked only when isBusiness is set.
                if (PicCategory.SelectedIndex < 0) { hasError = true; ErrMsg += "Select Business Category\n"; }
                if (PicBusinessCity.SelectedIndex < 0) { hasError = true; ErrMsg += "Select Business City\n"; }
                if (businessname.Text == "" || businessname.Text==null) { hasError = true; businessname.BackgroundColor = Color.Red; businessname.TextColor = Color.White; }
                if (description.Text == "" || description.Text == null || description.Text.Length<10) { hasError = true; description.BackgroundColor = Color.Red; description.TextColor = Color.White; }
                if (businessaddress.Text == "" || businessaddress.Text == null || businessaddress.Text.Length < 10) { hasError = true; businessaddress.BackgroundColor = Color.Red; businessaddress.TextColor = Color.White; }
                if (businessarea.Text == "" || businessarea.Text == null || businessarea.Text.Length < 3) { hasError = true; businessarea.BackgroundColor = Color.Red; businessarea.TextColor = Color.White; }

            }
            
            if (hasError == false)
            {
                // The location check runs only after all other checks pass, and only when the
                // record being edited is the logged-in user's own. A longitude of 0 counts as no
                // location: GetHomeLocation(true) is called and the method returns before any
                // alert, so ErrMsg is never shown.
                if (InitData.LoginID == mID)
                {
                    if (mLongitude == 0)
                    {
                        hasError = true;
                        ErrMsg +=  AppResources.Resources.HomeLocationError + "\n";
                        GetHomeLocation(true);
                        return;
                    }
                }
            }

            // The OTP is checked only for the main member, only when no message has been
            // collected, and only after an OTP has been issued. A mismatch reveals the OTP panel
            // instead of raising an alert.
            if(isMain == true && ErrMsg=="" && mOTP != "")
            {
                if(txtOTP.Text == "" || mOTP != txtOTP.Text)
                {
                    hasError = true;
                    Cont_OTP.IsVisible = true;
                }
            }

            


            if (hasError == false)
            {
                AddUpdateData();
            }
            else
            {
                // Failures marked only by red fields or the OTP panel leave ErrMsg empty, so no
                // alert is shown for them.
                if (ErrMsg != "")
                {
                    await DisplayAlert("Error", ErrMsg, AppResources.Resources.Ok);                    
                }
            }
           
                    
            

        }

    }
}
