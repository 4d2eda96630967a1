/*
 * Tests the person profile page and its actions, reading and changing the test server's records
 * through Data and driving the app through Screen. Most tests reach the dashboard as a chosen
 * viewer and then open a profile by a PROFILE push. The viewer id therefore decides which controls
 * and rights appear, and under which family the notes and view logs are written. Photo and admin
 * actions all go through the settings-menu helper. Each test then checks both the page and the
 * server records the action changed. The server-down test stops the server only after a dialog is
 * open, so opening works and just the save step fails.
 */
using System;
using System.IO;
using System.Linq;
using Community.Server;
using DeviceStandIn;
using Phone;
using Xamarin.Forms;
using Xunit;
using ZaldeRex.Droid;
using ZXing.Net.Mobile.Forms;

namespace Community.Tests
{
    public class ProfileJobsTests : AppTest
    {
        /// <summary>A 6 x 3 RGB PNG, the photo the gallery gives.</summary>
        const string WidePng = "iVBORw0KGgoAAAANSUhEUgAAAAYAAAADCAIAAAA/Y+msAAAAMElEQVR4nA3IMQEAMAzDMIPonbsgAqIgzB/DplOAg4vFQxHixI2NF82vOnVr61XrAz5yDKltG3ECAAAAAElFTkSuQmCC";

        /// <summary>
        /// Looks up a person in the server data by id; First throws when the id is absent, which
        /// fails the test at once.
        /// </summary>
        Person P(int id) => Data.Persons.First(p => p.PersonId == id);

        /// <summary>Opens the profile as a PROFILE push does.</summary>
        void OpenProfile(int viewer, int personId)
        {
            // The viewer signs in first, because the push only opens a profile on top of a
            // signed-in dashboard.
            OpenDashboard(viewer);
            // The push is delivered through Screen.Run and then drained, so the profile page is in
            // place before the caller inspects the screen.
            Screen.Run(() => MainActivity.Push("PROFILE:" + personId));
            Screen.Drain();
        }

        static string Text(string name) => Screen.TextOf(Screen.Find(name));

        static bool Shown(string name) => Screen.IsShown(Screen.Find(name));

        /// <summary>
        /// Every photo and admin action sits behind the settings button, so the menu must be opened
        /// before each tap.
        /// </summary>
        void Settings(string button)
        {
            Screen.Tap("btnSettings");
            Screen.Tap(button);
        }

        // ---------------------------------------------------------------- profile

        [Fact]
        public void APushedProfileShowsItsSectionsAndAFamilyRowOpensThatMember()
        {
            Launch();
            MainActivity.Gps("23.0365 72.5611");
            OpenProfile(1, 5);
            Assert.Equal("Priya Mahesh Shah", Screen.Visible.Title);
            Assert.Equal("SC0005", Text("profileid"));
            Assert.True(Shown("height"));
            Assert.Equal("5.4", Text("height"));
            Assert.Equal("Finance Corp", Text("jobcompany"));
            // The update date is shown to this viewer but the login time is not, and business
            // fields stay hidden for a person without a business.
            Assert.True(Shown("Update_Dt"));
            Assert.False(Shown("LoginTime"));
            Assert.False(Shown("LBLbusinessname"));
            // A profile opened by push is logged once with the NOTI source.
            Assert.Single(Data.ViewLogs, v => v.PersonId == 5 && v.ViewBy == 1 && v.ViewFrom == "NOTI");

            // The first family row opens that member's own profile, which has no height and its
            // own job and device details.
            Screen.Row("listPersonDetails", 0);
            Assert.Equal("Mahesh Dinesh Shah", Screen.Visible.Title);
            Assert.False(Shown("height"));
            Assert.Equal("State Bank", Text("jobcompany"));
            Assert.Equal("Android 12", Text("DeviceInfo"));
            // The member opened from the family list is still logged with the NOTI source of the
            // push that started the chain.
            Assert.Contains(Data.ViewLogs, v => v.PersonId == 4 && v.ViewFrom == "NOTI");
            Screen.Tap("STK_PerAddr");
            // Tapping the permanent address asks the device to open a map at the address
            // coordinates, labelled with the member's name.
            Assert.Contains("map: 18.9322, 72.8264 \"Mahesh Dinesh Shah\" navigate Default", Screen.RecentDeviceLines);

            // A second push replaces the open profile; person 1 has a business, so the business
            // name and category appear.
            Screen.Run(() => MainActivity.Push("PROFILE:1"));
            Screen.Drain();
            Assert.Equal("Patel Traders", Text("LBLbusinessname"));
            Assert.Equal("Retail", Text("LBLbusinesscategory"));
        }

