/*
 * Drives the app from its dashboard through the Screen harness against the in-process server. The
 * harness covers the tiles, QR scanning, the start-up prompts (alerts, pending relations,
 * matrimonial fair, events, mass weddings, store version), the timed advert and the toolbar. Each
 * test first seeds the server's Store through Data, then launches, acts through Screen, and checks
 * both the page shown and what the Store now holds. Alerts, adverts and the static
 * InitData.UpdateRequired are reset per test, so a start-up prompt appears only when a test adds
 * its data. Until polls while HTTP answers arrive, because several steps finish asynchronously
 * after the tap or scan that starts them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Community.Server;
using Community.Views;
using DeviceStandIn;
using Phone;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Community.Tests
{
    public class DashboardJobsTests : AppTest
    {
        /// <summary>
        /// Tiles are listed in id order 1 to 20, as the first test asserts, so a tile with id n is
        /// row n - 1 in this collection.
        /// </summary>
        const string Tiles = "CollectionView_Dashboard";

        /// <summary>
        /// Runs after the AppTest constructor, so Data already points at this test's freshly seeded
        /// server.
        /// </summary>
        public DashboardJobsTests()
        {
            // UpdateRequired is static and would otherwise carry over from an earlier test; the
            // version tests also clear it in finally.
            InitData.UpdateRequired = 0;
            Data.Alerts.Clear();
            Data.Adverts.Clear();
        }

        /// <summary>Lets the app's HTTP answers arrive until the condition holds (a loaded machine answers late).</summary>
        static void Until(Func<bool> done)
        {
            // At most 50 rounds of 100 ms, about five seconds. The loop ends quietly on timeout,
            // and the caller's following assert then fails with the real difference.
            for (int i = 0; i < 50 && !done(); i++)
            {
                // Drain after each pause lets work queued for the UI run before the condition is
                // checked again.
                Thread.Sleep(100);
                Screen.Drain();
            }
        }

        /// <summary>The camera sees the code in that many frames before the app handles the first.</summary>
        void Scan(string code, int frames = 1)
        {
            // Row 5 is tile 6, which opens the scanner page.
            Screen.Row(Tiles, 5);
            Assert.Equal("ZXingScannerPage", PageName);
            // All frames are delivered inside one Run call. With frames = 2, the second reaches
            // the app before it has handled the first, which is how the meeting test checks that
            // attendance is recorded once.
            Screen.Run(() =>
            {
                for (int i = 0; i < frames; i++)
                {
                    ZaldeRex.Droid.MainActivity.Scan(code);
                }
            });
        }

        // ---------------------------------------------------------------- dashboard and tiles

        [Fact]
        public void DashboardShowsTheSessionAndTilesAndTheHeaderOpensMyFamily()
        {
            // Person 1's dashboard: the header dump shows name, native place, mobile and
            // community.
            OpenDashboard(1);
            var dump = Screen.Dump();
            Assert.Contains("Ramesh Kumar Patel ( Native place : Rajpur )", dump);
            Assert.Contains("Mobile No. +919876500001", dump);
            Assert.Contains("Sample Community, SC", dump);
            Assert.Contains("image icon_family.png | My Family", dump);
            Assert.Equal("Community", Screen.Visible.Title);
            var tiles = Screen.Items(Screen.Find<CollectionView>(Tiles)).Cast<Models.ModelDashboard>().ToList();
            // Ids 1 to 20 in order; the other tests rely on this when they use id - 1 as a row
            // index.
            Assert.Equal(Enumerable.Range(1, 20), tiles.Select(t => t.id));
            Assert.Equal(Color.FromHex("#FFCDD2"), tiles[0].BackGrdClr);
            // The Donation toolbar item appears only once the community has GetDonation set, as
            // the toolbar test does.
            Assert.DoesNotContain("Donation", Screen.ToolbarItems.Select(t => t.Text));

            Screen.Tap("LoggedName");
            Assert.Equal("FamilyDetails", PageName);
        }

        [Fact]
        public void EveryPlainTileOpensItsPageWithTheTileTitle()
        {
            OpenDashboard(1);
            // Tile ids mapped to the page type each opens. Ids 6, 15 and 17 are absent because
            // they open the scanner, the share sheet and a device link, which the tests further
            // down cover.
            var pages = new[] { (1, "FamilyDetails"), (2, "FamilyBook"), (3, "Business"), (4, "MatriMonialList"), (5, "ListFavorites"),
                (7, "Messages"), (8, "Jobs"), (9, "Recipe"), (10, "ShoppingDashboard"), (11, "BloodDonnerGroup"), (12, "StoryBoard"),
                (13, "MyReview"), (14, "Committee"), (16, "Traditional"), (18, "ChangeCommunity"), (19, "NewCommittee"), (20, "Troubleshooting") };
            foreach (var (id, page) in pages)
            {
                // Tile id to row index: tile 1 is row 0.
                Screen.Row(Tiles, id - 1);
                // Dialogs are closed after opening and again after going back, so an alert a page
                // raises cannot hide the next step.
                CloseDialogs();
                Assert.Equal(page, PageName);
                // Tiles 1 and 12 are left out of the title check; every other page must carry the
                // tile's title from the server.
                if (id > 1 && id != 12)
                {
                    Assert.Equal(Data.Dashboard[id - 1].Title, Screen.Visible.Title);
                }
                Screen.Back();
                CloseDialogs();
                Assert.Equal("DashBoard", PageName);
            }
        }

        [Theory]
        [InlineData(8)]
        [InlineData(9)]
        public void JobsAndRecipesNeedFullFamilyDetails(int tile)
        {
            // A Longitude of 0 on person 4 makes the family details count as incomplete. Tiles 8
            // and 9 then refuse with an alert and stay on the dashboard.
            Data.Persons.First(p => p.PersonId == 4).Longitude = 0;
            OpenDashboard(4);
            Screen.Row(Tiles, tile - 1);
            Assert.Equal("Please complete your family details first", Screen.Dialog?.Message);
            CloseDialogs();
            Assert.Equal("DashBoard", PageName);
        }

        [Fact]
        public void ATileOutsideOneToTwentyIsUnderDevelopment()
        {
            // A 21st tile appears at row 20. Any id past 20 gets the "Oh" under-development alert.
            Data.Dashboard.Add(new DashboardTile { Id = 21, Title = "Library", Icon = "icon_info.png" });
            OpenDashboard(1);
            Screen.Row(Tiles, 20);
            Assert.Equal("Oh", Screen.Dialog?.Title);
            Assert.Contains("under development", Screen.Dialog.Message);
        }

        [Fact]
        public void YouTubeTileOpensTheCommunityLinkOnTheDevice()
        {
            OpenDashboard(1);
            // Row 16 is tile 17; the link is opened on the device and shows up as a device line.
            Screen.Row(Tiles, 16);
            Until(() => Screen.RecentDeviceLines.Any());
            Assert.Contains("open https://www.youtube.com/@samplecommunity", Screen.RecentDeviceLines);
        }

        [Fact]
        public void ShareAppSendsTheFilledMessageToTheShareSheet()
        {
            OpenDashboard(4);
            // Row 14 is tile 15. The share text ends with the signed-in person's name and mobile,
            // here person 4.
            Screen.Row(Tiles, 14);
            Until(() => Screen.RecentDeviceLines.Any());
            Assert.Equal("share: Join Sample Community, our community app: https://play.google.com/store/apps/details?id=com.community.app\n"
                + "Invited by Mahesh Dinesh Shah (+919876500004)", Screen.RecentDeviceLines.Single());
        }

        // ---------------------------------------------------------------- QR scan

        [Theory]
        [InlineData("community://profile/U1s", "Mahesh Dinesh Shah")]
        [InlineData("ProfileID:6", "Suresh Naran Mehta")]
        public void ScanningAProfileCodeOpensThatPerson(string code, string name)
        {
            // Both code forms, a profile link and a "ProfileID:" prefix, must end on the same
            // person page.
            OpenDashboard(1);
            Scan(code);
            // The person page loads its details after navigation, so the wait is for both the page
            // and the name.
            Until(() => PageName == "PersonDetails" && Screen.Dump().Contains(name));
            Assert.Equal("PersonDetails", PageName);
            Assert.Contains(name, Screen.Dump());
        }

        [Fact]
        public void AGalleryImageOfMyQRCodeOpensThatPerson()
        {
            OpenDashboard(1);
            // Renders the QR page for person 6 and takes the image file it produced. That file
            // becomes the photo the handset hands back, so the gallery pick decodes a code made by
            // the app itself.
            Screen.Run(() => Handset.PhotoPath = ((FileImageSource)new MyQR(6, "Suresh Naran Mehta", "Rajpur").FindByName<ZXingBarcodeImageView>("MyQRCode").Source).File);
            Screen.Row(Tiles, 5);
            Screen.Tap("icon_toolbar_gallery.png");
            Until(() => PageName == "PersonDetails" && Screen.Dump().Contains("Suresh Naran Mehta"));
            Assert.Contains("Suresh Naran Mehta", Screen.Dump());
        }

        [Fact]
        public void ScanningAMeetingCodeRecordsAttendanceOnce()
        {
            // The meeting started 30 minutes ago and ends in an hour, so the scan falls inside it.
            Data.Meetings.Add(new Meeting { MeetingId = 3, CommunityId = 1, Meetingtype = 1, StartDate = DateTime.Now.AddMinutes(-30), EndDate = DateTime.Now.AddHours(1), Place = "Hall" });
            OpenDashboard(1);
            // Two frames of the same code must still produce a single attendance record.
            Scan("MeetingID:3", frames: 2);
            Until(() => Screen.Dialog != null);
            Assert.Equal("Ramesh Kumar Patel added as present", Screen.Dialog?.Message);
            Assert.Contains(Data.MeetingPresents, x => x.MeetingId == 3 && x.PersonId == 1);
            CloseDialogs();
            Assert.Null(Screen.Dialog);
            Assert.Equal("DashBoard", PageName);
            Assert.Empty(Screen.Errors);

            // A second scan after closing finds the record and reports it rather than adding one.
            Scan("MeetingID:3");
            Until(() => Screen.Dialog != null);
            Assert.Equal("Ramesh Kumar Patel is already present", Screen.Dialog?.Message);
            // Still exactly one presence for meeting 3 after both scans.
            Assert.Single(Data.MeetingPresents, x => x.MeetingId == 3);
        }

        [Fact]
        public void ScanningAnEventCodeShowsTheDishesLeft()
        {
            // Family 1 registered 3 guests. Scanning marks one present, so the sum of Presents
            // becomes 1 and 3 - 1 = 2 dishes are left.
            Data.EventPresents.Add(new EventPresent { PresentId = 1, EventId = 1, FamilyId = 1, NoOfPax = 3 });
            OpenDashboard(1);
            Scan("EventID:1");
            Until(() => Screen.Find<ContentView>("SCR_Presented").IsVisible);
            Assert.Contains("Now you have 2 dishes left", Screen.Dump());
            Assert.Equal(1, Data.EventPresents.Sum(x => x.Presents));
            // Closing the panel removes the count from the page.
            Screen.Tap("BtnClosePax");
            Assert.DoesNotContain("dishes left", Screen.Dump());
        }

        [Fact]
        public void TextWithoutAColonIsAWrongQRCodeAndCloseDoesNothing()
        {
            OpenDashboard(1);
            // A code without a colon has no prefix to dispatch on and gets the Wrong QR Code
            // alert.
            Scan("hello");
            Until(() => Screen.Dialog != null);
            Assert.Equal("Wrong QR Code", Screen.Dialog?.Message);
            CloseDialogs();

            // Reopening the scanner and closing it returns to the dashboard without any alert.
            Screen.Row(Tiles, 5);
            Screen.Tap("icon_toolbar_close.png");
            Assert.Equal("DashBoard", PageName);
            Assert.Null(Screen.Dialog);
        }

        // ---------------------------------------------------------------- start-up items

        [Fact]
        public void PendingRelationsOpenTheirPageAfterTheAlert()
        {
            // The community alert is shown first, and the pending-relation page opens only after
            // it is answered.
            Data.Alerts.Add(new Alert { AlertId = 2, CommunityId = 1, Text = "Meeting on Sunday" });
            Data.PendingRelations.Add(new PendingRelation { Id = 1, FamilyId = 1, MemberName = "Kiran", Relation = "Brother" });
            LaunchSignedIn(1);
            Assert.Equal("Meeting on Sunday", Screen.Dialog?.Message);
            Screen.Answer("Ok");
            Assert.Equal("PendingRelationRequest", PageName);
            Assert.Contains("Kiran", Screen.Dump());
            Screen.Tap("Continue");
            Assert.Equal("DashBoard", PageName);
        }

        [Fact]
        public void AnOpenMatrimonialFairRegistersTheMember()
        {
            // Person 3's seed data has an open matrimonial fair, announced with its venue at
            // start-up.
            LaunchSignedIn(3);
            Assert.Contains("Community Hall, Ahmedabad", Screen.Dialog?.Message);
            Screen.Answer("Next");
            Assert.Equal("MatrimonialFairPresent", PageName);
            Screen.Tap("Register");
            Until(() => Screen.Dialog != null);
            Assert.Equal("Add Successfully...", Screen.Dialog?.Message);
            // RegisterBy equals PersonId because person 3 registered themselves.
            Assert.Contains(Data.FairRegistrations, x => x.FairId == 1 && x.PersonId == 3 && x.RegisterBy == 3);
        }

        /// <summary>
        /// The merchant id makes online payment possible. The event lies 10 days ahead with the
        /// given price per guest, and the event panel appears on its own after launch.
        /// </summary>
        void OpenEvent(double amount)
        {
            Data.Communities[0].MerchantId = "MID1";
            Data.Events.Add(new Event { EventId = 2, CommunityId = 1, EventName = "Navratri Dinner", EventDate = DateTime.Today.AddDays(10), AmountPerPax = amount, Notes = "After garba" });
            LaunchSignedIn(1);
            Until(() => Screen.Find<ContentView>("centerview").IsVisible);
            Assert.Contains("After garba", Screen.Dump());
        }

        [Fact]
        public void EventGuestsOverTheFamilyTurnRedAndPayingOnlineIsUnpaid()
        {
            OpenEvent(150);
            // A lone "." is no number: the field turns red and no exception is recorded.
            Screen.Type("noofpax", ".");
            Screen.Tap("EventSubmit");
            Assert.Equal(Color.Red, Screen.Find<Entry>("noofpax").BackgroundColor);
            Assert.Empty(Screen.Errors);
            // Family 1 has three members, so 5 guests is over the family and is refused without a
            // dialog.
            Screen.Type("noofpax", "5");
            Screen.Tap("EventSubmit");
            Assert.Equal(Color.Red, Screen.Find<Entry>("noofpax").BackgroundColor);
            Assert.Null(Screen.Dialog);

            Screen.Type("noofpax", "2");
            // The total is guests times price: 2 × 150 = 300.00.
            Assert.Contains("300.00", Screen.Dump());
            Screen.Tap("EventSubmit");
            Assert.Equal("Do you want to Pay Online", Screen.Dialog?.Message);
            Screen.Answer("Yes");
            Assert.Equal("PaymentPaytm", PageName);
            // The payment page reports the order as unpaid, and the event presence is not recorded
            // (checked below).
            Assert.Equal("Payment of 300 for order 1-2-2 is unpaid", Screen.Dialog?.Message);
            Screen.Answer("Ok");
            Assert.Equal("DashBoard", PageName);
            Assert.Empty(Data.EventPresents);
        }

        [Theory]
        [InlineData(150)]
        [InlineData(0)]
        public void EventGuestsWithoutOnlinePaymentAreRecorded(double amount)
        {
            OpenEvent(amount);
            Screen.Type("noofpax", "3");
            Screen.Tap("EventSubmit");
            // With a price of 0 there is no online-payment question to answer.
            if (amount > 0)
            {
                Screen.Answer("No");
            }
            Until(() => Screen.Dialog != null);
            Assert.Equal("Registered 3 person(s) for Navratri Dinner", Screen.Dialog?.Message);
            // UpdateBy is the signed-in person, 1.
            Assert.Contains(Data.EventPresents, x => x.EventId == 2 && x.FamilyId == 1 && x.NoOfPax == 3 && x.UpdateBy == 1);
        }

        [Fact]
        public void EventGuestsNotRecordedForWantOfTheServerCanBeSentAgain()
        {
            OpenEvent(0);
            // Stopped after the event panel has loaded, so only the submission fails.
            ServerDown();
            Screen.Type("noofpax", "3");
            Screen.Tap("EventSubmit");
            Until(() => Screen.Dialog != null);
            AssertErrorSaid();
            // The panel stays open and the submit button enabled, so the same guests can be sent
            // again.
            Assert.True(Screen.Find<ContentView>("centerview").IsVisible);
            Assert.True(Screen.Find<Button>("EventSubmit").IsEnabled);
        }

        [Theory]
        [InlineData("Yes", true)]
        [InlineData("No", false)]
        public void MassWeddingAnswersAreRecorded(string answer, bool confirmed)
        {
            // The wedding is for person 3, and person 1 is asked at start-up.
            Data.MassWeddings.Add(new MassWedding { WeddingId = 1, PersonId = 3, WeddingDate = DateTime.Today.AddDays(60), Details = "Mass wedding in May", Msg = "Will Amit take part?" });
            LaunchSignedIn(1);
            Assert.Contains("Will Amit take part?", Screen.Dialog?.Message);
            Screen.Answer(answer);
            // The answer is posted asynchronously, so the wait is for the Store to show it.
            Until(() => Data.MassWeddings[0].Confirmed != null);
            Assert.Equal(confirmed, Data.MassWeddings[0].Confirmed);
            // ConfirmBy is the person who answered, not the one marrying.
            Assert.Equal(1, Data.MassWeddings[0].ConfirmBy);
        }

        [Fact]
        public void ANewerStoreVersionPromptsWithThatVersion()
        {
            try
            {
                // A store version that only prompts: "No" continues to the dashboard.
                Data.Theme.Ver_Android = "1.05";
                LaunchSignedIn(1);
                Assert.Equal("New Version 1.05 is available on Store\nDo you update it", Screen.Dialog?.Message);
                Screen.Answer("No");
                Assert.Equal("DashBoard", PageName);
            }
            finally
            {
                // Cleared even when an assert fails, so the next test starts without a required
                // update.
                InitData.UpdateRequired = 0;
            }
        }

        [Fact]
        public void AFarNewerStoreVersionRequiresTheUpdate()
        {
            try
            {
                // A store version far enough ahead that the UpdateAppsRequired page replaces the
                // optional prompt.
                Data.Theme.Ver_Android = "1.2";
                LaunchSignedIn(1);
                Assert.Null(Screen.Dialog);
                Assert.Equal("UpdateAppsRequired", PageName);
                Assert.Contains("New Version 1.2 is required", Screen.Dump());
                Screen.Tap("Update");
                // Update opens the store page on the device.
                Assert.Contains("open https://play.google.com/store/apps/details?id=com.community.app", Screen.RecentDeviceLines);
            }
            finally
            {
                InitData.UpdateRequired = 0;
            }
        }

        [Fact]
        public void APhoneWritingDecimalsWithACommaReadsTheVersionsAlike()
        {
            try
            {
                Data.Theme.Ver_Android = "1.05";
                // Under fr-FR the same version is still read, and the theme colour still loads.
                // Only the number shown in the message uses the culture's comma.
                InCulture("fr-FR", () => LaunchSignedIn(1));
                Assert.Equal(Color.FromHex("#1565C0"), Application.Current.Resources["NavigationPrimary"]);
                Assert.Equal("New Version 1,05 is available on Store\nDo you update it", Screen.Dialog?.Message);
            }
            finally
            {
                InitData.UpdateRequired = 0;
            }
        }

        // ---------------------------------------------------------------- ads, help, notifications, donation

        [Fact]
        public void TheDashboardAdvertClosesItselfAfterItsSeconds()
        {
            // An advert for the dashboard that stays 3 seconds.
            Data.Adverts.Add(new Advert { AdvtId = 2, CommunityId = 1, AdvtImage = Data.Files["splash/splash.png"], Seconds = 3, Dashboard = true });
            LaunchSignedIn(1);
            Assert.Equal("AdvertismentViewV2", PageName);
            // After 2 of the 3 seconds the advert is still shown; one more second closes it.
            Screen.Wait(2);
            Assert.Equal("AdvertismentViewV2", PageName);
            Screen.Wait(1);
            Assert.Equal("DashBoard", PageName);
        }

        [Fact]
        public void ToolbarOpensHelpNotificationsAndDonation()
        {
            // This turns on the Donation toolbar item that the first test finds missing.
            Data.Communities[0].GetDonation = true;
            OpenDashboard(4);
            Screen.Tap("icon_info.png");
            Assert.Equal("OpenWebView", PageName);
            // The help page address is built from the server address with a language query.
            Assert.Contains(Api + "help/?language=", Screen.Dump());
            Screen.Back();
            Screen.Tap("icon_notification_bw.png");
            Assert.Equal("ListNotifications", PageName);
            Screen.Back();
            Screen.Tap("Donation");
            Assert.Equal("Donation", PageName);
        }
    }
}
