/*
 * Lists the persons changed on or after a picked date, grouped by community, and lets one person's
 * local-language name be edited. LoadData caches the server's whole reply in ListViewData, and
 * ShowRows filters that cache by the search text, colours the rows and builds the groups. Typing
 * in the search box runs only ShowRows, with no network call. Tapping a row opens the pop-up,
 * whose save posts the name and then reloads. A swipe opens FamilyDetails for that person's
 * family.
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
    public partial class UpdatedRecord : ContentPage
    {
        /// <summary>
        /// The persons of one community, the list's group.
        /// </summary>
        public class UpdatedGroup : List<ModelUpdatedRecord>
        {
            public int communityid { get; set; }
            public string communityname { get; set; }
        }

        /// <summary>
        /// The row template of UpdatedRecord.xaml, kept before BuildPage replaces the page content.
        /// </summary>
        DataTemplate XamlItemTemplate;
        /// <summary>
        /// Person id of the row last opened in the pop-up; BtnSave_Clicked posts it.
        /// </summary>
        int mID;
        /// <summary>
        /// The unfiltered result of the last successful load; every search filters this list again.
        /// </summary>
        List<ModelUpdatedRecord> ListViewData = new List<ModelUpdatedRecord>();

        /// <summary>
        /// Loads the persons updated on or after the picked date.
        /// </summary>
        private async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                var httpClient = new HttpClient();
                // "dd-MMM-yyyy" uses the current culture, so the month abbreviation follows the
                // device language.
                var response = await httpClient.PostAsync(InitData.URL + "FamilyDetails/UpdatedRecords?communityid=" + InitData.CommunityID.ToString() + "&date=" + PicDate.Date.ToString("dd-MMM-yyyy"), null);
                var content = await response.Content.ReadAsStringAsync();
                // A body of "null" becomes an empty list, so ShowRows still runs and shows 0
                // records. A thrown error leaves the earlier rows in place.
                ListViewData = JsonConvert.DeserializeObject<List<ModelUpdatedRecord>>(content) ?? new List<ModelUpdatedRecord>();
                ShowRows();
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Lists the loaded persons whose name holds the search text, grouped by community.
        /// </summary>
        private void ShowRows()
        {
            // Both sides are upper-cased, which makes the match case-insensitive. An empty search
            // matches every row because Contains("") is true. membername must not be null.
            var search = (SearchinListView.Text ?? "").ToUpper();
            var items = ListViewData.Where(x => x.membername.ToUpper().Contains(search)).ToList();
            bool isRowEven = false;
            foreach (var item in items)
            {
                // Colours follow the order of the filtered list, before grouping. The first row
                // takes "ListviewEvenRow" and the second takes "ListviewOddRow", and they
                // alternate after that. The colour is written onto the cached objects, so each
                // filter sets it again.
                item.BackClr = Color.FromHex(Application.Current.Resources[isRowEven ? "ListviewOddRow" : "ListviewEvenRow"].ToString());
                isRowEven = !isRowEven;
            }
            var groups = new List<UpdatedGroup>();
            foreach (var g in items.GroupBy(x => x.communityid))
            {
                // Each group's header text is InitData.MyCommunityName, whatever its communityid,
                // so several groups show the same header.
                var group = new UpdatedGroup { communityid = g.Key, communityname = InitData.MyCommunityName };
                group.AddRange(g);
                groups.Add(group);
            }
            ListDetail.ItemsSource = groups;
            // Counts only the rows that pass the filter, over all groups.
            RowCounts.Text = string.Format("{0} {1}", items.Count, AppResources.Resources.NoOfRecords);
        }

        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowRows();
        }

        private object LoadItemTemplate()
        {
            // Each call makes a fresh cell from the XAML row template, so XamlItemTemplate must be
            // set before the list creates rows.
            return XamlItemTemplate.CreateContent();
        }

        private ViewCell LoadGroupHeaderTemplate()
        {
            var label = new Label { Margin = new Thickness(5, 0, 0, 0), VerticalOptions = LayoutOptions.Center };
            // Binds to UpdatedGroup.communityname, because each group is the BindingContext of its
            // header.
            label.SetBinding(Label.TextProperty, "communityname");
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabel");
            return new ViewCell { View = new StackLayout { Children = { label } } };
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            LoadData();
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData returns at its first await, so the pull-to-refresh spinner stops at once
            // while the overlay shows the running request.
            LoadData();
            ListDetail.IsRefreshing = false;
        }

        /// <summary>
        /// A tapped row opens the pop-up for that person's name in the local language.
        /// </summary>
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ModelUpdatedRecord Datas = (ModelUpdatedRecord)e.SelectedItem;
                mID = Datas.personid;
                lblMemberName.Text = Datas.membername;
                membername.Text = Datas.localname;
                AddEdit_Data.IsVisible = true;
            }
            // Clearing the selection lets the same row be tapped again. The resulting event
            // carries null and is ignored by the check above.
            ListDetail.SelectedItem = null;
        }

        private void membername_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                overlay.IsVisible = true;
                var values = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("personid", mID.ToString()),
                    new KeyValuePair<string, string>("membername", membername.Text ?? "")
                });
                var httpClient = new HttpClient();
                var response = await httpClient.PostAsync(InitData.URL + "FamilyDetails/SaveLocalName", values);
                var content = await response.Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;
                // The reload is not awaited: the pop-up closes and the server's reply is shown
                // whatever its status, while the list refreshes behind it.
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("Message", content, "Ok");
            }
            catch (Exception)
            {
                // On failure only the overlay is hidden; the pop-up stays open with the typed
                // name.
                overlay.IsVisible = false;
            }
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private void SWP_Edit_Invoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            // The swipe item's BindingContext is the row's model. Anything else gives null and is
            // skipped.
            var Datas = swipeItem.BindingContext as ModelUpdatedRecord;
            if (Datas != null)
            {
                Navigation.PushAsync(new FamilyDetails(Datas.communityid, Datas.familyid, Datas.membername));
            }
        }
    }
}