        [Fact]
        public void ABlockedProfileSaysSoAndGoesBack()
        {
            // Person 6 belongs to family 3, so blocking that family makes the profile refuse to
            // open.
            Data.Families.First(f => f.FamilyId == 3).IsBlocked = true;
            OpenProfile(1, 6);
            Assert.Equal("Profile is Blocked", Screen.Dialog.Message);
            Screen.Answer("Close");
            Assert.Equal("DashBoard", PageName);
        }

        [Fact]
        public void WithoutCompleteFamilyDetailsNoProfileOpens()
        {
            // An empty area on the viewer's own record counts as incomplete family details, which
            // blocks every profile from opening.
            P(4).PerArea = "";
            OpenProfile(4, 1);
            Assert.Equal(Community.AppResources.Resources.ERRFamilyDetailsRequired, Screen.Dialog.Message);
            Screen.Answer("Ok");
            Assert.Equal("DashBoard", PageName);
            // The refused open writes no view log.
            Assert.Empty(Data.ViewLogs);
        }

        [Fact]
        public void APlainMemberSeesNoHiddenContactsNoAdminButtonsAndNoViewLogs()
        {
            // Person 1 hides contacts, so viewer 4 should not see them at this user type.
            P(1).HideContacts = true;
            OpenProfile(4, 1);
            Assert.False(Shown("StkContacts"));
            Assert.False(Shown("btnSettings"));
            Assert.False(Shown("btnQRCode"));
            Assert.False(Shown("STKUpdateInfo"));
            Assert.False(Shown("LoginTime"));
            // For this viewer, tapping the view count does not reveal the view-log panel.
            Screen.Tap("viewcounts");
            Assert.False(Shown("View_Logs"));

            // With user type 2, the same viewer sees the hidden contacts and the email address.
            P(4).UserType = 2;
            OpenProfile(4, 1);
            Assert.True(Shown("StkContacts"));
            Assert.Equal("ramesh@example.com", Text("emailid"));
        }

        // ---------------------------------------------------------------- favourite, message, notes, logs

        [Fact]
        public void FavouriteTogglesOnTheServerAndAMessageFromTheMatrimonialListIsStored()
        {
            OpenDashboard(1);
            Screen.Tap("Matrimonial");
            Screen.Tap("BtnSearch");
            Screen.Row("ListDetail", 0);
            Assert.Equal("Priya Mahesh Shah", Screen.Visible.Title);
            // A profile opened from the matrimonial search is logged with the MAT source.
            Assert.Contains(Data.ViewLogs, v => v.PersonId == 5 && v.ViewFrom == "MAT");

            // The first tap stores a favourite with the MAT source and swaps the icon; the second
            // removes the server record and restores the icon.
            Screen.Tap("btnFavorite");
            Assert.Contains(Data.Favorites, f => f.PersonId == 1 && f.FavoriteId == 5 && f.FavoriteFrom == "MAT");
            Assert.Equal("icon_favorite.png", Text("btnFavorite"));
            Screen.Tap("btnFavorite");
            Assert.Empty(Data.Favorites);
            Assert.Equal("icon_unfavorite.png", Text("btnFavorite"));

            Screen.Tap("btnMessage");
            Screen.Type("txtMessage", "Namaste, may we call about Amit?");
            Screen.Tap("BtnSendMessage");
            Assert.Equal("Message sent to Priya Mahesh Shah", Screen.Dialog.Message);
            Screen.Answer("Ok");
            var sent = Assert.Single(Data.Messages);
            // The stored message carries sender 1, recipient 5 and the exact text typed.
            Assert.Equal((1, 5, "Namaste, may we call about Amit?"), (sent.Sender, sent.MessageFor, sent.MessageText));
            // After a successful send the message panel closes.
            Assert.False(Shown("SendMessage_Data"));
        }

