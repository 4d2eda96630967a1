/*
 * Builds the whole page in code: a pull-to-refresh member list with a row count, a floating add
 * button, six full-screen panels that start hidden (form, photo choice, code entry, map, move,
 * fair) and a waiting overlay. All of these sit in one AbsoluteLayout, where later children draw
 * over earlier ones. Small factories create the entries, editors, pickers, buttons, captioned
 * blocks, sections and panels with their theme styles and handlers, so each control is wired once.
 * Showing a popup means setting its IsVisible.
 */
using System;
using Community.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Community.Views
{
    /// <summary>
    /// The page's view, built in code: the member list, the add/edit form and its popups (photo,
    /// code, map, move, fair) and the waiting overlay.
    /// </summary>
    public partial class FamilyDetails : ContentPage
    {
        /// <summary>
        /// Fields for the controls the page's code refers to by name; InitializeComponent assigns
        /// each of them.
        /// </summary>
        Label RowCounts, LBLMobileNo, LBLAlterNateNo, LBLLatiLong, lblheight, lblweight;
        ListView ListDetail;
        StackLayout FloatingActionButton, ForAdminGroupOnly, BirthDetails, GRD_HeightWeight, GRD_InLawInfo, GRD_JobInfo,
            STK_BusinessInfo, STK_Businessdata, STK_NativeArea, STK_ResidentType, STK_PreferredCountry;
        ContentView AddEdit_Data, Image_Selection, Cont_OTP, Cont_MAPS, Move_Data, AddInMatrimonialFair, overlay;
        Image myimg;
        CustomEntry firstname, midname, lastname, maternalhome, BirthPlace, height, weight, inlaw_native, husbandname, education,
            JobCompany, JobDesignation, businessname, businessarea, txtGSTNO, nativearea, perarea, perpin, mobileno, alternateno,
            emailid, txtOTP;
        CustomEditor description, businessaddress, peraddr, notes;
        CustomPicker PicRelation, PicGender, PicMatStatus, PicEducation_Type, PicOccupation, PicCategory, PicBusinessCity, PicCity,
            PicResidentType, PicBloodgroup, PicNewNative, PicNewFamily;
        MultiSelectionPicker PicSellingArea, PicCountry, PicCommunityAreaTitle;
        CustomDatePicker PicDOB;
        TimePicker PicBirthTime;
        CheckBox deletelock, ChkDonateBlood, CHK_SkipBusinessInfo;
        Button BtnSave, BtnDelete, btn_deletephoto, BtnCancel, btnOTPApproval;
        Map myMaps;

        /// <summary>
        /// The order matters: each control must exist before the section that holds it is built,
        /// and the AbsoluteLayout's child order puts the overlay last so it covers every panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetDynamicResource(StyleProperty, "ContBack");

            // Member list
            RowCounts = new Label { HorizontalOptions = LayoutOptions.End };
            RowCounts.SetDynamicResource(StyleProperty, "RowCounter");
            ListDetail = new ListView
            {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(new MemberCellTemplate { root = this }.LoadDataTemplate)
            };
            ListDetail.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay, source: this));
            ListDetail.Refreshing += ListDetail_Refreshing;
            ListDetail.ItemSelected += ListDetail_ItemSelected;
            ListDetail.SetDynamicResource(StyleProperty, "ThemeListView");
            var listLayout = new StackLayout { Spacing = 0, Children = { RowCounts, ListDetail } };
            AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);

            FloatingActionButton = new StackLayout { Children = { NewButton("+", FloatingActionButton_Clicked) } };
            AbsoluteLayout.SetLayoutBounds(FloatingActionButton, new Rectangle(0.95, 0.95, 0.18, 0.1));
            AbsoluteLayout.SetLayoutFlags(FloatingActionButton, AbsoluteLayoutFlags.All);

            // Add / edit form
            myimg = new Image { HeightRequest = 100, Source = ImageSource.FromResource("Community.Images.icon_profile.png", typeof(FamilyDetails).Assembly) };
            firstname = NewEntry(not_validate_space_TextChanged);
            midname = NewEntry(not_validate_space_TextChanged);
            lastname = NewEntry(not_validate_space_TextChanged);
            PicRelation = NewPicker("relation");
            maternalhome = NewEntry(Entry_TextChanged);
            maternalhome.Unfocused += maternalhome_Unfocused;
            PicDOB = new CustomDatePicker { Format = "dd-MMM-yyyy" };
            PicDOB.SetDynamicResource(StyleProperty, "ObjDatePicker");
            PicGender = NewPicker("gender");
            PicMatStatus = NewPicker("statusname", PicMatStatus_SelectedIndexChanged);

            PicBirthTime = new TimePicker();
            BirthPlace = NewEntry(Entry_TextChanged);
            BirthDetails = NewSection(false, Caption("Birth time", PicBirthTime), Caption("Birth place", BirthPlace));
            height = NewEntry(height_TextChanged, Keyboard.Numeric);
            weight = NewEntry(weight_TextChanged, Keyboard.Numeric);
            GRD_HeightWeight = NewSection(false, Caption(AppResources.Resources.Height, height), Caption(AppResources.Resources.Weight, weight));
            inlaw_native = NewEntry(inlaw_native_TextChanged);
            husbandname = NewEntry(husbandname_TextChanged);
            GRD_InLawInfo = NewSection(false, Caption("In-law native", inlaw_native), Caption("Husband name", husbandname));

            PicEducation_Type = NewPicker("edutype");
            education = NewEntry(Entry_TextChanged);
            PicOccupation = NewPicker("occupation", PicOccupation_SelectedIndexChanged);
            JobCompany = NewEntry(JobCompany_TextChanged);
            JobDesignation = NewEntry(JobDesignation_TextChanged);
            GRD_JobInfo = NewSection(false, Caption("Company", JobCompany), Caption("Designation", JobDesignation));

            CHK_SkipBusinessInfo = new CheckBox();
            CHK_SkipBusinessInfo.CheckedChanged += CHK_SkipBusinessInfo_CheckedChanged;
            PicCategory = NewPicker("categoryname");
            businessname = NewEntry(Entry_TextChanged);
            description = NewEditor();
            businessaddress = NewEditor();
            businessarea = NewEntry(Entry_TextChanged);
            PicBusinessCity = NewPicker("cityname");
            PicSellingArea = new MultiSelectionPicker { Placeholder = "Selling area" };
            PicSellingArea.TextChanged += PicSellingArea_TextChanged;
            txtGSTNO = NewEntry(Entry_TextChanged);
            STK_Businessdata = NewSection(false, Caption("Business category", PicCategory), Caption("Business name", businessname),
                Caption("Description", description), Caption("Business address", businessaddress), Caption("Business area", businessarea),
                Caption("Business city", PicBusinessCity), Caption("Selling area", PicSellingArea), Caption("GST No.", txtGSTNO));
            STK_BusinessInfo = NewSection(false, Caption("Business details", CHK_SkipBusinessInfo), STK_Businessdata);

            nativearea = NewEntry(Entry_TextChanged);
            STK_NativeArea = NewSection(false, Caption("Native area", nativearea));
            peraddr = NewEditor();
            perarea = NewEntry(Entry_TextChanged);
            PicCity = NewPicker("cityname", PicCity_SelectedIndexChanged);
            perpin = NewEntry(Entry_TextChanged, Keyboard.Numeric);
            PicResidentType = NewPicker("residenttype");
            STK_ResidentType = NewSection(false, Caption(AppResources.Resources.ResidentType, PicResidentType));

            LBLMobileNo = new Label { Text = AppResources.Resources.MobileNo };
            mobileno = NewEntry(Mobileno_TextChanged, Keyboard.Telephone);
            mobileno.Unfocused += Mobileno_Unfocused;
            LBLAlterNateNo = new Label { Text = AppResources.Resources.AlternateNo };
            alternateno = NewEntry(Alternateno_TextChanged, Keyboard.Telephone);
            emailid = NewEntry(Entry_TextChanged, Keyboard.Email);
            PicBloodgroup = NewPicker("bloodgroup");
            ChkDonateBlood = new CheckBox();

            PicCountry = new MultiSelectionPicker { Placeholder = AppResources.Resources.MatrimonialPreferredCountry, AllowEmpty = false };
            PicCountry.TextChanged += PicCountry_TextChanged;
            PicCommunityAreaTitle = new MultiSelectionPicker { Placeholder = AppResources.Resources.CommunityArea, AllowEmpty = false };
            PicCommunityAreaTitle.TextChanged += PicCommunityAreaTitle_TextChanged;
            STK_PreferredCountry = NewSection(false, Caption(AppResources.Resources.MatrimonialPreferredCountry, PicCountry),
                Caption(AppResources.Resources.CommunityArea, PicCommunityAreaTitle));
            notes = NewEditor();

            LBLLatiLong = new Label();
            deletelock = new CheckBox();
            ForAdminGroupOnly = NewSection(false, Caption("Lock (no delete, no name change)", deletelock));

            BtnSave = NewButton(AppResources.Resources.BTNSave, btnAddUpdate_Clicked);
            BtnDelete = NewButton(AppResources.Resources.BTNDelete, BtnDelete_Clicked);
            BtnDelete.IsVisible = false;

            var form = NewSection(true, myimg,
                Caption("First name", firstname), Caption("Middle name", midname), Caption("Last name", lastname),
                Caption("Relation", PicRelation), Caption(AppResources.Resources.MaternalHome, maternalhome),
                Caption("Birth date", PicDOB), Caption("Gender", PicGender), Caption(AppResources.Resources.MaritalStatus, PicMatStatus),
                BirthDetails, GRD_HeightWeight, GRD_InLawInfo,
                Caption("Education type", PicEducation_Type), Caption(AppResources.Resources.Education, education),
                Caption("Occupation", PicOccupation), GRD_JobInfo, STK_BusinessInfo, STK_NativeArea,
                Caption("Address", peraddr), Caption("Area", perarea), Caption("City", PicCity), Caption("Pin code", perpin), STK_ResidentType,
                LBLMobileNo, mobileno, LBLAlterNateNo, alternateno, Caption("Email", emailid),
                Caption("Blood group", PicBloodgroup), Caption("Donate blood", ChkDonateBlood), STK_PreferredCountry,
                Caption("Notes", notes), LBLLatiLong, NewButton("Home location", ImageButton_Clicked), ForAdminGroupOnly,
                BtnSave, BtnDelete, NewButton(AppResources.Resources.BTNClose, BtnClose_Clicked));
            AddEdit_Data = NewPanel(new ScrollView { Content = form });

            // Photo choice
            btn_deletephoto = NewButton("Delete photo", BtnDeletePhoto_Clicked);
            btn_deletephoto.IsVisible = false;
            Image_Selection = NewPanel(NewSection(true, NewButton("Camera", btnFromCamera_Clicked), NewButton("Gallery", btnFromGallary_Clicked),
                btn_deletephoto, NewButton("Cancel", BtnCancelPhoto_Clicked)));

            // One-time code for a changed mobile number
            txtOTP = NewEntry(txtOTP_TextChanged, Keyboard.Numeric);
            txtOTP.MaxLength = otpDigit;
            btnOTPApproval = NewButton(AppResources.Resources.Send, btnOTPApproval_Clicked);
            BtnCancel = NewButton(AppResources.Resources.Close, BTNOTPClose_Clicked);
            Cont_OTP = NewPanel(NewSection(true, Caption("OTP", txtOTP), btnOTPApproval, BtnCancel));

            // Home location map
            myMaps = new Map { HeightRequest = 300, ItemTemplate = PinItemTemplate };
            myMaps.MapClicked += myMaps_MapClicked;
            Cont_MAPS = NewPanel(NewSection(true, myMaps,
                new StackLayout { Orientation = StackOrientation.Horizontal, Children = { NewButton("Street", BTN_Street_Clicked),
                    NewButton("Satellite", BTN_Satelite_Clicked), NewButton("Hybrid", BTN_Hybrid_Clicked) } },
                NewButton("Current location", BTN_CurrLocation_Clicked), NewButton("Close map", BTNCloseMap_Clicked)));

            // Move to another family
            PicNewNative = NewPicker("cityname", PicNewNative_SelectedIndexChanged);
            PicNewFamily = NewPicker("membername");
            Move_Data = NewPanel(NewSection(true, Caption(AppResources.Resources.Native, PicNewNative), Caption("Family", PicNewFamily),
                NewButton("Move", BtnSaveNewFamily_Clicked), NewButton("Cancel move", BtnCancelNewFamily_Clicked)));

            // Matrimonial fair registration
            lblheight = new Label();
            lblweight = new Label();
            AddInMatrimonialFair = NewPanel(NewSection(true, Caption(AppResources.Resources.Height, lblheight), Caption(AppResources.Resources.Weight, lblweight),
                NewButton("Register", BtnRegister_Clicked), NewButton("Close fair", BtnFairClose_Clicked)));

            overlay = new ContentView { IsVisible = false, Content = new ActivityIndicator { IsRunning = true } };
            overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");

            Content = new AbsoluteLayout
            {
                Children = { listLayout, FloatingActionButton, AddEdit_Data, Image_Selection, Cont_OTP, Cont_MAPS, Move_Data, AddInMatrimonialFair, overlay }
            };
        }

        private CustomEntry NewEntry(EventHandler<TextChangedEventArgs> textChanged, Keyboard keyboard = null)
        {
            // Text starts as an empty string rather than null, and a null keyboard falls back to
            // the default one.
            var entry = new CustomEntry { Text = "", Keyboard = keyboard ?? Keyboard.Default };
            entry.SetDynamicResource(StyleProperty, "ObjEntry");
            entry.TextChanged += textChanged;
            return entry;
        }

        private CustomEditor NewEditor()
        {
            // Every editor shares Editor_TextChanged and grows in height as its text grows.
            var editor = new CustomEditor { Text = "", AutoSize = EditorAutoSizeOption.TextChanges };
            editor.SetDynamicResource(StyleProperty, "ObjEdit");
            editor.TextChanged += Editor_TextChanged;
            return editor;
        }

        private CustomPicker NewPicker(string display, EventHandler selectedIndexChanged = null)
        {
            // display names the item property the picker shows; the change handler is attached
            // only when one is given.
            var picker = new CustomPicker { ItemDisplayBinding = new Binding(display) };
            picker.SetDynamicResource(StyleProperty, "ObjPicker");
            if (selectedIndexChanged != null)
            {
                picker.SelectedIndexChanged += selectedIndexChanged;
            }
            return picker;
        }

        private static Button NewButton(string text, EventHandler clicked)
        {
            var button = new Button { Text = text };
            button.SetDynamicResource(StyleProperty, "ThemeButton");
            button.Clicked += clicked;
            return button;
        }

        private static StackLayout Caption(string text, View view)
        {
            var label = new Label { Text = text };
            label.SetDynamicResource(StyleProperty, "EntryLabel");
            // Stacks a styled label directly above its view, with no gap between them.
            return new StackLayout { Spacing = 0, Children = { label, view } };
        }

        private static StackLayout NewSection(bool visible, params View[] views)
        {
            // Views are added in the order given; passing false is how the optional groups, such
            // as birth details, job and business, start hidden.
            var section = new StackLayout { IsVisible = visible, Padding = new Thickness(10, 0) };
            foreach (var view in views)
            {
                section.Children.Add(view);
            }
            return section;
        }

        private static ContentView NewPanel(View content)
        {
            // Starts hidden and fills the whole page through proportional bounds 0, 0, 1, 1; the
            // white background keeps the list beneath from showing through.
            var panel = new ContentView { IsVisible = false, BackgroundColor = Color.White, Content = content };
            AbsoluteLayout.SetLayoutBounds(panel, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(panel, AbsoluteLayoutFlags.All);
            return panel;
        }
    }
}
