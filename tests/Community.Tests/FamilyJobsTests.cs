/*
 * Exercises My Family (FamilyDetails), each test reaching it from the dashboard header as a given
 * person. Seed family 1 lists three members, and rows 0, 1 and 2 are persons 1, 2 and 3, the first
 * being the main member. The tests fill the add/edit form by field name, save, and compare the
 * Store behind Data with what the list dump shows. They cover validation rules, locks, photo,
 * mobile OTP, the home-location map, the swipe actions (Move, Set Main, Seperate, Add in Fair),
 * and the error path once the server is stopped.
 */
using System;
using System.IO;
using System.Linq;
using Community.Server;
using DeviceStandIn;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using ZaldeRex.Droid;

namespace Community.Tests
{
    /// <summary>My family (FamilyDetails): the list, add/edit/delete, photo, mobile OTP, home location, swipe actions, fair.</summary>
    public class FamilyJobsTests : AppTest
    {
        /// <summary>Signed in, no ad, the start-up dialogs closed, My Family opened from the dashboard header.</summary>
        void OpenMyFamily(int personId)
        {
            OpenDashboard(personId);
            Screen.Tap("LoggedName");
            Assert.Equal("FamilyDetails", PageName);
        }

        /// <summary>
        /// Finds any named element of the visible page by type.
        /// </summary>
        T Field<T>(string name) where T : class => Screen.Find<T>(name);

        /// <summary>
        /// Null when no alert is open, so Assert.Null and StartsWith both work on it.
        /// </summary>
        string Dialog() => Screen.Dialog?.Message;

        /// <summary>The add form filled with a new member of that relation, status and age (height and weight given).</summary>
        void FillNewMember(string midname, int relation, int status, int years)
        {
            // "+" opens the empty add form.
            Screen.Tap("+");
            Screen.Type("firstname", "Kiran");
            Screen.Type("midname", midname);
            Screen.Type("lastname", "Patel");
            Screen.Pick("PicRelation", relation);
            Screen.Type("maternalhome", "Kheda");
            // The birth date lies 3 days past the birthday, so the age is exactly the given years
            // whatever today is. It is typed in yyyy-MM-dd form.
            Screen.Type("PicDOB", DateTime.Today.AddYears(-years).AddDays(-3).ToString("yyyy-MM-dd"));
            Screen.Pick("PicMatStatus", status);
            // The birth-details block is shown only for some relation and status choices, and is
            // filled only when visible.
            if (Field<View>("BirthDetails").IsVisible)
            {
                Screen.Type("BirthPlace", "Ahmedabad");
                Screen.Type("height", "5.6");
                Screen.Type("weight", "61");
            }
        }

        [Fact]
        public void TileOneListsTheFamilyWithStripesCountAndPullToRefresh()
        {
            Data.Adverts.Clear();
            LaunchSignedIn(1);
            CloseDialogs();
            Screen.Row("CollectionView_Dashboard", 0);
            Assert.Equal("FamilyDetails", PageName);
            var dump = Screen.Dump();
            Assert.Contains("Ramesh Kumar Patel | image icon_education.png | B.Com | image icon_marriagestatus.png | Married", dump);
            Assert.Contains("Amit Ramesh Patel | image icon_education.png | M.Tech | image icon_marriagestatus.png | Unmarried | Maternal home | : Kheda | image icon_gender.png | Male | image icon_birthdate.png | 10-Apr-1997 | image icon_mobile.png | 9876500003", dump);
            // The count label starts with the member count, 3 for family 1.
            Assert.StartsWith("3 ", Field<Label>("RowCounts").Text);
            var colours = Screen.Rows(Field<ListView>("ListDetail")).Select(r => ((ViewCell)r.Cell).View.BackgroundColor).ToList();
            // Rows alternate grey, white, grey by position.
            Assert.Equal(new[] { Color.FromHex("#F2F2F2"), Color.FromHex("#FFFFFF"), Color.FromHex("#F2F2F2") }, colours);

            // Changing the Store and pulling to refresh shows the new education, so a refresh
            // reloads from the server.
            Data.GetPerson(2).Education = "M.A.";
            Screen.Refresh("ListDetail");
            Assert.Contains("Sita Ramesh Patel | image icon_education.png | M.A.", Screen.Dump());
        }