        [Fact]
        public void AMessageOfTenCharactersOrLessIsNotSent()
        {
            OpenDashboard(1);
            Screen.Tap("Matrimonial");
            Screen.Tap("BtnSearch");
            Screen.Row("ListDetail", 0);
            Screen.Tap("btnMessage");
            // This text is exactly ten characters, so it is refused silently: the panel stays
            // open, no dialog appears and nothing is stored.
            Screen.Type("txtMessage", "Hello Shah");
            Screen.Tap("BtnSendMessage");
            Assert.True(Shown("SendMessage_Data"));
            Assert.Null(Screen.Dialog);
            Assert.Empty(Data.Messages);
        }

        [Fact]
        public void NotesAreKeptPerViewingFamilyAndAViewLogRowOpensTheViewersFamily()
        {
            OpenProfile(4, 1);
            Screen.Tap("btnMyNotes");
            Screen.Type("profilenotes", "Met at the Diwali dinner");
            Screen.Tap("BtnSaveNotes");
            Assert.Equal("Met at the Diwali dinner", Text("mynotes"));
            // Viewer 4 belongs to family 2, so the note is stored against person 1 for that
            // viewing family.
            Assert.Single(Data.ProfileNotes, n => n.PersonId == 1 && n.NotesFamilyId == 2);

            // Person 1 is in another family, so the note written by family 2 is not shown here.
            OpenProfile(1, 1);
            Assert.Equal("", Text("mynotes"));
            Screen.Tap("viewcounts");
            Assert.True(Shown("View_Logs"));
            // The single log row is the earlier visit by person 4, shown with that viewer's native
            // icon and place.
            Assert.Equal(1, Screen.RowCount(Screen.Find<ListView>("ListLogs")));
            Assert.Contains("Mahesh Dinesh Shah | image icon_native.png | Sonpur", Screen.Dump());
            // A log row opens the viewer's family page, not a profile, and that page lists the
            // family's members with their relations.
            Screen.Row("ListLogs", 0);
            Assert.Equal("ViewFamilyDetails", PageName);
            Assert.Equal("Mahesh Dinesh Shah", Screen.Visible.Title);
            Assert.Contains("Priya Mahesh Shah | Daughter", Screen.Dump());
        }

        // ---------------------------------------------------------------- photo

        [Fact]
        public void APhotoIsUploadedRotatedDownloadedAndDeleted()
        {
            OpenProfile(1, 3);
            string path = Path.Combine(DeviceDir, "wide.png");
            // The PNG is written into the device folder so that MainActivity.Photo can hand it
            // over as the picked image.
            File.WriteAllBytes(path, Convert.FromBase64String(WidePng));
            MainActivity.Photo(path);
            Settings("btn_Upload");
            // Upload stores the picked file's base64 unchanged on the person.
            Assert.Equal(WidePng, P(3).PhotoImage);
            Assert.Equal("(image)", Text("myimg"));

            Settings("btn_Rotate90");
            // Rotation re-encodes the stored image, so it no longer matches the uploaded string.
            Assert.NotEqual(WidePng, P(3).PhotoImage);

            Settings("btn_Download");
            // Download shares a file named after the profile id, and its bytes equal the rotated
            // image now on the server.
            string shared = Path.Combine(DeviceDir, "SC0003.png");
            Assert.Contains("share file: " + shared, Handset.Log);
            Assert.Equal(P(3).PhotoImage, Convert.ToBase64String(File.ReadAllBytes(shared)));

            // Delete clears the stored image, and the page falls back to the placeholder icon.
            Settings("btn_DeleteImage");
            Assert.Null(P(3).PhotoImage);
            Assert.Equal("icon_profile.png", Text("myimg"));
        }

