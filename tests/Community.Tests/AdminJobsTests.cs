/*
 * Drives the admin pages end to end through Screen: each test opens the dashboard as one person,
 * picks a menu row, acts on named controls, then checks both what the screen shows and the shared
 * Data records the app writes to. Helpers wrap the repeated steps: Open reaches a page, P and M
 * look up a person or a meeting by id, Scan passes a text to the app the way the device's scanner
 * would, and SignedIn marks a person as logged in some days back. Tests that call ServerDown
 * expect every action after it to report through AssertErrorSaid and raise no screen error.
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
    /// <summary>The admin pages of the menu: app users (2), meetings (1) and cities (3).</summary>
    public class AdminJobsTests : AppTest
    {
        /// <summary>
        /// Every test starts here, and what a page offers depends on who opened it: person 1 gets
        /// the add buttons and swipes, while person 4 only views.
        /// </summary>
        void Open(int personId, int menuRow)
        {
            OpenDashboard(personId);
            Screen.Menu(menuRow);
        }

        /// <summary>
        /// Most pages list their rows in the ListView named ListDetail, and the row indexes given
        /// to Screen.Row and Screen.Swipe start at 0 in that list.
        /// </summary>
        ListView List => Screen.Find<ListView>("ListDetail");

        /// <summary>
        /// First throws when no person has the id, so a wrong id fails the test at once rather than
        /// passing null along.
        /// </summary>
        Person P(int id) => Data.Persons.First(p => p.PersonId == id);

        Meeting M(int id) => Data.Meetings.First(m => m.MeetingId == id);

        bool Shown(string name) => Screen.Find<VisualElement>(name).IsVisible;

        /// <summary>
        /// The text goes in through MainActivity, as a real scan would reach the app. Drain follows
        /// so that callers can assert on the resulting dialog or Data right away.
        /// </summary>
        static void Scan(string text)
        {
            Screen.Run(() => MainActivity.Scan(text));
            Screen.Drain();
        }

        /// <summary>
        /// LoginTime is set relative to now, so daysAgo 3 means a login three days back. A
        /// signed-in person shows in the users list and offers the logout swipes.
        /// </summary>
        void SignedIn(int id, double daysAgo)
        {
            P(id).LoginTime = DateTime.Now.AddDays(-daysAgo);
            P(id).LoggedIn = true;
        }

        // ---------------------------------------------------------------- app users

        [Fact]
        public void UsersAreListedCountedSearchedByNameOrTypeAndRefreshed()
        {
            // Menu row 2 opens AppUsers, and the row count label is checked before any search.
            Open(1, 2);
            Assert.Equal("AppUsers", PageName);
            Assert.Equal(2, Screen.RowCount(List));
            Assert.Equal("2 રેકોર્ડ", Screen.TextOf(Screen.Find("RowCounts")));

            // The search matches names ("mahesh") as well as user types ("super"). Once a search
            // has run, the label switches to the "Record(s) n" form.
            Screen.Type("SearchinListView", "mahesh");
            Assert.Equal("Record(s) 1", Screen.TextOf(Screen.Find("RowCounts")));
            Assert.Contains("Mahesh Dinesh Shah", Screen.Dump());
            Screen.Type("SearchinListView", "super");
            Assert.Contains("Ramesh Kumar Patel", Screen.Dump());
            Assert.DoesNotContain("Mahesh", Screen.Dump());

            // The newly signed-in person 6 appears only after a refresh. Refreshing twice must
            // still leave 3 rows, not duplicates, and IsRefreshing must end false.
            SignedIn(6, 1);
            Screen.Refresh("ListDetail");
            Screen.Refresh("ListDetail");
            Assert.Equal(3, Screen.RowCount(List));
            Assert.False(List.IsRefreshing);
        }

        [Fact]
        public void TappingAUserAndSavingAnotherTypeChangesItOnTheServer()
        {
            Open(1, 2);
            // Row 1 is person 4. The Admin choice is checked in the dialog and also in Data, where
            // it is stored as type 2.
            Screen.Row("ListDetail", 1);
            Assert.Equal("Mahesh Dinesh Shah", Screen.TextOf(Screen.Find("membername")));
            Screen.Pick("usertype", "Admin");
            Screen.Tap("BtnSave");
            Assert.Equal("Rights of Mahesh Dinesh Shah set to Admin", Screen.Dialog.Message);
            Assert.Equal(2, P(4).UserType);
            // Once the dialog is closed, the edit panel hides and the row shows the new type.
            CloseDialogs();
            Assert.False(Shown("AddEdit_Data"));
            Assert.Contains("Admin | swipe", Screen.Dump());

            // a type the list lacks: none is picked
            P(4).UserType = 9;
            // Type 9 has no entry in the picker, so reopening the row must leave SelectedIndex at
            // -1 without a screen error.
            Screen.Refresh("ListDetail");
            Screen.Row("ListDetail", 1);
            Assert.Equal(-1, Screen.Find<Picker>("usertype").SelectedIndex);
            Assert.Empty(Screen.Errors);
        }

        [Fact]
        public void WithoutTheServerAppUsersSayWhyAndStaySearchable()
        {
            // Person 4 is signed in first so that row 1 offers both logout swipes to try while the
            // server is down.
            SignedIn(4, 3);
            Open(1, 2);
            // From here on, two logouts, a notification and a type change must each report the
            // error.
            ServerDown();
            Screen.Swipe("ListDetail", 1, "icon_logout.png");
            AssertErrorSaid();
            Screen.Swipe("ListDetail", 1, "icon_alllogout.png");
            AssertErrorSaid();
            Screen.Swipe("ListDetail", 1, "icon_notification.png");
            Screen.Type("noti_title", "Meeting");
            Screen.Type("noti_body", "Come at 6");
            Screen.Tap("BtnSend");
            AssertErrorSaid();
            Screen.Row("ListDetail", 1);
            Screen.Pick("usertype", "Admin");
            Screen.Tap("BtnSave");
            AssertErrorSaid();

            // opened anew, the page has no users to search
            Screen.Menu(0);
            Screen.Menu(2);
            AssertErrorSaid();
            Screen.Type("SearchinListView", "mahesh");
            Assert.Equal("Record(s) 0", Screen.TextOf(Screen.Find("RowCounts")));
            Assert.Empty(Screen.Errors);
        }

        [Fact]
        public void TheNotificationSwipeSendsTitleMessageAndUrlToTheUsersDevice()
        {
            Open(1, 2);
            // The notification swipe opens the STK_AppCommand panel. The title, the body with its
            // ampersand and the app command must reach the last notification unchanged, addressed
            // to person 4's device token.
            Screen.Swipe("ListDetail", 1, "icon_notification.png");
            Assert.True(Shown("STK_AppCommand"));
            Screen.Type("noti_title", "Meeting");
            Screen.Type("noti_body", "Come at 6 & bring a friend");
            Screen.Type("appcommand", "https://community.example/agm");
            Screen.Tap("BtnSend");
            Assert.Equal("Send Success", Screen.Dialog.Message);
            var sent = Data.Notifications.Last();
            Assert.Equal(("fcm-token-4", "Meeting", "Come at 6 & bring a friend", "https://community.example/agm"), (sent.To, sent.Title, sent.Body, sent.AppCommand));
        }

        [Fact]
        public void LogoutSwipesLogOutOneUserOrAll()
        {
            // Two users are signed in. The single logout on row 1 signs out only person 7, and
            // then the all-logout on row 2 signs out person 4.
            SignedIn(7, 1);
            SignedIn(4, 3);
            Open(1, 2);
            Assert.Contains("Nisha", Screen.Dump());
            Screen.Swipe("ListDetail", 1, "icon_logout.png");
            Assert.False(P(7).LoggedIn);
            Assert.True(P(4).LoggedIn);
            // Only the logged-out user's own dump line is checked, because the other user is still
            // signed in and still shows the icon.
            Assert.DoesNotContain("icon_logout.png", Screen.Dump().Split('\n').First(l => l.Contains("Nisha")));

            Screen.Swipe("ListDetail", 2, "icon_alllogout.png");
            Assert.False(P(4).LoggedIn);
            Assert.DoesNotContain("icon_alllogout.png", Screen.Dump());
        }

        [Fact]
        public void FamilyCallAndWhatsAppSwipesOpenTheFamilyAndTheDevice()
        {
            Open(1, 2);
            // The call and WhatsApp swipes leave their URIs, holding person 4's phone number, in
            // the device lines. The family swipe opens ViewFamilyDetails, and Back returns to
            // AppUsers.
            Screen.Swipe("ListDetail", 1, "icon_call.png");
            Assert.Contains(Screen.RecentDeviceLines, l => l.Contains("tel:+919876500004"));
            Screen.Swipe("ListDetail", 1, "icon_whatsapp.png");
            Assert.Contains(Screen.RecentDeviceLines, l => l.Contains("whatsapp://send?phone=+919876500004"));
            Screen.Swipe("ListDetail", 1, "icon_family.png");
            Assert.Equal("ViewFamilyDetails", PageName);
            Assert.Contains("Priya Mahesh Shah", Screen.Dump());
            Screen.Back();
            Assert.Equal("AppUsers", PageName);
        }

        [Fact]
        public void LogInAsOpensTheDashboardAsThatUser()
        {
            Open(1, 2);
            // The first row offers no log-in-as swipe. The swipe on row 1 sets InitData.LoginID to
            // 4 and shows the dashboard under that user's name.
            Assert.DoesNotContain("icon_loginas.png", Screen.Dump().Split('\n').First(l => l.Contains("Ramesh")));
            Screen.Swipe("ListDetail", 1, "icon_loginas.png");
            CloseDialogs();
            Assert.Equal("DashBoard", PageName);
            Assert.Equal(4, InitData.LoginID);
            Assert.Contains("Mahesh Dinesh Shah", Screen.TextOf(Screen.Find("LoggedName")));
        }

        // ---------------------------------------------------------------- meetings

        /// <summary>Meeting 2 set 20 days ahead, so its agenda may be edited, and its row tapped.</summary>
        void OpenAFutureMeeting()
        {
            // The meeting starts at 17:00 twenty days from today and lasts two hours. Row 0 is
            // meeting 2, as the asserts on M(2) that follow confirm.
            M(2).StartDate = DateTime.Today.AddDays(20).AddHours(17);
            M(2).EndDate = M(2).StartDate.AddHours(2);
            Open(1, 1);
            Screen.Row("ListDetail", 0);
        }

        [Fact]
        public void AddingAMeetingChecksTheFormThenSavesIt()
        {
            Open(1, 1);
            Assert.Equal("2 Record(s)", Screen.TextOf(Screen.Find("RowCounts")));
            Screen.Tap("FloatingAction");
            // A new meeting cannot start before today.
            Assert.Equal(DateTime.Today, Screen.Find<DatePicker>("startdate").MinimumDate);
            // The first save is refused with one line per problem, each line preceded by a
            // newline, including the end time 17:00 being before the start time 18:00. The
            // expected text matches the dialog's wording exactly.
            Screen.Type("starttime", "18:00");
            Screen.Type("enddate", "17:00");
            Screen.Type("txtPlace", "Town Hall");
            Screen.Type("txtAgenda", "1234567890");
            Screen.Tap("BtnSave");
            Assert.Equal("\nSelect Meeting Type\nMismatch start time and end time\nMeeting Place requied....!\nMeeting Agenda requied....!", Screen.Dialog.Message);
            CloseDialogs();

            // On the second try, "20:30" typed into enddate sets the end time. With day five days
            // ahead, the meeting is stored from day+18h to day+20.5h as number 3, with type 3 for
            // Trustee Meeting and CreatedBy 1.
            var day = DateTime.Today.AddDays(5);
            Screen.Pick("PicMeetingType", "Trustee Meeting");
            Screen.Type("startdate", day.ToString("yyyy-MM-dd"));
            Screen.Type("enddate", "20:30");
            Screen.Type("txtPlace", "Town Hall, Ashram Road");
            Screen.Type("txtAgenda", "Trust deed renewal");
            Screen.Tap("BtnSave");
            Assert.Equal("Meeting saved, no. 3", Screen.Dialog.Message);
            Assert.Equal((3, day.AddHours(18), day.AddHours(20.5), "Trust deed renewal", 1), (M(3).Meetingtype, M(3).StartDate, M(3).EndDate, M(3).Agenda, M(3).CreatedBy));
            Assert.Equal("3 Record(s)", Screen.TextOf(Screen.Find("RowCounts")));
        }

        [Fact]
        public void AFutureMeetingIsEditedAndDeleted()
        {
            OpenAFutureMeeting();
            // The minutes stay read-only while the meeting lies ahead, but the agenda can be
            // edited and is saved as an update of number 2.
            Assert.True(Screen.Find<Editor>("txtMinutesInfo").IsReadOnly);
            Screen.Type("txtAgenda", "Annual general meeting and budget");
            Screen.Tap("BtnSave");
            Assert.Equal("Meeting updated, no. 2", Screen.Dialog.Message);
            Assert.Equal("Annual general meeting and budget", M(2).Agenda);
            CloseDialogs();

            // Deleting from the reopened row removes meeting 2 from Data and leaves one row.
            Screen.Row("ListDetail", 0);
            Screen.Tap("BtnDelete");
            Assert.DoesNotContain(Data.Meetings, m => m.MeetingId == 2);
            Assert.Equal(1, Screen.RowCount(List));
        }

        [Fact]
        public void WithoutTheServerAnEditedMeetingStaysOnItsForm()
        {
            // With the server down, both save and delete report the error, and the form stays open
            // with the typed agenda intact.
            OpenAFutureMeeting();
            ServerDown();
            Screen.Type("txtAgenda", "Annual general meeting and budget");
            Screen.Tap("BtnSave");
            AssertErrorSaid();
            Assert.True(Shown("AddEdit_Data"));
            Assert.Equal("Annual general meeting and budget", Screen.TextOf(Screen.Find("txtAgenda")));
            Screen.Tap("BtnDelete");
            AssertErrorSaid();
        }

        [Fact]
        public void AMeetingOfATypeNotListedOpensWithNoTypePicked()
        {
            // Removing meeting 2's type from the list means the form opens with no type picked
            // (-1) and no error.
            Data.MeetingTypes.RemoveAll(t => t.Meetingtype == M(2).Meetingtype);
            OpenAFutureMeeting();
            Assert.True(Shown("AddEdit_Data"));
            Assert.Equal(-1, Screen.Find<Picker>("PicMeetingType").SelectedIndex);
            Assert.Empty(Screen.Errors);
        }

        [Fact]
        public void MinutesOfAStartedMeetingCanBeWrittenAlsoAfterAddingOne()
        {
            // The meeting started yesterday at 10:00. Opening and closing the add form first
            // checks that the row still opens for editing afterwards, with the start date locked,
            // Delete hidden and the minutes writable.
            M(2).StartDate = DateTime.Today.AddDays(-1).AddHours(10);
            M(2).EndDate = M(2).StartDate.AddHours(2);
            Open(1, 1);
            Screen.Tap("FloatingAction");
            Screen.Tap("BtnClose");
            Screen.Row("ListDetail", 0);
            Assert.False(Screen.Find<View>("startdate").IsEnabled);
            Assert.False(Shown("BtnDelete"));
            Screen.Type("txtMinutesInfo", "Committee elected unopposed");
            Screen.Tap("BtnSave");
            Assert.Equal("Committee elected unopposed", M(2).MinutesInfo);
        }

        [Fact]
        public void APastMeetingShowsItsDetailsAndItsAttendance()
        {
            // Row 1 is the past meeting. Its present count reads 2, and tapping it lists the
            // attendees with their own count label.
            Open(1, 1);
            Screen.Row("ListDetail", 1);
            Assert.Equal("Committee Meeting", Screen.TextOf(Screen.Find("lblMeetingType")));
            Assert.Equal("08-Nov-2026 10:00 AM to 12:00 PM", Screen.TextOf(Screen.Find("lblmeetingdate")));
            Assert.Equal("Budget approved. Next general meeting fixed for January.", Screen.TextOf(Screen.Find("lblMinutesInfo")));
            Assert.Equal("2", Screen.TextOf(Screen.Find("lblPresent")));
            Screen.Tap("lblPresent");
            Assert.Equal("2 રેકોર્ડ", Screen.TextOf(Screen.Find("PresentCounts")));
            Assert.Contains("Mahesh Dinesh Shah | , | Sonpur | , | Mumbai", Screen.Dump());
        }

        [Fact]
        public void TheQrOfAMeetingCarriesItsIdAndIsShared()
        {
            Open(1, 1);
            // The QR value is "MeetingID:2", and the dump shows the PNG path that the barcode view
            // wrote under the device folder. Sharing leaves a device line that starts with "share"
            // and ends with ".png".
            Screen.Swipe("ListDetail", 0, "Show QRCode");
            var qr = Screen.Find<ZXingBarcodeImageView>("QRCode");
            Assert.Equal("MeetingID:2", qr.BarcodeValue);
            Assert.Contains("barcode \"MeetingID:2\" image " + Path.Combine(DeviceDir, "barcode-"), Screen.Dump());
            Assert.Equal("General Meeting", Screen.TextOf(Screen.Find("MeetingType")));
            Screen.Tap("BtnQRShare");
            Assert.Contains(Screen.RecentDeviceLines, l => l.StartsWith("share") && l.EndsWith(".png"));
            Assert.True(Shown("BTNBar"));
            Screen.Tap("BtnQRClose");
            Assert.False(Shown("SCR_ViewQR"));
        }

        [Fact]
        public void ScanningMembersProfileQrsMarksThemPresent()
        {
            // Each scan is a profile link holding the encrypted person id. The second scan of
            // person 4 is reported as already present, so Data ends with persons 4 and 6, in that
            // order.
            Open(1, 1);
            Screen.Swipe("ListDetail", 0, "Add Present");
            Scan("community://profile/" + InitData.Encrypt("04"));
            Assert.Equal("Mahesh Dinesh Shah added as present", Screen.Dialog.Message);
            CloseDialogs();
            Screen.Swipe("ListDetail", 0, "Add Present");
            Scan("community://profile/" + InitData.Encrypt("04"));
            Assert.Equal("Mahesh Dinesh Shah is already present", Screen.Dialog.Message);
            CloseDialogs();
            Screen.Swipe("ListDetail", 0, "Add Present");
            Scan("community://profile/" + InitData.Encrypt("06"));
            CloseDialogs();

            Screen.Swipe("ListDetail", 0, "Show Present");
            Assert.Equal("2 રેકોર્ડ", Screen.TextOf(Screen.Find("PresentCounts")));
            Assert.Equal(new[] { 4, 6 }, Data.MeetingPresents.Where(x => x.MeetingId == 2).Select(x => x.PersonId));
        }

        [Fact]
        public void ScanningAnythingButAProfileQrMarksNoOne()
        {
            Open(1, 1);
            Screen.Swipe("ListDetail", 0, "Add Present");
            // A meeting QR opens no dialog and plain text gets "Wrong QR Code". Neither one marks
            // anyone present.
            Scan("MeetingID:1");
            Assert.Null(Screen.Dialog);
            Screen.Swipe("ListDetail", 0, "Add Present");
            Scan("hello");
            Assert.Equal("Wrong QR Code", Screen.Dialog.Message);
            Assert.DoesNotContain(Data.MeetingPresents, x => x.MeetingId == 2);
        }

        [Fact]
        public void AMemberOnlyViewsMeetingsAndCities()
        {
            // Person 4, a member, sees no add button and no QR swipe, and tapping a row opens the
            // view panel instead of the edit form.
            Open(4, 1);
            Assert.False(Shown("FloatingAction"));
            Assert.DoesNotContain("Show QRCode", Screen.Dump());
            Screen.Row("ListDetail", 0);
            Assert.True(Shown("Cont_ViewData"));
            Assert.False(Shown("AddEdit_Data"));
            Screen.Menu(3);
            Assert.False(Shown("FloatingActionButton"));
        }

        // ---------------------------------------------------------------- cities

        [Fact]
        public void CitiesAreGroupedByCountryCodeWithCountsSearchedAndRefreshed()
        {
            // Each group header reads "-- +code (count) --". Adding a city with code 44 and
            // refreshing raises that header's count from 1 to 2.
            Open(1, 3);
            string dump = Screen.Dump();
            Assert.Contains("-- +91 (4) --", dump);
            Assert.Contains("-- +44 (1) --", dump);
            Assert.Contains("Ahmedabad, Gujarat | Families : 1  Persons : 3", dump);
            // "guj" matches the three cities whose state contains it.
            Screen.Type("SearchinListView", "guj");
            Assert.Equal("3 Record(s)", Screen.TextOf(Screen.Find("RowCounts")));
            Data.Cities.Add(new City { CityId = 9, CommunityId = 1, CityName = "Leicester", StateName = "England", CountryCode = "44" });
            Screen.Refresh("ListDetail");
            Assert.Contains("-- +44 (2) --", Screen.Dump());
            Assert.False(List.IsRefreshing);
        }

        [Fact]
        public void ACityIsAddedAndEditedOnItsFormAndTheListComesBack()
        {
            Open(1, 3);
            // The add icon pushes a second CityMst page, and saving returns to the page titled
            // Cities.
            Screen.Tap("icon_add.png");
            Assert.Equal(2, Screen.Visible.Navigation.NavigationStack.OfType<Views.CityMst>().Count());
            Screen.Type("cityname", "Surat");
            Screen.Type("statename", "Gujarat");
            Screen.Pick("country", "India");
            Assert.Equal("+91", Screen.TextOf(Screen.Find("LBLCountryCode")));
            Screen.Check("isResident");
            Screen.Tap("BtnSave");
            Assert.Equal("Cities", Screen.Visible.Title);
            var surat = Data.Cities.Single(c => c.CityName == "Surat");
            // The country code is stored without the plus sign, and picking India gives a mobile
            // digit count of 10. The Resident box was checked and Signup was left unchecked.
            Assert.Equal(("Gujarat", "91", 10, true, false), (surat.StateName, surat.CountryCode, surat.MobileDigit, surat.IsResident, surat.IsSignup));
            Assert.Contains("-- +91 (5) --", Screen.Dump());

            // Row 5 is the first row after the five +91 rows, which here is London. The city info
            // set through its dialog is saved with the rest of the form.
            Screen.Row("ListDetail", 5);
            Assert.Equal("London", Screen.TextOf(Screen.Find("cityname")));
            Screen.Tap("BtnCityInfo");
            Screen.Type("txtcityinfo", "Most members live in Harrow");
            Screen.Tap("BtnOkCityInfo");
            Screen.Check("isSignup");
            Screen.Tap("BtnSave");
            var london = Data.Cities.Single(c => c.CityId == 5);
            Assert.Equal(("Most members live in Harrow", false, "44"), (london.CityInfo, london.IsSignup, london.CountryCode));
            // Closing a row's form must leave just one CityMst page on the navigation stack.
            Screen.Row("ListDetail", 0);
            Screen.Tap("BtnClose");
            Assert.Single(Screen.Visible.Navigation.NavigationStack.OfType<Views.CityMst>());
        }

        [Fact]
        public void DeletingACityNeedsItsName()
        {
            // Surat is added as city 6, so it is row 4. With its name cleared, the delete is
            // refused with a device message, and after Wait(1) the City page and the record are
            // both still there.
            Data.Cities.Add(new City { CityId = 6, CommunityId = 1, CityName = "Surat", StateName = "Gujarat", CountryCode = "91" });
            Open(1, 3);
            Screen.Row("ListDetail", 4);
            Screen.Type("cityname", "");
            Screen.Tap("BtnDelete");
            Assert.Contains(Screen.RecentDeviceLines, l => l.Contains("Please enter the city name"));
            Screen.Wait(1);
            Assert.Equal("City", Screen.Visible.Title);
            Assert.NotNull(Data.Cities.FirstOrDefault(c => c.CityName == "Surat"));

            // Once the name is restored the delete goes through, the row is gone and the +91
            // header counts 4 again.
            Screen.Type("cityname", "Surat");
            Screen.Tap("BtnDelete");
            Assert.Null(Data.Cities.FirstOrDefault(c => c.CityName == "Surat"));
            Assert.DoesNotContain("Surat", Screen.Dump());
            Assert.Contains("-- +91 (4) --", Screen.Dump());
        }
    }
}