        [Fact]
        public void AddAMemberAfterAFailedCheckTurnsTheFieldRed()
        {
            OpenMyFamily(1);
            // Middle name "Am" and height 0. The name field turns red, while the dialog names
            // height and weight.
            FillNewMember("Am", 4, 1, 25);
            Screen.Type("height", "0");
            Screen.Tap("BtnSave");
            Assert.Equal(Color.Red, Field<Entry>("midname").BackgroundColor);
            Assert.Contains("(red)", Screen.Dump());
            Assert.StartsWith("Enter a valid height and weight", Dialog());
            CloseDialogs();

            Screen.Type("midname", "Rajesh");
            // A height with two dots is refused just like zero.
            Screen.Type("height", "5..6");
            Screen.Tap("BtnSave");
            Assert.StartsWith("Enter a valid height and weight", Dialog());
            CloseDialogs();
            Screen.Type("height", "5.6");
            // a phone set to Arabic (Saudi Arabia), whose calendar and month names differ
            InCulture("ar-SA", () => Screen.Tap("BtnSave"));
            // The save goes through, and the new member reaches the Store under family 1 with
            // relation 4 and the height kept as typed.
            Assert.Null(Screen.Dialog);
            var added = Data.Persons.Single(p => p.MemberName == "Kiran Rajesh Patel");
            Assert.Equal((1, 4, "5.6"), (added.FamilyId, added.RelationId, added.Height));
            Assert.Contains("Kiran Rajesh Patel", Screen.Dump());
            // The count goes from 3 to 4.
            Assert.StartsWith("4 ", Field<Label>("RowCounts").Text);
        }

        [Fact]
        public void EditThenDeleteAMember()
        {
            OpenMyFamily(1);
            // Row 2 is person 3, not the main member: relation editable and delete shown.
            Screen.Row("ListDetail", 2);
            Assert.Equal(("Amit", "Ramesh", "Patel"), (Field<Entry>("firstname").Text, Field<Entry>("midname").Text, Field<Entry>("lastname").Text));
            Assert.True(Field<Picker>("PicRelation").IsEnabled);
            Assert.True(Field<Button>("BtnDelete").IsVisible);
            Screen.Type("education", "M.Sc");
            Screen.Tap("BtnSave");
            // The edit is saved to person 3 and shows in the refreshed list.
            Assert.Equal("M.Sc", Data.GetPerson(3).Education);
            Assert.Contains("Amit Ramesh Patel | image icon_education.png | M.Sc", Screen.Dump());

            Screen.Row("ListDetail", 2);
            Screen.Tap("BtnDelete");
            Assert.Equal("Amit Ramesh Patel deleted", Dialog());
            CloseDialogs();
            // After delete the person is gone from the Store and from the list.
            Assert.Null(Data.GetPerson(3));
            Assert.DoesNotContain("Amit Ramesh Patel", Screen.Dump());
        }

        [Fact]
        public void AMemberWithoutACityOrAThirdNameOpensWithThoseFieldsEmpty()
        {
            Data.GetPerson(1).PerCityId = 1; // Rajpur, a native place: not among the cities of residence
            // With only two words the name fills the first two fields and leaves the last one
            // empty.
            Data.GetPerson(2).MemberName = "Sita Patel";
            OpenMyFamily(1);
            Screen.Row("ListDetail", 2);
            Screen.Tap("Close");
            Screen.Row("ListDetail", 1);
            Assert.Equal(("Sita", "Patel", ""), (Field<Entry>("firstname").Text, Field<Entry>("midname").Text, Field<Entry>("lastname").Text));
            Screen.Tap("Close");
            Screen.Row("ListDetail", 0);
            // SelectedIndex -1 means no city is picked, rather than a failure to open.
            Assert.Equal(-1, Field<Picker>("PicCity").SelectedIndex);
            Screen.Tap("Close");

            // a new member takes the first member's city: none
            Screen.Tap("+");
            Assert.True(Field<ContentView>("AddEdit_Data").IsVisible);
            Assert.Equal(-1, Field<Picker>("PicCity").SelectedIndex);
            Assert.Empty(Screen.Errors);
        }

