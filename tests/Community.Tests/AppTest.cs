using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Community.Server;
using Microsoft.AspNetCore.Builder;
using Phone;
using Xamarin.Forms;
using Xunit;
using ZaldeRex.Droid;

namespace Community.Tests
{
    [CollectionDefinition(nameof(AppCollection), DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// Each test gets the server stand-in on a free loopback port with fresh seed data, and a new
    /// device folder; the app is started the way the head starts it.
    /// </summary>
    [Collection(nameof(AppCollection))]
    public abstract class AppTest : IDisposable
    {
        protected readonly WebApplication Server;
        protected readonly string Api;
        protected readonly string DeviceDir;

        protected AppTest()
        {
            Server = ServerHost.Start("http://127.0.0.1:0");
            Api = Server.Urls.First() + "/";
            DeviceDir = Path.Combine(Path.GetTempPath(), "community-tests", Guid.NewGuid().ToString("N"));
            InitData.FCMCommand = "";
            InitData.isLoad = true;
            InitData.curr_countrycode = "";
        }

        protected Store Data => ServerHost.DataOf(Server);

        protected App Launch() => MainActivity.Launch(Api, DeviceDir);

        protected string PageName => Screen.Visible?.GetType().Name;

        /// <summary>Starts the app signed in as this person: the saved login that Login leaves behind.</summary>
        protected void LaunchSignedIn(int personId)
        {
            Launch();
            Screen.Run(() =>
            {
                Application.Current.Properties["LoginID"] = personId;
                Application.Current.SavePropertiesAsync();
            });
            Launch();
        }

        /// <summary>Signed in as this person with the dashboard shown: no ad, the start-up alert closed.</summary>
        protected void OpenDashboard(int personId)
        {
            Data.Adverts.Clear();
            LaunchSignedIn(personId);
            CloseDialogs();
            Assert.Equal("DashBoard", PageName);
        }

        /// <summary>The server goes away, as the network does on a phone: every later call fails.</summary>
        protected void ServerDown() => Server.StopAsync().Wait();

        /// <summary>A call that failed: the error is said, and the busy overlay no longer covers the page.</summary>
        protected void AssertErrorSaid()
        {
            Assert.Equal("Error", Screen.Dialog?.Title);
            CloseDialogs();
            Assert.False(Screen.Find<View>("overlay").IsVisible);
            Assert.Empty(Screen.Errors);
        }

        /// <summary>Runs an input on a phone set to that language and region.</summary>
        protected static void InCulture(string name, Action input)
        {
            var was = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                input();
            }
            finally
            {
                CultureInfo.CurrentCulture = was;
            }
        }

        /// <summary>Answers every open alert with its cancel button, else its only button.</summary>
        protected void CloseDialogs()
        {
            for (int i = 0; i < 10 && Screen.Dialog != null; i++)
            {
                Screen.Answer(Screen.Dialog.Cancel ?? Screen.Dialog.Accept ?? Screen.Dialog.Buttons.Last());
            }
        }

        public void Dispose()
        {
            Server.StopAsync().Wait();
            try
            {
                Directory.Delete(DeviceDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