        [Fact]
        public void WithoutAPhotoDownloadSaysWhy()
        {
            // Person 2 has no photo, so download ends in a dialog titled Exception rather than in
            // a recorded error.
            OpenProfile(1, 2);
            Settings("btn_Download");
            Assert.Equal("Exception", Screen.Dialog.Title);
            Assert.Empty(Screen.RecentErrors);
        }

        // ---------------------------------------------------------------- admin actions

        [Fact]
        public void AnAdminAddsACommitteeMemberMovesTheFamilyAndChangesRights()
        {
            // A second community is added with one native city and one resident city, so each
            // picker below must list exactly one entry.
            Data.Communities.Add(new CommunityRecord { CommunityId = 2, CommunityName = "River Community", CommunityAlias = "RC", AppsId = "com.community.app" });
            Data.Cities.Add(new City { CityId = 6, CommunityId = 2, CityName = "Surat", IsNative = true });
            Data.Cities.Add(new City { CityId = 7, CommunityId = 2, CityName = "Pune", IsResident = true });
            OpenProfile(1, 5);

            Settings("btn_AddAsCommittee");
            Assert.Equal("Set as Committee Member Success....", Screen.Dialog.Message);
            Screen.Answer("Ok");
            Assert.Contains(Data.Committee, c => c.PersonId == 5);

            Settings("btn_ChangeCommunity");
            // This first pick is cancelled, so the dialog is opened and filled again before
            // saving.
            Screen.Pick("PicCommunity", "River Community, RC");
            Screen.Tap("BtnCancelNewCommunity");
            Settings("btn_ChangeCommunity");
            Screen.Pick("PicCommunity", "River Community, RC");
            // The native and city pickers are filtered by the chosen community and by the IsNative
            // and IsResident flags.
            Assert.Equal(new[] { "Surat" }, Screen.PickerItems(Screen.Find<Picker>("picNative")));
            Assert.Equal(new[] { "Pune" }, Screen.PickerItems(Screen.Find<Picker>("picCity")));
            Screen.Tap("BtnSaveNewCommunity");
            Assert.Equal("Move Success", Screen.Dialog.Message);
            Screen.Answer("Ok");
            var family = Data.Families.First(f => f.FamilyId == 2);
            // Saving moves family 2 to community 2, with native 6 and city 7, and the open profile
            // shows the new native name.
            Assert.Equal((2, 6, 7), (family.CommunityId, family.NativeId, family.CityId));
            Assert.Equal("Surat", Text("nativename"));

            Settings("btn_Rights");
            // The rights picker opens on index 1, the person's current rights.
            Assert.Equal(1, Screen.Find<Picker>("usertype").SelectedIndex);
            Screen.Pick("usertype", "Committee Member");
            Screen.Tap("BtnSaveRights");
            Assert.Equal("Rights of Priya Mahesh Shah set to Committee Member", Screen.Dialog.Message);
            // Choosing Committee Member stores user type 4 on the person.
            Assert.Equal(4, P(5).UserType);
        }

        [Fact]
        public void WithoutTheServerTheAdminActionsSaySo()
        {
            OpenProfile(1, 5);
            Settings("btn_Rights");
            // The server is stopped after the rights dialog opens, so only the save has to reach
            // it.
            ServerDown();
            Screen.Tap("BtnSaveRights");
            AssertErrorSaid();
            // The rights dialog is closed so that the other settings actions can be tried.
            Screen.Tap("BtnCloseRights");
            Settings("btn_AddAsCommittee");
            AssertErrorSaid();
            Settings("btn_ChangeCommunity");
            Screen.Tap("BtnSaveNewCommunity");
            AssertErrorSaid();
        }

        // ---------------------------------------------------------------- my QR

