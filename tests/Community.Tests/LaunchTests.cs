/*
 * Signs in end to end, typing the last OTP the server recorded and passing the advert page, then
 * relaunches to check that the saved login returns to the dashboard.
 */
using System.Linq;
using Phone;
using Xunit;

namespace Community.Tests
{
    public class LaunchTests : AppTest
    {
        [Fact]
        public void SignInReachesTheDashboardAndARestartKeepsIt()
        {
            Launch();
            Assert.Equal("Login", PageName);
            Screen.Type("txtMobile", "9876500001");
            Screen.Answer("Ok");
            Screen.Check("SW_Agree");
            Screen.Type("txtOTP", Data.SentCodes.Last().Code);
            Screen.Tap("BtnSubmit");
            CloseDialogs();
            Assert.Equal("AdvertismentViewV2", PageName);
            Screen.Wait(5);
            Assert.Equal("DashBoard", PageName);
            Assert.Contains("Ramesh Kumar Patel", Screen.Dump());

            // With the adverts cleared, the relaunch can be checked for the dashboard without the
            // five-second wait used above.
            Data.Adverts.Clear();
            Launch();
            CloseDialogs();
            Assert.Equal(1, InitData.LoginID);
            Assert.Equal("DashBoard", PageName);
        }
    }
}