        [Fact]
        public void TheMainMembersFormIsLockedWhereTheCodeSaysAndALockedMemberKeepsItsName()
        {
            // A delete lock on person 2 locks name and status and hides delete, and the checkbox
            // shows the lock.
            Data.GetPerson(2).DeleteLock = true;
            OpenMyFamily(1);
            // Row 0, the main member: relation locked, no delete, native-area block shown.
            Screen.Row("ListDetail", 0);
            Assert.False(Field<Picker>("PicRelation").IsEnabled);
            Assert.False(Field<Button>("BtnDelete").IsVisible);
            Assert.True(Field<StackLayout>("STK_NativeArea").IsVisible);
            Screen.Tap("Close");

            Screen.Row("ListDetail", 1);
            Assert.False(Field<Entry>("firstname").IsEnabled);
            Assert.False(Field<Picker>("PicMatStatus").IsEnabled);
            Assert.False(Field<Button>("BtnDelete").IsVisible);
            Assert.True(Field<CheckBox>("deletelock").IsChecked);
        }

        [Fact]
        public void APhotoFromTheCameraIsSavedAndDeletingItShowsTheDefaultIcon()
        {
            OpenMyFamily(1);
            // Person 4's photo bytes are written into the device folder as the picture the camera
            // returns. A saved photo must therefore equal person 4's.
            var png = Path.Combine(DeviceDir, "me.png");
            File.WriteAllBytes(png, Convert.FromBase64String(Data.GetPerson(4).PhotoImage));
            Handset.PhotoPath = png;
            Screen.Row("ListDetail", 1);
            Screen.Tap("myimg");
            Screen.Tap("Camera");
            Screen.Tap("BtnSave");
            Assert.Equal(Data.GetPerson(4).PhotoImage, Data.GetPerson(2).PhotoImage);

            Screen.Row("ListDetail", 1);
            Screen.Tap("myimg");
            Screen.Tap("btn_deletephoto");
            // Deleting clears the stored photo, puts back the default profile icon and hides the
            // delete button.
            Assert.Null(Data.GetPerson(2).PhotoImage);
            Assert.Contains("image icon_profile.png #myimg", Screen.Dump());
            Assert.False(Field<Button>("btn_deletephoto").IsVisible);
        }

        [Fact]
        public void TheMainMembersNewMobileNeedsTheOtpAndADuplicateIsCleared()
        {
            OpenMyFamily(1);
            Screen.Row("ListDetail", 0);
            // This number belongs to another person. The duplicate alert appears on typing, and
            // the field is emptied.
            Screen.Type("mobileno", "9876500004");
            Assert.Equal("Duplicate Mobile No.", Dialog());
            CloseDialogs();
            Assert.Equal("", Field<Entry>("mobileno").Text);

            Screen.Type("mobileno", "9876500099");
            // Typing a new number sends a code, which the Store records with its kind and number.
            var sent = Data.SentCodes.Last();
            Assert.Equal(("MOBILE", "9876500099"), (sent.Kind, sent.MobileNo));
            Screen.Tap("BtnSave");
            Assert.True(Field<ContentView>("Cont_OTP").IsVisible);
            // A guess chosen to differ from the code actually sent.
            Screen.Type("txtOTP", sent.Code == "1111" ? "2222" : "1111");
            Assert.Equal("Wrong OTP", Dialog());
            CloseDialogs();
            // The mobile number stays unchanged until the right code is entered.
            Assert.Equal("9876500001", Data.GetPerson(1).MobileNo);

            Screen.Type("txtOTP", sent.Code);
            // The right code closes the OTP panel and stores the new number.
            Assert.False(Field<ContentView>("Cont_OTP").IsVisible);
            Assert.Equal("9876500099", Data.GetPerson(1).MobileNo);
        }