        [Fact]
        public void MyQrCarriesTheProfileLinkIsSharedAndScansBackToTheProfile()
        {
            OpenProfile(1, 1);
            Screen.Tap("btnQRCode");
            Assert.Equal("MyQR", PageName);
            var view = Screen.Find<ZXingBarcodeImageView>("MyQRCode");
            // The expected link for profile 1 is the custom scheme followed by InitData.Encrypt
            // applied to "01".
            string link = "community://profile/" + InitData.Encrypt("01");
            Assert.Equal(link, view.BarcodeValue);
            // The rendered barcode image file is kept so it can be scanned back below.
            string png = ((FileImageSource)view.Source).File;
            Assert.Contains("barcode \"" + link + "\" image " + png, Screen.Dump());

            // Sharing writes QRCode.png into the device folder and hides the BTNBar control.
            Screen.Tap("icon_toolbar_forward.png");
            Assert.Contains("share file: " + Path.Combine(DeviceDir, "QRCode.png"), Handset.Log);
            Assert.True(File.Exists(Path.Combine(DeviceDir, "QRCode.png")));
            Assert.False(Shown("BTNBar"));

            // Going back twice leaves the QR page and the profile so that the QR Scan item can be
            // tapped.
            Screen.Back();
            Screen.Back();
            Screen.Tap("QR Scan");
            // Scanning the saved image decodes the link and opens person 1's profile.
            Screen.Run(() => MainActivity.Scan(png));
            Screen.Drain();
            Assert.Equal("PersonDetails", PageName);
            Assert.Equal("Ramesh Kumar Patel", Screen.Visible.Title);
        }

        // ---------------------------------------------------------------- another family

        [Fact]
        public void AnotherFamilyFromAppUsersListsItsMembersAndARowOpensTheirProfile()
        {
            OpenDashboard(1);
            // Menu index 2 is the app users list.
            Screen.Menu(2);
            // Swiping row 1 and choosing the family icon opens that user's family page, which
            // lists two members.
            Screen.Swipe("ListDetail", 1, "icon_family.png");
            Assert.Equal("ViewFamilyDetails", PageName);
            Assert.Equal("Mahesh Dinesh Shah", Screen.Visible.Title);
            Assert.Equal(2, Screen.RowCount(Screen.Find<ListView>("ListDetail")));
            Screen.Row("ListDetail", 1);
            Assert.Equal("Priya Mahesh Shah", Screen.Visible.Title);
            // A profile opened from a family page is logged with the FAMILY source.
            Assert.Contains(Data.ViewLogs, v => v.PersonId == 5 && v.ViewFrom == "FAMILY");
        }

        // ---------------------------------------------------------------- updated records

        [Fact]
        public void UpdatedRecordsAreSearchedEditedAndGetALocalName()
        {
            OpenDashboard(1);
            // Menu index 4 is the updated-records page.
            Screen.Menu(4);
            Screen.Type("PicDate", "2026-11-20");
            Screen.Tap("icon_dashboard_search.png");
            Assert.Equal("2 Record(s)", Text("RowCounts"));
            Screen.Type("PicDate", "2026-11-01");
            Screen.Tap("icon_dashboard_search.png");
            // The earlier date gives 8 records instead of 2, so the date works as a lower bound on
            // the update date.
            Assert.Equal("8 Record(s)", Text("RowCounts"));
            // Typing filters the loaded list without a new search, and the match ignores case, so
            // "shah" keeps 2 rows.
            Screen.Type("SearchinListView", "shah");
            Assert.Equal("2 Record(s)", Text("RowCounts"));
            Assert.Contains("Priya Mahesh Shah", Screen.Dump());
            Assert.DoesNotContain("Patel", Screen.Dump());

            Screen.Row("ListDetail", 0);
            Assert.Equal("Priya Mahesh Shah", Text("lblMemberName"));
            // A name in a local script is saved as the person's LocalName.
            Screen.Type("membername", "પ્રિયા મહેશ શાહ");
            Screen.Tap("BtnSave");
            Assert.Equal("SUCCESS", Screen.Dialog.Message);
            Screen.Answer("Ok");
            Assert.Equal("પ્રિયા મહેશ શાહ", P(5).LocalName);

            // The Edit swipe action on a row opens the family edit page for that member.
            Screen.Swipe("ListDetail", 1, "Edit");
            Assert.Equal("FamilyDetails", PageName);
            Assert.Equal("Mahesh Dinesh Shah", Screen.Visible.Title);
        }
    }
}
