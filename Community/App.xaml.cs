/*
 * Sets up the app when it starts. It fills InitData with defaults and the saved login id, and
 * registers a handler for opened push notifications. The handler stores the notification's
 * "command" in FCMCommand and then either puts a fresh DashBoard into the flyout's detail or
 * pushes MessagingCommand above the existing one. The Loading page is shown first.
 */
using System;
using Community.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The ?? keeps a URL that is already set and uses the default only when URL is null.
            // HelpURL is built on the next line, so it follows whichever URL won.
            InitData.URL = InitData.URL ?? "https://api-server.example/";
            InitData.HelpURL = InitData.URL + "help/";
            InitData.AppsIdentityName = "com.community.app";
            InitData.AppName = "Community";
            InitData.AppVersion = "1.0";
            InitData.DataScheme = "community";
            // Takes the current UI culture's name as the language code.
            InitData.AppLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            // Application.Properties persists between launches. When no "LoginID" was saved, the
            // id is 0.
            InitData.LoginID = Properties.ContainsKey("LoginID") ? Convert.ToInt32(Properties["LoginID"]) : 0;
            // mLoginID starts as a copy of LoginID.
            InitData.mLoginID = InitData.LoginID;

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                // Notifications with no "command" entry are ignored here.
                if (p.Data.TryGetValue("command", out var command))
                {
                    InitData.FCMCommand = command.ToString();
                    // Acts only when the main page is a FlyoutPage whose Detail is a
                    // NavigationPage. Otherwise the command stays stored in FCMCommand and nothing
                    // else happens.
                    if (MainPage is FlyoutPage shell && shell.Detail is NavigationPage navigation)
                    {
                        // the dashboard carries out the command when it appears
                        if (!(navigation.RootPage is DashBoard))
                        {
                            shell.Detail = new NavigationPage(new DashBoard());
                            return;
                        }
                        // The navigation calls are queued on the main thread. Popping to the root
                        // first means MessagingCommand is pushed directly above the DashBoard
                        // root.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await navigation.PopToRootAsync();
                            await navigation.PushAsync(new MessagingCommand());
                        });
                    }
                }
            };

            MainPage = new Loading();
        }
    }
}
