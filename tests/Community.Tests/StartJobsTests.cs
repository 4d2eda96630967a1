/*
 * Covers the app from launch to the dashboard menu: theme and country loading, OTP sign-in and its
 * limits, sign-up with reference checks, the error page and server switch, push commands, and menu
 * navigation. Each test starts the app through AppTest helpers and types and taps through Screen.
 * It then checks both the page shown and the records the test server kept in Data. The opt-out
 * test instead runs the app's assembly as a separate dotnet process driven by text commands on
 * standard input. While that process runs, this thread watches its output and the server data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Community.Server;
using DeviceStandIn;
using Phone;
using Xamarin.Forms;
using Xunit;
using ZaldeRex.Droid;

namespace Community.Tests
{
    /// <summary>Launch, sign in, sign up, opt out, push commands and the menu.</summary>
    public class StartJobsTests : AppTest
    {
        /// <summary>
        /// The address the app falls back to, restored by hand before the server switch is tested.
        /// </summary>
        const string DefaultUrl = "https://api-server.example/";

        /// <summary>
        /// The lock is taken because the output builder is appended from the process's output
        /// event, which runs off the test thread.
        /// </summary>
        static bool Said(StringBuilder output, string text)
        {
            lock (output)
            {
                return output.ToString().Contains(text);
            }
        }

        /// <summary>
        /// Typing a full mobile number sends a code at once, and the dialogs this raises are closed
        /// before the next step.
        /// </summary>
        void TypeMobile(string mobile)
        {
            Screen.Type("txtMobile", mobile);
            CloseDialogs();
        }

        [Fact]
        public void LaunchLoadsTheThemeThenOpensLoginWithoutASavedLogin()
        {
            Launch();
            // Without a saved login the app shows only the loading page and then Login, after the
            // theme resources are set.
            Assert.Equal(new[] { "Loading", "Login" }, Screen.PagesShown);
            Assert.Equal(Color.FromHex("#1565C0"), Application.Current.Resources["NavigationPrimary"]);
            Assert.Equal("#F2F2F2", Application.Current.Resources["ListviewOddRow"]);
            Assert.Contains("pick #PicCountryCode: +91 India", Screen.Dump());

            // A position in the United Kingdom makes the next launch preselect the +44 country
            // code.
            MainActivity.Gps("51.5237 -0.1585");
            Launch();
            Assert.Contains("pick #PicCountryCode: +44 United Kingdom", Screen.Dump());
        }

        [Theory]
        [InlineData(false, "Internet Connection Problem")]
        [InlineData(true, "Under maintenance")]
        public void AFreshOrSavedLoginMeetsTheErrorPageWhenTheServerIsDownOrInMaintenance(bool maintenance, string shown)
        {
            if (maintenance)
            {
                // Only the maintenance case starts from a saved login, so both the fresh and the
                // saved path are covered.
                LaunchSignedIn(1);
            }
            // Port 0 lets the second server take any free port, and its first URL is used; without
            // maintenance, port 1 stands for an unreachable server.
            var other = maintenance ? ServerHost.Start("http://127.0.0.1:0", maintenance: true) : null;
            try
            {
                MainActivity.Launch(other == null ? "http://127.0.0.1:1/" : other.Urls.First() + "/", DeviceDir);
                Assert.Equal("ErrorPage", PageName);
                Assert.Contains(shown, Screen.Dump());
            }
            finally
            {
                // The extra server is stopped even when an assertion fails.
                other?.StopAsync().Wait();
            }
        }

        [Fact]
        public void AWrongOtpIsRefusedAndAThirdSendTellsOfDnd()
        {
            Launch();
            // Picking another country and back exercises the picker's change handling before a
            // number is typed.
            Screen.Pick("PicCountryCode", 1);
            Screen.Pick("PicCountryCode", 0);
            // Five digits are too short, so no code is sent.
            Screen.Type("txtMobile", "98765");
            Assert.Empty(Data.SentCodes);
            Screen.Type("txtMobile", "9876500004");
            Assert.Equal("OTP has been sent on your mobile", Screen.Dialog.Message);
            CloseDialogs();
            Screen.Check("SW_Agree");
            // This picks whichever of two codes differs from the one sent, so the OTP is always
            // wrong.
            Screen.Type("txtOTP", Data.SentCodes.Last().Code == "1111" ? "2222" : "1111");
            Screen.Tap("BtnSubmit");
            Assert.Equal("Wrong OTP", Screen.Dialog.Message);
            CloseDialogs();
            Assert.Equal("Login", PageName);
            // A refused OTP saves no login.
            Assert.False(Application.Current.Properties.ContainsKey("LoginID"));

            Screen.Wait(300);
            Screen.Tap("BTNResendOtp");
            CloseDialogs();
            Screen.Wait(300);
            Screen.Tap("BTNResendOtp");
            Assert.Contains("remove DND", Screen.Dialog.Message);
            // One resend is accepted and the next answers with a DND notice; the count of 2 shows
            // that the refused send recorded nothing.
            Assert.Equal(2, Data.SentCodes.Count);
        }

        [Fact]
        public void AMobileIsSentForOnceWhenCleanAndNotBeforeAnyCountryIsPicked()
        {
            var countries = Data.CountryCodes.ToList();
            // With no country codes loaded, typing a number must neither send nor raise an error.
            Data.CountryCodes.Clear();
            Launch();
            Screen.Type("txtMobile", "98765");
            Assert.Empty(Screen.Errors);

            Data.CountryCodes.AddRange(countries);
            Launch();
            // The hyphen is removed, and the resulting ten digits trigger a send.
            Screen.Type("txtMobile", "98765-00004");
            Assert.Equal("OTP has been sent on your mobile", Screen.Dialog?.Message);
            CloseDialogs();
            // An eleventh digit is dropped, leaving the same number, so no second code is sent.
            Screen.Type("txtMobile", "98765000041");
            Assert.Null(Screen.Dialog);
            Assert.Equal("9876500004", Screen.Find<Entry>("txtMobile").Text);
            Assert.Equal(new[] { "9876500004" }, Data.SentCodes.Select(c => c.MobileNo));
        }

        [Fact]
        public void AnEmailOtpIsSaidForAForeignNumber()
        {
            Launch();
            Screen.Pick("PicCountryCode", "+44 United Kingdom");
            Screen.Type("txtMobile", "7700900006");
            // For this +44 number the code is sent by email to the address on record.
            Assert.Equal("OTP has been sent in your EMAIL (suresh@example.com)", Screen.Dialog.Message);
        }

        [Fact]
        public void AnUnknownMobileSignsUpAndTheServerHoldsIt()
        {
            Launch();
            // A number the server does not know leads to sign-up.
            TypeMobile("9123456789");
            Assert.Equal("Signup", PageName);
            // before a city is picked: no length to check the reference against, no country to send to
            Screen.Type("RefMobileNo", "98765");
            CloseDialogs();
            Screen.Tap("BTNResendOtp");
            Assert.Empty(Screen.Errors);
            Screen.Pick("PicCommunityArea", 0);
            // Picking an area fills the group picker with two entries, and the chosen group is
            // kept for the final check.
            Assert.Equal(2, Screen.PickerItems(Screen.Find<Picker>("PicCommunityGroup")).Count);
            Screen.Pick("PicCommunityGroup", 1);
            var group = Screen.Find<Picker>("PicCommunityGroup").Items[1];
            Screen.Pick("picNative", "Sonpur");
            Screen.Pick("picCity", "Ahmedabad");
            Screen.Type("fname", "Kiran");
            Screen.Type("lname", "Desai");
            Screen.Type("emailid", "kiran@example.com");
            Screen.Type("RefMobileNo", "9999999999");
            // An unknown reference number is refused and cleared; a known one passes with no
            // dialog.
            Assert.Equal("Reference Mobile no. not exists", Screen.Dialog.Message);
            CloseDialogs();
            Assert.Equal("", Screen.Find<Entry>("RefMobileNo").Text);
            Screen.Type("RefMobileNo", "9876500004");
            Assert.Null(Screen.Dialog);
            Screen.Tap("BTNResendOtp");
            CloseDialogs();
            var codes = Data.SentCodes.Where(c => c.Kind == "MOBILE").ToList();
            Assert.Equal(2, codes.Count);
            // Only the latest code is accepted: the first code, or "x" when both codes match, is
            // refused and nothing is stored.
            Screen.Type("txtOTP", codes[0].Code == codes[1].Code ? "x" : codes[0].Code);
            Screen.Tap("BtnSubmit");
            Assert.Equal("Wrong OTP", Screen.Dialog.Message);
            CloseDialogs();
            Assert.Empty(Data.Signups);

            Screen.Type("txtOTP", codes[1].Code);
            Screen.Tap("BtnSubmit");
            Assert.StartsWith("SUCCESS", Screen.Dialog.Message);
            CloseDialogs();
            Assert.Equal("Login", PageName);
            var signup = Assert.Single(Data.Signups);
            // The stored sign-up carries the typed names and the ids behind the chosen native and
            // city.
            Assert.Equal(("Kiran", "9123456789", "91", 2, 3), (signup.FName, signup.MobileNo, signup.CountryCode, signup.NativeId, signup.CityId));
            Assert.Equal(("North Zone", group, "9876500004"), (signup.CommunityArea, signup.CommunityGroup, signup.RefMobileNo));
        }

        [Fact]
        public void NeedHelpDialsTheCommunityAndTheEulaLinkOpens()
        {
            Launch();
            Screen.Tap("CallUS");
            // Need help lists the community's number, a row tap dials it, and closing removes the
            // list.
            Assert.Contains("+917926500000", Screen.Dump());
            Screen.Row("ListCallUs", 0);
            Assert.Contains("open tel:+917926500000", Screen.RecentDeviceLines);
            Screen.Tap("btnView_CallUS_Close");
            Assert.DoesNotContain("ListCallUs", Screen.Dump());

            TypeMobile("9876500001");
            // The agreement label opens the terms link once a number has been typed.
            Screen.Tap("LBLReadAgree");
            Assert.Contains("open https://community.example/eula", Screen.RecentDeviceLines);
        }

        [Fact]
        public void TheAlternateServerFromFirebaseReopensTheApp()
        {
            OpenDashboard(1);
            // The alternate-server file lists an entry whose appsid matches the app and whose url
            // is the test server.
            File.WriteAllText(Path.Combine(DeviceDir, "firebase.json"),
                "{\"ApiURL\": {\"-a\": {\"appsid\": \"com.community.app\", \"url\": \"" + Api + "\"}}}");
            MainActivity.Launch("http://127.0.0.1:1/", DeviceDir);
            Assert.Equal("ErrorPage", PageName);
            // The app is on its default address (nothing is asked of it before the switch).
            InitData.URL = DefaultUrl;
            // Switching servers reads that entry, moves InitData.URL to the test server and, with
            // the saved login, reaches the dashboard.
            Screen.Tap("BTN_ChangeSrv");
            CloseDialogs();
            Assert.Equal(Api, InitData.URL);
            Assert.Equal("DashBoard", PageName);
        }

        [Fact]
        public void OptOutInTheHeadBlocksTheFamilyAndClosesTheApp()
        {
            OpenDashboard(4);
            var output = new StringBuilder();
            // The app's assembly is run as its own process against the same server and device
            // folder, driven by text commands.
            var head = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { typeof(MainActivity).Assembly.Location, "--api", Api, "--device", DeviceDir })
            {
                head.ArgumentList.Add(arg);
            }
            using var process = Process.Start(head);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // First round: open Opt out from the menu, request a code, answer Ok, submit a wrong
            // code and close its dialog.
            process.StandardInput.Write("answer Ok\nmenu 5\ntap BtnSubmit1\nanswer Ok\ntype txtOTP 000000\ntap BtnSubmit\nanswer Close\n");
            process.StandardInput.Flush();
            // Polls for up to 30 seconds, 300 times 100 ms, until the server has recorded an
            // opt-out code.
            for (int i = 0; i < 300 && !Data.SentCodes.Any(c => c.Kind == "OPTOUT"); i++)
            {
                Thread.Sleep(100);
            }
            var code = Data.SentCodes.Last(c => c.Kind == "OPTOUT").Code;
            // the server refuses the first time: the app says so and stays
            var family = Data.Families.Single(f => f.FamilyId == 2);
            family.IsBlocked = true;
            process.StandardInput.Write("type txtOTP " + code + "\ntap BtnSubmit\n");
            process.StandardInput.Flush();
            // Waits up to 30 seconds for the failure message, stopping early if the process has
            // exited.
            for (int i = 0; i < 300 && !Said(output, "Opt out failed") && !process.HasExited; i++)
            {
                Thread.Sleep(100);
            }
            // With the block lifted, the next submit succeeds and the app closes itself.
            family.IsBlocked = false;
            process.StandardInput.Write("answer Close\ntap BtnSubmit\n");
            process.StandardInput.Flush();
            // A hung process is killed with its children after 60 seconds, and the assertion then
            // prints its output.
            bool exited = process.WaitForExit(60000);
            if (!exited)
            {
                process.Kill(true);
            }
            Assert.True(exited, output.ToString());
            Assert.Equal(0, process.ExitCode);
            Assert.Contains("[txtMobileNo: 9876500004]", output.ToString());
            Assert.Contains("Wrong Code", output.ToString());
            Assert.Contains("Opt out failed", output.ToString());
            // A successful opt-out leaves the family blocked and removes LoginID from the saved
            // properties file.
            Assert.True(Data.Families.Single(f => f.FamilyId == 2).IsBlocked);
            Assert.DoesNotContain("LoginID", File.ReadAllText(Path.Combine(DeviceDir, "properties.json")));
        }

        [Theory]
        [InlineData("PROFILE:4", "PersonDetails", "Mahesh Dinesh Shah")]
        [InlineData("STORYID:1", "StoryBoard", "Congratulations to all our students")]
        [InlineData("NEWSIGNUP:1", "SignupInfo", "Kiran Desai")]
        [InlineData("https://example.com/news", "OpenWebView", "https://example.com/news")]
        [InlineData("https://youtu.be/abc", "DashBoard", "device: open https://youtu.be/abc")]
        [InlineData("LOGOUT", "Login", "Sign In")]
        public void APushCommandOpensItsPage(string command, string page, string shown)
        {
            OpenDashboard(1);
            if (command.StartsWith("PROFILE"))
            {
                Screen.Menu(2); // a menu page shows
            }
            // Sign-up 1 is added so that the NEWSIGNUP command has a record to show.
            Data.Signups.Add(new Signup { SignupId = 1, SamajId = 1, FName = "Kiran", LName = "Desai", MobileNo = "9123456789", CountryCode = "91" });
            Screen.Run(() => MainActivity.Push(command));
            Assert.Equal(page, PageName);
            // Double spaces are collapsed once so that dumped text can be matched with single
            // spaces.
            Assert.Contains(shown, Screen.Dump().Replace("  ", " "));
            // Every command except LOGOUT keeps the saved login.
            Assert.Equal(command != "LOGOUT", Application.Current.Properties.ContainsKey("LoginID"));
        }

        [Fact]
        public void TheMenuOpensEachPage()
        {
            OpenDashboard(1);
            // Menu index i opens pages[i], tried from the last index to the first; dialogs a page
            // opens with are closed before the check.
            var pages = new[] { "DashBoard", "Meetings", "AppUsers", "CityMst", "UpdatedRecord", "Optout" };
            for (int i = pages.Length - 1; i >= 0; i--)
            {
                Screen.Menu(i);
                CloseDialogs();
                Assert.Equal(pages[i], PageName);
                Assert.Empty(Screen.Errors);
            }
            Screen.Menu(2);
            // The app users page takes its title from the Menu08 resource.
            Assert.Equal(AppResources.Resources.Menu08, Screen.Visible.Title);
        }
    }
}