        [Fact]
        public void TheHomeLocationMapShowsTheRowsPinAndATapSetsANewOne()
        {
            OpenMyFamily(1);
            Screen.Row("ListDetail", 0);
            Screen.Tap("Home location");
            var map = Field<Map>("myMaps");
            // The pin sits at the row's stored coordinates.
            Assert.Equal(new Position(23.0365, 72.5611), map.Pins.Single().Position);
            Screen.Tap("Close map");
            Screen.Tap("Close");

            Screen.Row("ListDetail", 2);
            // With no area there is nothing to locate, and the app opens location settings
            // instead.
            Screen.Type("perarea", "");
            Screen.Tap("Home location");
            Assert.Contains("open location settings", Screen.RecentDeviceLines);
            Screen.Type("perarea", "Navrangpura");
            Screen.Tap("Home location");
            // With an area, the pin moves to that area's position.
            Assert.Equal(new Position(23.0395, 72.56), map.Pins.Single().Position);
            // Sets a GPS fix, from which Current location fills the PIN code.
            MainActivity.Gps("23.0365 72.5611");
            Screen.Type("perpin", "");
            Screen.Tap("Current location");
            Assert.Equal("380009", Field<Entry>("perpin").Text);
            // Without the fix file a second tap keeps the PIN and records no error.
            File.Delete(Path.Combine(DeviceDir, "gps-fix.txt"));
            Screen.Tap("Current location");
            Assert.Equal("380009", Field<Entry>("perpin").Text);
            Assert.Empty(Screen.Errors);
            // A tap on the map sets the new pin and its coordinates label.
            Screen.Run(() => MainActivity.MapTap("myMaps 23.05 72.55"));
            Assert.Equal("Latitude: 23.05, Longitude: 72.55", Field<Label>("LBLLatiLong").Text);
            Screen.Tap("Satellite");
            Assert.Equal(MapType.Satellite, map.MapType);
            Screen.Tap("Hybrid");
            // Map type changes move neither the centre nor the tapped pin.
            Assert.Contains("(Map) #myMaps Hybrid centre 23.0365, 72.5611 pin 23.05, 72.55", Screen.Dump());
            Screen.Tap("Street");
            Assert.Equal(MapType.Street, map.MapType);
            Screen.Tap("Close map");
            Screen.Tap("BtnSave");
            // Saving stores the tapped coordinates on person 3.
            Assert.Equal((23.05, 72.55), (Data.GetPerson(3).Latitude, Data.GetPerson(3).Longitude));
        }

        [Fact]
        public void SwipeMoveSetMainAndSeparateChangeTheFamilies()
        {
            OpenMyFamily(1);
            // Picking native place 1 fills the new-family picker, whose entry the dump shows.
            Screen.Swipe("ListDetail", 1, "Move");
            Screen.Pick("PicNewNative", 1);
            Assert.Contains("pick #PicNewFamily: Mahesh Dinesh Shah", Screen.Dump());
            Screen.Tap("Move");
            Assert.Equal("Sita Ramesh Patel moved to the family of Mahesh Dinesh Shah", Dialog());
            CloseDialogs();
            // Person 2 now belongs to family 2.
            Assert.Equal(2, Data.GetPerson(2).FamilyId);

            // With person 2 moved out, row 1 is person 3. Set Main makes them main and lists them
            // first.
            Screen.Swipe("ListDetail", 1, "Set Main");
            Assert.True(Data.GetPerson(3).IsMain);
            Assert.Contains("[0] image icon_profile.png | Amit Ramesh Patel", Screen.Dump());

            // Row 1 is now person 1, who is split off into a new family, so family 1 keeps only
            // person 3.
            Screen.Swipe("ListDetail", 1, "Seperate");
            Assert.StartsWith("Ramesh Kumar Patel separated into new family no. ", Dialog());
            CloseDialogs();
            Assert.NotEqual(1, Data.GetPerson(1).FamilyId);
            Assert.Equal(new[] { "Amit Ramesh Patel" }, Data.Members(1).Select(p => p.MemberName));
            Assert.Single(Field<ListView>("ListDetail").ItemsSource.Cast<object>());
        }

