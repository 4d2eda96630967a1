/*
 * Drives the story board and matrimonial screens through `Screen`, with `Data` acting as the
 * server's store and `Handset` as the device, then checks both the screen and the stored data. The
 * story tests cover the feed and its refresh, images and links, a pushed story, adding (with
 * photos, when the server is down, and for a YouTube link), editing, deleting and the add button.
 * The matrimonial tests cover area and text filtering, opening a profile, which logs a view,
 * server failure, empty results, a member with no one to search for, and the advert page. Several
 * tests change `Data` before a screen loads so that the screen picks up the change.
 */
using System;
using System.IO;
using System.Linq;
using Community.Server;
using DeviceStandIn;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace Community.Tests
{
    public class StoryMatrimonialJobsTests : AppTest
    {
        /// <summary>
        /// Opens the dashboard as the given person, then taps the tile whose shown text is `tile`.
        /// </summary>
        void Open(int personId, string tile)
        {
            OpenDashboard(personId);
            Screen.Tap(tile);
        }

        /// <summary>
        /// Looked up again on every read; both the story board and the matrimonial list name their
        /// list `ListDetail`, so this one property serves both screens.
        /// </summary>
        ListView Feed => Screen.Find<ListView>("ListDetail");

        /// <summary>
        /// Writes the image bytes that `Data.Files` holds for the seeded story photo into a new
        /// file under `DeviceDir`, then returns its full path for `Handset.PhotoPath`; different
        /// names give different files, so two picks in a row are two photos.
        /// </summary>
        string Photo(string name)
        {
            string path = Path.Combine(DeviceDir, name);
            File.WriteAllBytes(path, Convert.FromBase64String(Data.Files["storydata/4_2_1.png"]));
            return path;
        }

        [Fact]
        public void FeedShowsStoriesRefreshesAndOpensImagesAndLinks()
        {
            Open(1, "Story Board");
            Assert.Equal("StoryBoard", PageName);
            Assert.Equal(2, Screen.RowCount(Feed));
            string dump = Screen.Dump();
            Assert.Contains("Mahesh Dinesh Shah | Sample Community, SC", dump);
            Assert.Contains("01-Dec-2026 08:00 PM | Photos from the Diwali dinner in Mumbai", dump);

            // These stories go into `Data` directly, so the feed shows them only after the
            // refresh; the 2 seeded rows plus 2 added make the 4 checked below.
            Data.Stories.Add(new Story { StoryId = 3, CommunityId = 1, StoryBy = 4, StoryDate = DateTime.Now, StoryDescription = "https://youtu.be/abc123" });
            Data.Stories.Add(new Story { StoryId = 4, CommunityId = 1, StoryBy = 4, StoryDate = DateTime.Now.AddMinutes(-1), StoryDescription = "https://community.example/news" });
            Screen.Refresh("ListDetail");
            Assert.Equal(4, Screen.RowCount(Feed));
            // A refresh that stayed spinning would leave `IsRefreshing` true, so this checks that
            // the refresh has finished.
            Assert.False(Feed.IsRefreshing);

            // The image is tapped by its URL; the full-size overlay must show that same URL, and
            // the close icon must hide the overlay again.
            Screen.Tap(Api + "storydata/4_2_1.png");
            Assert.True(Screen.Find<View>("View_Image").IsVisible);
            Assert.Equal(Api + "storydata/4_2_1.png", Screen.TextOf(Screen.Find("fullimage")));
            Screen.Tap("overlay_close_img");
            Assert.False(Screen.Find<View>("View_Image").IsVisible);

            // A YouTube link goes to the handset, checked through its log, while any other link
            // opens the in-app `OpenWebView` page.
            Screen.Tap("https://youtu.be/abc123");
            Assert.Contains(Handset.Log, l => l.Contains("https://youtu.be/abc123"));
            Screen.Tap("https://community.example/news");
            Assert.Equal("OpenWebView", PageName);
            Assert.Contains("https://community.example/news", Screen.Dump());
        }

        [Fact]
        public void APushedStoryIdOpensThatStoryAlone()
        {
            // Adverts are cleared so that no advert page sits between launch and the pushed story.
            Data.Adverts.Clear();
            LaunchSignedIn(1);
            CloseDialogs();
            // The push is run through `Screen.Run`, and `Drain` comes before the asserts so that
            // the push's effects are in place when they are checked.
            Screen.Run(() => ZaldeRex.Droid.MainActivity.Push("STORYID:1"));
            Screen.Drain();
            Assert.Equal("StoryBoard", PageName);
            // Only the pushed story is listed, not the whole feed.
            Assert.Equal(1, Screen.RowCount(Feed));
            Assert.Contains("Congratulations to all our students", Screen.Dump());
        }

        [Fact]
        public void AddingAStoryWithAPhotoPutsItOnTheServerAndInTheFeed()
        {
            Open(1, "Story Board");
            Screen.Tap("icon_add.png");
            // The form opens with the user's own area and that area's groups already chosen.
            Assert.Equal("North Zone", Screen.TextOf(Screen.Find("PicCommunityArea")));
            Assert.Equal("North Group A, North Group B", Screen.TextOf(Screen.Find("PicCommunityGroup")));

            // unticking the only area keeps it: the picker allows no empty choice
            Screen.Tap("PicCommunityArea");
            Screen.Answer("[x] North Zone");
            Assert.Contains("[x] North Zone", Screen.Dialog.Buttons);
            Screen.Answer("[ ] South Zone");
            Screen.Answer("Done");
            // Ticking South Zone adds its group to the group list, alongside the North Zone
            // groups.
            Assert.Equal("North Group A, North Group B, South Group A", Screen.TextOf(Screen.Find("PicCommunityGroup")));

            // Each gallery tap takes whatever path is set at that moment, so `PhotoPath` is set
            // again before the second pick; that yields the 2 media items checked below.
            Handset.PhotoPath = Photo("a.png");
            Screen.Tap("icongallery");
            Handset.PhotoPath = Photo("b.png");
            Screen.Tap("icongallery");
            Screen.Type("txtStoryDescription", "Picnic photos");
            Screen.Tap("Save");

            var story = Data.Stories.Single(s => s.StoryDescription == "Picnic photos");
            Assert.Equal(1, story.StoryBy);
            Assert.Equal("North Zone, South Zone", story.CommunityArea);
            Assert.Equal("North Group A, North Group B, South Group A", story.CommunityAreaGroup);
            Assert.Equal(2, story.Media.Count);
            // Every media item must have been uploaded under the `storydata/` prefix.
            Assert.All(story.Media, m => Assert.True(Data.Files.ContainsKey("storydata/" + m.MediaName)));
            Assert.False(Screen.Find<View>("AddEdit_Data").IsVisible);
            // 2 seeded stories plus the new one.
            Assert.Equal(3, Screen.RowCount(Feed));
            Assert.Contains("carousel: 2 items | [0] > image " + Api + "storydata/" + story.Media[0].MediaName, Screen.Dump());
        }

        [Fact]
        public void WithoutTheServerAStoryStaysOnItsForm()
        {
            Open(1, "Story Board");
            Screen.Tap("icon_add.png");
            Handset.PhotoPath = Photo("a.png");
            Screen.Tap("icongallery");
            Screen.Type("txtStoryDescription", "Picnic photos");
            // The server goes down only after the form is filled, so only the save fails; the form
            // must stay open with the typed text kept.
            ServerDown();
            Screen.Tap("Save");
            AssertErrorSaid();
            Assert.True(Screen.Find<View>("AddEdit_Data").IsVisible);
            Assert.Equal("Picnic photos", Screen.TextOf(Screen.Find("txtStoryDescription")));
        }

        [Theory]
        [InlineData(false, "YouTube")]
        [InlineData(true, "Server")]
        public void AYouTubeLinkIsAddedAsMediaOnlyWhenNoPhotoIsPicked(bool photo, string location)
        {
            Open(1, "Story Board");
            Screen.Tap("icon_add.png");
            if (photo)
            {
                Handset.PhotoPath = Photo("a.png");
                Screen.Tap("icongallery");
            }
            Screen.Type("txtStoryDescription", "https://youtu.be/abc123");
            Screen.Tap("Save");
            var story = Data.Stories.Single(s => s.StoryDescription == "https://youtu.be/abc123");
            Assert.Equal(location, Assert.Single(story.Media).MediaLocation);
        }

        [Fact]
        public void EditingAndDeletingAStory()
        {
            Open(1, "Story Board");
            // The row menu opens the story whose description is checked next, in edit mode, with
            // Delete shown.
            Screen.Tap("...");
            Assert.Equal("Photos from the Diwali dinner in Mumbai", Screen.TextOf(Screen.Find("txtStoryDescription")));
            Assert.True(Screen.Find<View>("BtnDelete").IsVisible);

            // a picked photo not yet saved can be dropped again
            Handset.PhotoPath = Photo("a.png");
            Screen.Tap("icongallery");
            // Tapping the picked photo and answering Yes drops it before saving.
            Screen.Tap(Handset.PhotoPath);
            Screen.Answer("Yes");
            Screen.Type("txtStoryDescription", "Diwali dinner photos");
            // Opening the area picker and pressing Done without changes keeps the area as South
            // Zone.
            Screen.Tap("PicCommunityArea");
            Screen.Answer("Done");
            Screen.Tap("Save");
            var story = Data.Stories.Single(s => s.StoryId == 2);
            Assert.Equal(("Diwali dinner photos", "South Zone"), (story.StoryDescription, story.CommunityArea));
            // Story 2 ends with a single media item after the dropped pick.
            Assert.Single(story.Media);
            Assert.Contains("Diwali dinner photos", Screen.Dump());

            Screen.Tap("...");
            Screen.Tap("Delete");
            Assert.DoesNotContain(Data.Stories, s => s.StoryId == 2);
            // The feed drops from 2 rows to 1.
            Assert.Equal(1, Screen.RowCount(Feed));
        }

        [Theory]
        [InlineData(false)] // isadd of the rows
        [InlineData(true)]  // no story: by the user type
        public void TheAddButtonFollowsIsAddOrTheUserType(bool noStories)
        {
            if (noStories)
            {
                Data.Stories.Clear();
            }
            Open(1, "Story Board");
            Assert.True(Screen.Find<View>("FloatingActionButton").IsVisible);
        }

        [Fact]
        public void MatrimonialSearchFiltersAndOpensTheProfile()
        {
            Open(1, "Matrimonial");
            Assert.Equal("MatriMonialList", PageName);
            // The viewing-for picker holds exactly one member, and the age range label reflects
            // that member.
            Assert.Equal("Amit Ramesh Patel", Screen.Find<Picker>("PicViewFor").Items.Single());
            Assert.Equal("( 23 - 29 )", Screen.TextOf(Screen.Find("LBLAgeRange")));

            // Unticking North Zone leaves only South Zone's group in the group list.
            Screen.Tap("PicCommunityArea");
            Screen.Answer("[x] North Zone");
            Screen.Answer("Done");
            Assert.Equal("South Group A", Screen.TextOf(Screen.Find("PicCommunityGroup")));
            Screen.Tap("Search");
            Screen.Refresh("ListDetail");
            Assert.False(Feed.IsRefreshing);
            Assert.Equal("Record(s) 1", Screen.TextOf(Screen.Find("RecordCount")));
            Assert.Contains("Priya Mahesh Shah | image icon_education.png | B.Com", Screen.Dump());
            // Once results exist, the selection panel is hidden, whereas in `NoMatchSaysNoRecords`
            // it stays visible.
            Assert.False(Screen.Find<View>("View_Selection").IsVisible);

            // Each term, lower-case or otherwise, must keep the one row; "zzz" drops the count to
            // 0, and the empty string restores the list before the row is tapped.
            foreach (var text in new[] { "priya", "mum", "son", "SC0005" })
            {
                Screen.Type("SearchinListView", text);
                Assert.Equal(1, Screen.RowCount(Feed));
            }
            Screen.Type("SearchinListView", "zzz");
            Assert.Equal("Record(s) 0", Screen.TextOf(Screen.Find("RecordCount")));
            Screen.Type("SearchinListView", "");

            Screen.Row("ListDetail", 0);
            Assert.Equal("PersonDetails", PageName);
            var log = Data.ViewLogs.Last();
            // The view log records person 5, viewed by person 1, from "MAT", for person 3.
            Assert.Equal((5, 1, "MAT", 3), (log.PersonId, log.ViewBy, log.ViewFrom, log.ViewFor));
        }

        [Fact]
        public void AServerFailingOnTheCommunityAreasIsSaid()
        {
            OpenDashboard(1);
            // The areas are nulled after the dashboard has loaded, so only the matrimonial
            // screen's load of them fails.
            Data.Areas = null;
            Screen.Tap("Matrimonial");
            AssertErrorSaid();
        }

        [Fact]
        public void NoMatchSaysNoRecords()
        {
            Open(1, "Matrimonial");
            // Typing 24 sets the upper bound and leaves the lower bound at 21.
            Screen.Type("AgeRange", "24");
            Assert.Equal("( 21 - 24 )", Screen.TextOf(Screen.Find("LBLAgeRange")));
            Screen.Tap("Search");
            Assert.Equal("No Record(s) as your criteria", Screen.Dialog.Message);
            Screen.Answer("Close");
            Assert.Equal("Record(s) 0", Screen.TextOf(Screen.Find("RecordCount")));
            Assert.True(Screen.Find<View>("View_Selection").IsVisible);
        }

        [Fact]
        public void NoMemberToSearchForDisablesSearch()
        {
            // Person 6 has no member to search for, so a message is shown on entry. Typing in the
            // search box must then raise no error, and the filter's Search button must be
            // disabled.
            Open(6, "Matrimonial");
            Assert.Equal(AppResources.Resources.MatrimonialCharacterError, Screen.Dialog.Message);
            Screen.Answer("Close");
            Screen.Type("SearchinListView", "abc");
            Assert.Empty(Screen.RecentErrors);
            Assert.Equal("Record(s) 0", Screen.TextOf(Screen.Find("RecordCount")));
            Screen.Tap("icon_filter");
            Assert.False(Screen.Find<View>("BtnSearch").IsEnabled);
        }

        [Fact]
        public void TheMatrimonialAdShowsWhenTheServerHasOne()
        {
            LaunchSignedIn(1);
            CloseDialogs();
            Screen.Wait(5);
            Assert.Equal("DashBoard", PageName);
            // Once the advert is flagged as matrimonial, the tile shows `AdvertismentViewV2`
            // first; after the 5-second wait the list is shown.
            Data.Adverts[0].Matrimonial = true;
            Screen.Tap("Matrimonial");
            Assert.Equal("AdvertismentViewV2", PageName);
            Screen.Wait(5);
            Assert.Equal("MatriMonialList", PageName);
        }
    }
}
