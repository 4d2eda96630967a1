/*
 * Handles a tap on a dashboard tile by opening the screen or action that matches the tile's
 * numeric id. Each selected ModelDashboard's id picks one branch: most push a new page onto the
 * navigation stack, usually passing the tile title as the page heading. A few branches run an
 * action instead, such as a QR scan, app sharing or opening a link. Jobs and Recipe tiles also
 * check the shared InitData.fullview flag first.
 */
using System;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using Community.Views.Shops;
using Community.Views.FamilyBook;

namespace Community.Views
{
    public partial class DashBoard : ContentPage
    {
        private void CollectionView_Dashboard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The page title is emptied on every selection, before any branch runs, including for
            // ids with no handler.
            Title = "";
            // The selection is read into a local before the reset below, so the loop still sees
            // the tapped tile.
            var selection = e.CurrentSelection;
            // Resetting the selection lets the same tile fire this handler again on its next tap;
            // an event raised by this reset has no selected items, so its loop does nothing.
            CollectionView_Dashboard.SelectedItem = null;
            for (int i = 0; i < selection.Count; i++)
            {
                Models.ModelDashboard modelDashboard = selection[i] as Models.ModelDashboard;
                // Ids 1 to 20 each map to one branch; for example, id 6 starts a QR scan and id 17
                // opens InitData.YouTubeLink outside the app. Any other id shows an
                // under-development alert.
                if (modelDashboard.id == 1)
                    Navigation.PushAsync(new Views.FamilyDetails(InitData.CommunityID, InitData.FamilyID, InitData.UserName));
                else if (modelDashboard.id == 2)
                    Navigation.PushAsync(new FamilyBook.FamilyBook(modelDashboard.title));

                else if (modelDashboard.id == 3)
                    Navigation.PushAsync(new Business(modelDashboard.title));

                else if (modelDashboard.id == 4)
                    Navigation.PushAsync(new MatriMonialList(modelDashboard.title));

                else if (modelDashboard.id == 5)
                    Navigation.PushAsync(new ListFavorites(modelDashboard.title));

                else if (modelDashboard.id == 6)
                    QRScan_Clicked();

                else if (modelDashboard.id == 7)
                    Navigation.PushAsync(new Messages(modelDashboard.title));

                else if (modelDashboard.id == 8)
                {
                    // Jobs opens only when InitData.fullview is true; otherwise a localized alert
                    // says family details are required.
                    if (InitData.fullview)
                        Navigation.PushAsync(new Jobs(modelDashboard.title));
                    else
                        DisplayAlert("Error", AppResources.Resources.ERRFamilyDetailsRequired, AppResources.Resources.Ok);
                }
                else if (modelDashboard.id == 9)
                {
                    // Recipe uses the same fullview gate and the same alert as the Jobs tile.
                    if (InitData.fullview)
                        Navigation.PushAsync(new Recipe(modelDashboard.title));
                    else
                        DisplayAlert("Error", AppResources.Resources.ERRFamilyDetailsRequired, AppResources.Resources.Ok);
                }
                else if (modelDashboard.id == 10)
                    Navigation.PushAsync(new ShoppingDashboard(modelDashboard.title));

                else if (modelDashboard.id == 11)
                    Navigation.PushAsync(new BloodDonnerGroup(modelDashboard.title));

                else if (modelDashboard.id == 12)
                    Navigation.PushAsync(new StoryBoard(0));

                else if (modelDashboard.id == 13)
                    Navigation.PushAsync(new MyReview(modelDashboard.title));

                else if (modelDashboard.id == 14)
                    Navigation.PushAsync(new Committee(modelDashboard.title));

                else if (modelDashboard.id == 15)
                    ShareApps();

                else if (modelDashboard.id == 16)
                    Navigation.PushAsync(new Traditional(modelDashboard.title));

                else if (modelDashboard.id == 17)
                    Launcher.OpenAsync(new Uri(InitData.YouTubeLink));
                else if (modelDashboard.id == 18)
                    Navigation.PushAsync(new ChangeCommunity(modelDashboard.title));
                else if (modelDashboard.id == 19)
                    Navigation.PushAsync(new NewCommittee(modelDashboard.title));
                else if (modelDashboard.id == 20)
                    Navigation.PushAsync(new Troubleshooting(modelDashboard.title));
                else
                    DisplayAlert("Oh", "This option is under development, " +
                        "so please try after few days.", "Close");

            }
        }
    }
}
