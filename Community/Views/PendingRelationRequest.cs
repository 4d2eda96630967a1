/*
 * Shows the signed-in person's pending relations, member name with relation beneath, loaded from
 * Login/LoadStartApp while a busy overlay covers the page. Continue hands over to
 * InitData.OpenDashboard whether or not the list loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Community.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Lists the relations of the family still waiting to be set; Continue opens the dashboard.
    /// </summary>
    public class PendingRelationRequest : ContentPage
    {
        ListView ListPending;
        Button BtnContinue;
        ContentView overlay;

        /// <summary>
        /// Shape of one element of the JSON array that LoadStartApp returns; only its
        /// pendingrelations list is read.
        /// </summary>
        class StartApp
        {
            public List<ModelPendingRelation> pendingrelations { get; set; }
        }

        public PendingRelationRequest()
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            Title = "Pending Relations";
            ListPending = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, "membername");
                    cell.SetBinding(TextCell.DetailProperty, "relation");
                    return cell;
                })
            };
            BtnContinue = new Button { Text = "Continue" };
            BtnContinue.SetDynamicResource(StyleProperty, "ThemeButton");
            BtnContinue.Clicked += BtnContinue_Clicked;
            var main = new StackLayout { Padding = new Thickness(10), Children = { ListPending, BtnContinue } };
            AbsoluteLayout.SetLayoutBounds(main, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(main, AbsoluteLayoutFlags.All);
            overlay = new ContentView { IsVisible = false, Content = new ActivityIndicator { IsRunning = true } };
            overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");
            Content = new AbsoluteLayout { Children = { main, overlay } };
            // LoadData is async void, so the constructor returns at its first await and the page
            // appears with the overlay up until the reply arrives.
            LoadData();
        }

        async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                var myHttpClient = new HttpClient();
                var res = await myHttpClient.PostAsync(InitData.URL + "Login/LoadStartApp?personid=" + InitData.LoginID.ToString(), null);
                var resup = await res.Content.ReadAsStringAsync();
                // The reply must be a JSON array, and its first element is used. An empty array
                // gives null, so the next line throws, the catch swallows it and the list stays
                // empty with no message.
                var Datas = JsonConvert.DeserializeObject<List<StartApp>>(resup).FirstOrDefault();
                ListPending.ItemsSource = Datas.pendingrelations;
            }
            catch (Exception)
            {
            }
            // Reached on success and failure alike, since the catch takes every exception, so the
            // overlay does not stay up.
            overlay.IsVisible = false;
        }

        void BtnContinue_Clicked(object sender, EventArgs e)
        {
            InitData.OpenDashboard(InitData.LoginID);
        }
    }
}
