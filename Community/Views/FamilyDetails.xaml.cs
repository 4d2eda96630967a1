/*
 * Drives a page that lists one family's members and offers an add/edit form for them. The
 * constructor stores the community id, family id and member name, sets which controls show from
 * InitData's user type and ids, then loads the list and the picker data. The add button fills the
 * form with defaults and copies the address and city from the first listed record. Save validates
 * the form, then either sends an OTP for a changed mobile number or calls AddUpdateData directly.
 * The fields oldMobileNo, isBusiness and mID carry form state between these handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using Community.Controls;
using Xamarin.Forms;
using Community.Models;
using Xamarin.Essentials;
using System.Net.Http;
using Community.Helpers;
using Community.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Community.Popup;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;
using System.Net.Http.Headers;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyDetails : ContentPage
    {
        /// <summary>
        /// Rows shown in the list; its first item supplies the address and city for a newly added
        /// member.
        /// </summary>
        ObservableCollection<ModelFamilyDetails> ListViewData;
        ObservableCollection<ClassCityMst> PickerDatas_City;
        ObservableCollection<ClassCityMst> PickerDatas_Native;
        ObservableCollection<ModelFamilyMst> PickerDatas_FamilyMst;
        ObservableCollection<ClsGender> PickerDatas_Gender;
        ObservableCollection<ClsOccupation> PickerDatas_Occupation;
        ObservableCollection<ClsRelation> PickerDatas_Relation;
        ObservableCollection<ClsMatstatus> PickerDatas_MatStatus;
        bool isInit = true;
        int otpDigit = 4;
        ObservableCollection<MatrimonialCountry> ListCountryData;
        ObservableCollection<MatrimonialCommunityArea> PickerCommunityArea;
        ObservableCollection<ModelPickers> Pickers;
        ObservableCollection<modelBusinessCity> ListBusinessCityData;
        /// <summary>
        /// Mobile number the open form started with; save compares the entered number against it to
        /// decide whether OTP verification is needed, and the add path resets it to empty.
        /// </summary>
        string oldMobileNo = "";
        string mOTP = "";
        bool isMain = false;
        /// <summary>
        /// When true, save skips the OTP step even if the mobile number changed; the add path sets
        /// it false.
        /// </summary>
        bool isBusiness = false;
        readonly Xamarin.Forms.Maps.Geocoder _geocoder = new Xamarin.Forms.Maps.Geocoder();

        /// <summary>
        /// Alternation flag for row colouring; it flips only when a cell is coloured, so each cell
        /// is counted once.
        /// </summary>
        bool isRowEven = false;
        int mFamilyID = 0;
        string mMemberName = "";

        int mID = 0;
        int mobiledigit = 0;
        double mLatitude = 0;
        double mLongitude = 0;
        int mCommunityID = 0;
        string imgPath = "";
        string countrycode = "";
        /// <summary>
        /// Letters, whitespace, commas and periods only; numberRegex allows digits and dots,
        /// EngCharRegex letters and whitespace.
        /// </summary>
        const string jobsRegex = @"^[a-zA-Z\s\,\.]+$";
        const string numberRegex = @"^[0-9\.]+$";
        const string EngCharRegex = @"^[a-zA-Z\s]+$";
        bool PhotoImage = false;
        string translate_to = "";
        string translateservice = "";
        string oldName = "";


        public FamilyDetails(int communityid, int familyid, string membername)
        {
            InitializeComponent();

            mFamilyID = familyid;
            mMemberName = membername;
            mCommunityID = communityid;

            // The help toolbar icon is added only when a help URL is configured.
            if (InitData.HelpURL != "")
            {
                var Hamburger = new ToolbarItem();
                Hamburger = new ToolbarItem
                {
                    IconImageSource = "icon_info_small.png"
                }
                ;

                Hamburger.Clicked += MnuHelp_Clicked;
                this.ToolbarItems.Add(Hamburger);
            }

            Appearing += _Appring;

            TapGestureRecognizer tapchangePhoto = new TapGestureRecognizer();
            tapchangePhoto.Tapped += (s, e) =>
            { Image_Selection.IsVisible = true; };
            myimg.GestureRecognizers.Add(tapchangePhoto);


            // These checks run in order and later ones override earlier ones. For example, user
            // type 0 viewing another community is hidden by the first check and shown again by the
            // third. User type 1 viewing another family stays hidden.
            if (InitData.CommunityID != communityid)
            {
                FloatingActionButton.IsVisible = false;
            }

            if ((InitData.UserType == 1) && (InitData.FamilyID != mFamilyID))
            {
                FloatingActionButton.IsVisible = false;
            }

            if ((InitData.UserType == 0)|| (InitData.UserType == 4))
            {
                FloatingActionButton.IsVisible = true;
            }

            // Every user type except 1 sees the admin-only group.
            if (InitData.UserType != 1)
            {
                ForAdminGroupOnly.IsVisible = true;
            }
            // The list loads before the pickers, so FloatingActionButton_Clicked relies on both
            // having finished before it runs.
            LoadData();
            LoadPickerData();
        }


        /// <summary>
        /// Sets the title on each appearance: a fixed title when no member name was passed,
        /// otherwise that name.
        /// </summary>
        private void _Appring(object sender, EventArgs e)
        {
            if (mMemberName == "")
            {
                this.Title = "My Family Details";
            }
            else
            {
                this.Title = mMemberName;
            }
        }

        /// <summary>
        /// IsBusy is set and cleared around a synchronous call, so the refresh indicator ends as
        /// soon as LoadData returns.
        /// </summary>
        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        private void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            // Datas is null when the list is empty. The null-conditional operators then leave the
            // city index at -1.
            var Datas = ListViewData?.FirstOrDefault();
            // Finds the city whose id equals the first record's percityid and selects its name;
            // IndexOf gives -1 when no city matches.
            PicCity.SelectedIndex = PicCity.Items.IndexOf(PickerDatas_City?.FirstOrDefault(x => x.cityid.Equals(Datas?.percityid))?.cityname.ToString());
            PicRelation.IsEnabled = true;

            // The form opens only when a first record exists and its maternalhome is longer than
            // one character. Otherwise an error alert is shown and the form stays hidden.
            if (Datas?.maternalhome.Length > 1)
            {
                isBusiness = false;
                // Resetting mID to 0 separates this add path from editing an existing record.
                mID = 0;
                firstname.Text = "";
                midname.Text = "";
                lastname.Text = "";
                PicDOB.Date = DateTime.Today.Date;
                PicGender.SelectedIndex = 0;
                BirthPlace.Text = "";
                // A relation already chosen (index above 0) is kept; only -1 or 0 is reset to the
                // first entry.
                if (PicRelation.SelectedIndex <= 0 )
                {
                    PicRelation.SelectedIndex = 0;
                }
                PicMatStatus.SelectedIndex = 0;
                inlaw_native.Text = "";
                husbandname.Text = "";
                maternalhome.Text = "";
                PicEducation_Type.SelectedIndex = 0;
                education.Text = "";
                PicOccupation.SelectedIndex = 0;
                JobCompany.Text = "";
                JobDesignation.Text = "";
                nativearea.Text = "";
                STK_NativeArea.IsVisible = false;

                // For this one app identity, notes starts with a fixed label instead of empty
                // text.
                if (InitData.AppsIdentityName == "com.zaldazo.dranonor")
                {
                    notes.Text = "ગોત્ર : ";
                }
                else
                {
                    notes.Text = "";
                }
                // The permanent address fields are copied from the first record, so new members
                // default to the family's address.
                peraddr.Text = Datas.peraddr;
                perarea.Text = Datas.perarea;
                perpin.Text = Datas.perpin;
                mobileno.Text = "";
                oldMobileNo = "";
                isMain = false;
                mobileno.IsEnabled = true;
                alternateno.Text = "";
                emailid.Text = "";
                PhotoImage = false;
                imgPath = "";
                myimg.Source = ImageSource.FromResource("Community.Images.icon_profile.png", (System.Reflection.Assembly)null);            
                btn_deletephoto.IsVisible = false;

                // With the delete lock cleared, gender, marital status and first name become
                // editable, since each follows the lock's inverse.
                deletelock.IsChecked = false;
                PicGender.IsEnabled = !deletelock.IsChecked;
                PicMatStatus.IsEnabled = !deletelock.IsChecked;
                firstname.IsEnabled = !deletelock.IsChecked;

                // Collects the positions of every country entry named "All". For example, with
                // "All" only at position 0, tList is [0] and only that entry is preselected.
                int idx = 0;
                List<int> tList = new List<int>();

                foreach (var item in ListCountryData)
                {
                    if (item.country == "All")
                    {
                        tList.Add(idx);
                    }
                    idx++;
                }
                PicCountry.SelectedIndices = tList;


                // Coordinates go back to 0 and the label shows them, so no location from an
                // earlier edit carries over.
                mLongitude = 0;
                mLatitude = 0;
                LBLLatiLong.Text = string.Format("{0}: {1}, {2}: {3}", Community.AppResources.Resources.Latitude, mLatitude,
                                                                         Community.AppResources.Resources.Longitude, mLongitude);
                AddEdit_Data.IsVisible = true;
            }
            else
            {
                 // The alert is not awaited, and the method returns while it is still showing.
                 DisplayAlert("Error", Community.AppResources.Resources.ERRFirstPersonDetails, "Ok");
                return;
            }

        }
        /// <summary>
        /// Colours a cell only while its background is still the default, so a cell that appears
        /// again keeps its first colour.
        /// </summary>
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var cell = sender as ViewCell;

            if (cell.View != null && cell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    cell.View.BackgroundColor = Color.FromHex(Application.Current.Resources["ListviewEvenRow"].ToString());

                }else
                {
                    cell.View.BackgroundColor = Color.FromHex(Application.Current.Resources["ListviewOddRow"].ToString());
                }
                isRowEven = !isRowEven;
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (!ValidateData())
            {
                 DisplayAlert("Error", Community.AppResources.Resources.ERRDataMissing, "Ok");
                return;
            }

            // Only numbers longer than 9 characters go through the change check; shorter or empty
            // numbers are saved directly.
            if (mobileno.Text.Length > 9 )
            {
                // Normalises null to empty, so a form with no previous number compares as changed
                // whenever a number is entered.
                if (String.IsNullOrEmpty(oldMobileNo))
                {
                    oldMobileNo = "";
                }

                if (oldMobileNo != mobileno.Text )
                {
                    // A non-business record with a changed number turns the form into OTP mode. It
                    // relabels the cancel and approval buttons and shows the OTP panel.
                    if (!isBusiness)
                    {
                        //ボタンテキストを変更
                        BtnCancel.Text = Community.AppResources.Resources.ExitMobileEditing;
                        btnOTPApproval.Text = Community.AppResources.Resources.Send;

                        Cont_OTP.IsVisible = true;

                        // When the OTP limit for this number is reached, the panel is hidden again
                        // and nothing is saved.
                        if (!CheckOTPLimited(mobileno.Text))
                        {
                            await DisplayAlert("Error", Community.AppResources.Resources.MsgOTPLimited, Community.AppResources.Resources.Close);                            
                            Cont_OTP.IsVisible = false;
                            return;
                        }
                        else
                        {                           
                            SendOTP(mobileno.Text);                                     
                        }                      
                        // Returns without saving, so the save depends on the OTP step.
                        return;
                    }
                    // Business records with a changed number are saved without OTP.
                    AddUpdateData();
                }
                else
                {
                    AddUpdateData();
                }
                return;
            }
            else 
            {
                AddUpdateData();
            }
        }

        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            DeleteRecord();
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Only hides the form; the field values stay until the add button or an edit fills
            // them again.
            AddEdit_Data.IsVisible = false;
        }     
    }
}