        [Fact]
        public void WithoutTheServerEachActionSaysSoAndLeavesThePageFree()
        {
            OpenMyFamily(1);
            // After this every call fails. Each action must show the error and clear the busy
            // overlay before the next one runs.
            ServerDown();
            Screen.Swipe("ListDetail", 2, "Set Main");
            AssertErrorSaid();
            Screen.Swipe("ListDetail", 1, "Seperate");
            AssertErrorSaid();
            Screen.Swipe("ListDetail", 1, "Move");
            Screen.Tap("Move");
            AssertErrorSaid();
            Screen.Swipe("ListDetail", 2, "Add in Fair");
            Screen.Tap("Register");
            AssertErrorSaid();
            Screen.Row("ListDetail", 2);
            Screen.Tap("BtnDelete");
            AssertErrorSaid();

            // opened anew, the page has no lookups to work with
            Screen.Back();
            Screen.Tap("LoggedName");
            AssertErrorSaid();
        }

        [Fact]
        public void AddInFairRegistersTheMemberWithHeightAndWeight()
        {
            OpenMyFamily(1);
            Screen.Swipe("ListDetail", 2, "Add in Fair");
            // Person 3's height and weight are shown on the fair form.
            Assert.Equal(("5.10", "70"), (Field<Label>("lblheight").Text, Field<Label>("lblweight").Text));
            Screen.Tap("Register");
            Assert.Equal("Add Successfully...", Dialog());
            var reg = Data.FairRegistrations.Single(r => r.PersonId == 3);
            // Fair 1, registered by the signed-in person 1.
            Assert.Equal((1, 1), (reg.FairId, reg.RegisterBy));
            Assert.False(Field<ContentView>("AddInMatrimonialFair").IsVisible);
        }

        [Fact]
        public void AddingNeedsTheFirstMembersMaternalHome()
        {
            // Person 1 is the first member, and an empty maternal home blocks adding anyone.
            Data.GetPerson(1).MaternalHome = "";
            OpenMyFamily(1);
            Screen.Tap("+");
            Assert.Equal("Please fill in the maternal home of the first member first", Dialog());
            // The form stays closed; only the alert shows.
            Assert.False(Field<ContentView>("AddEdit_Data").IsVisible);
        }

        [Theory]
        [InlineData(1, 1, 0, 10, "The birth date does not fit the relation")]
        [InlineData(1, 0, 0, 30, "You select Wrong Relation")]
        [InlineData(1, 6, 0, 30, "Enter the in-law native and husband's name (3 letters or more)")]
        [InlineData(1, 12, 1, 30, "The birth date does not fit the relation")]
        [InlineData(4, 4, 0, 30, "A photo is required")]
        public void AddRulesByRelationStatusAndUserRefuseTheSave(int personId, int relation, int status, int years, string error)
        {
            // The last case signs in as person 4, where the save asks for a photo.
            OpenMyFamily(personId);
            int before = Data.Persons.Count;
            FillNewMember("Rajesh", relation, status, years);
            Screen.Tap("BtnSave");
            Assert.Contains(error, Dialog());
            // An unchanged count shows that nothing was saved.
            Assert.Equal(before, Data.Persons.Count);
        }
    }
}
