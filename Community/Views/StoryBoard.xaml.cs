/*
 * Shows a pull-to-refresh list of stories from the server and an overlay form for adding, editing
 * and deleting a story with picked photos, a community area and groups. LoadData fills the list
 * and decides whether the add button shows, while LoadPickerData and PicCommunityArea_TextChanged
 * fill the area and group pickers. The form's state is shared through fields: mID holds the story
 * being edited (0 for a new one) and Media holds the photos in the form. SaveStory posts the story
 * first and uses the id the server returns to upload each local photo or a YouTube link
 * afterwards. The overlay covers the page while requests run.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Community.Controls;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Community.Models;

namespace Community.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoryBoard : ContentPage
    {
        /// <summary>
        /// Parity of the next list row to colour, toggled by ViewCell_Appearing so rows alternate
        /// between the even and odd resource colours.
        /// </summary>
        bool isRowEven;
        /// <summary>
        /// Id sent as storyid on save and delete; FloatingActionButton_Clicked sets it to 0 and
        /// Button_Clicked sets it to the chosen story's id.
        /// </summary>
        int mID;
        /// <summary>
        /// Story id from the constructor, sent with every list request.
        /// </summary>
        int mStoryID;
        ObservableCollection<StoryBoard.storyinfo> ListViewData;
        ObservableCollection<ClsCommunityArea> ListCommunityArea;
        ObservableCollection<ClsCommunityGroup> ListCommunityGroup;

        /// <summary>
        /// Photos shown in the form; items with medialocation "Local" are the ones SaveStory
        /// uploads.
        /// </summary>
        private ObservableCollection<mediadata> Media = new ObservableCollection<mediadata>();

        public StoryBoard(int storyid)
        {
            InitializeComponent();
            mStoryID = storyid;

            // The help icon is added only when a help address is configured, since MnuHelp_Clicked
            // builds its page from it.
            if (InitData.HelpURL != "")
            {
                ToolbarItem _toolbar = new ToolbarItem();
                _toolbar = new ToolbarItem { IconImageSource = ImageSource.FromResource("Community.Images.icon_info.png") };
                _toolbar.Clicked += MnuHelp_Clicked;
                ToolbarItems.Add(_toolbar);
            }

            var tapimgcloseimg = new TapGestureRecognizer();
            tapimgcloseimg.Tapped += (s, e) =>
            {
                View_Image.IsVisible = false;
            };
            overlay_close_img.GestureRecognizers.Add(tapimgcloseimg);
            // The gallery button stays hidden on every platform but Android.
            if (Device.RuntimePlatform == "Android")
            {
                icongallery.IsVisible = true;
            }
            // The title is set again each time the page appears, not just once here.
            Appearing += _Appring;
            // Both loads start without being awaited, so the constructor returns before any data
            // arrives.
            LoadData();
            LoadPickerData();
        }
        private void _Appring(object sender, EventArgs e)
        {
            Title = "Story Board";
        }
        private async void LoadData()
        {
            try
            {
                // Clearing the source first leaves the list empty if the request below fails.
                ListDetail.ItemsSource = null;
                HttpClient _HttpClient = new HttpClient();
                var _response = await _HttpClient.PostAsync(InitData.URL + "storyboard/getstory" + "?personid=" + InitData.LoginID.ToString() + "&storyid=" + mStoryID.ToString(), null);
                List < storyinfo > postss = JsonConvert.DeserializeObject<List<storyinfo>>(await _response.Content.ReadAsStringAsync());

                if (postss != null && postss.Count > 0)
                {
                    this.ListViewData = new ObservableCollection<storyinfo>(postss);
                    ListDetail.ItemsSource = this.ListViewData;
                    // The add button follows the first returned story's isadd flag.
                    FloatingActionButton.IsVisible = postss[0].isadd;
                }
                else
                {
                    // With no stories, user types 0 and 2 or more get the add button; for type 1
                    // it keeps whatever visibility it already had.
                    if (InitData.UserType == 0 || InitData.UserType > 1)
                    {
                        FloatingActionButton.IsVisible = true;
                    }
                }

            }
            catch (Exception e1)
            {
            }
            // Runs after success or failure, ending the pull-to-refresh spinner started by
            // ListDetail_Refreshing.
            ListDetail.IsRefreshing = false;
        }
        private void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            txtStoryDescription.Text = "";
            // Resets the form for a new story; saving then sends storyid 0 instead of an existing
            // id.
            mID = 0;
            PicCommunityArea.Text = InitData.CommunityArea;
            // A fresh collection is needed so photos from an earlier edit are not uploaded with
            // the new story.
            Media = new ObservableCollection<mediadata>();
            ImageViewer.ItemsSource = Media;
            BtnDelete.IsVisible = false;
            AddEdit_Data.IsVisible = true;
            
        }
        /// <summary>
        /// Sends the story fields, then adds media under the id the server answered with, then
        /// reloads the list and closes the form.
        /// </summary>
        private async void SaveStory()
        {
            string StoryID = "";
            overlay.IsVisible = true;
            try
            {
                var values = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("storyid",mID.ToString()),
                    new KeyValuePair<string, string>("storyby",InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("storydescription",txtStoryDescription.Text),
                    new KeyValuePair<string, string>("countlike","0"),
                    new KeyValuePair<string, string>("noofmedia","0"),
                    new KeyValuePair<string, string>("communityarea",PicCommunityArea.Text),
                    new KeyValuePair<string, string>("communityareagroup",PicCommunityGroup.Text),
                });
                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "storyboard/AddEditStory", values);
                // The whole response body is taken as the new or edited story's id and passed to
                // the media requests below.
                StoryID = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e1)
            {
                // Nothing is uploaded without a story, and the form stays open with what was entered.
                overlay.IsVisible = false;
                await DisplayAlert("Error", e1.Message, "Close");
                return;
            }
            if (Media != null)
            {
                // Uploads run one after another; each awaited upload finishes before the next
                // begins.
                for (int x = 0; x < Media.Count; x++)
                {
                    if (Media[x].medialocation== "Local")
                    {
                        await UploadImage(Media[x].path, StoryID);
                    }
                }
            }
            // A YouTube link in the text is saved as media only when the form holds no photos at
            // all; for example, a description with a youtu.be link and one photo sends just the
            // photo.
            if (Media.Count == 0)
            {
                if (txtStoryDescription.Text.ToLower().Contains("youtu.be") || txtStoryDescription.Text.ToLower().Contains("youtube.com"))
                {
                    try
                    {
                        // Failures here are ignored, so the list still reloads and the form still
                        // closes.
                        var values = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("storyid",StoryID.ToString()),
                            new KeyValuePair<string, string>("medianame",txtStoryDescription.Text),
                        });
                        HttpClient client = new HttpClient();
                        var response = await client.PostAsync(InitData.URL + "storyboard/AddYouTubeMedia", values);
                        await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception e1)
                    {
                    }
                }
            }
            LoadData();
            AddEdit_Data.IsVisible = false;
            overlay.IsVisible = false;
        }
        /// <summary>
        /// Reads the whole file into memory and posts it as multipart form data with the login
        /// prefix and the story id; any error is swallowed, so one failed upload does not stop
        /// SaveStory from going on to the next.
        /// </summary>
        private async System.Threading.Tasks.Task UploadImage(string filePath, string storyid)
        {
            try
            {
                var uri = new Uri(string.Format(InitData.URL + "storyboard/AddMedia", string.Empty));

                MultipartFormDataContent form = new MultipartFormDataContent();
                byte[] data;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (System.IO.FileStream file =
                           new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        file.CopyTo(ms);
                    }
                    ms.Position = 0;
                    data = ms.ToArray();
                }
                // The field names File, prefix and storyid are what the AddMedia endpoint
                // receives.
                form.Add(new ByteArrayContent(data), "File", System.IO.Path.GetFileName(filePath));
                form.Add(new StringContent(InitData.mLoginID.ToString()), "prefix");
                form.Add(new StringContent(storyid), "storyid");
                HttpClient _HttpClient = new HttpClient();
                var _response = await _HttpClient.PostAsync(uri, form);
                await _response.Content.ReadAsStringAsync();
            }
            catch (Exception e1)
            {
            }
        }
        /// <summary>
        /// SaveStory is started but not awaited, so the handler returns at once while the overlay
        /// shows progress.
        /// </summary>
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            SaveStory();
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            LoadData();
        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted and lets the same row be
            // tapped again.
            ListDetail.SelectedItem = null;
        }

        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // Only cells still at the default colour are painted and flip the parity, so a
                // cell shown again keeps its colour without shifting the alternation of later
                // rows; for example, rows 1, 2, 3 get even, odd, even, and scrolling back to row 1
                // changes nothing.
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                    {
                        viewCell.View.BackgroundColor = Color.FromHex(Application.Current.Resources["ListviewEvenRow"].ToString());
                    }
                    else
                    {
                        viewCell.View.BackgroundColor = Color.FromHex(Application.Current.Resources["ListviewOddRow"].ToString());
                    }
                    isRowEven = !isRowEven;
                }
            }
        }

        /// <summary>
        /// Opens the form for the tapped story, taking the story from the button's binding context
        /// and enabling delete.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            var story = button.BindingContext as storyinfo;
            mID = story.storyid;
            txtStoryDescription.Text = story.storydescription;
            PicCommunityArea.Text = story.communityarea ;
            PicCommunityGroup.Text = story.communityareagroup ;
            BtnDelete.IsVisible = true;
            // The viewer is bound to the story's own media list, while Media gets copies holding
            // only id, location and name, used by the save and delete-unsaved steps.
            ImageViewer.ItemsSource = story.media;
            Media = new ObservableCollection<mediadata>();
            if (story.media != null)
            {
                for (int x = 0; x< story.media.Count;x++)
                {
                    mediadata _objdata = new mediadata()
                    {
                        mediaid = story.media[x].mediaid,
                        medialocation = story.media[x].medialocation,
                        medianame = story.media[x].medianame
                    };
                    Media.Add(_objdata);
                }
            }
            AddEdit_Data.IsVisible = true;
        }
        /// <summary>
        /// Deletes the story in mID; the form closes and the list reloads only when the answer
        /// contains "SUCCESS" in any case, otherwise the answer text is shown as the error.
        /// </summary>
        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient _HttpClient = new HttpClient();
                var _response = await _HttpClient.PostAsync(InitData.URL + "storyboard/Deletestory" + "?storyid=" + mID.ToString(), null);
                string sreturn = await _response.Content.ReadAsStringAsync();
                if (sreturn.ToUpper().Contains("SUCCESS"))
                {
                    LoadData();
                    AddEdit_Data.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("Error", sreturn, "Ok");
                }

            }
            catch (Exception e1)
            {
            }
            // The overlay is hidden whether the delete worked, failed or threw.
            overlay.IsVisible = false;
        }
        void MnuHelp_Clicked(object sender, EventArgs e)
        {
            // Opens the help page in an in-app web view, choosing the page language from the app
            // setting.
            Navigation.PushAsync(new OpenWebView(InitData.HelpURL + "storyboard?language=" + InitData.AppLanguage));
        }
        /// <summary>
        /// Fetches the community areas for the logged-in person, shows their names in the area
        /// picker, and preselects each one whose name is contained in InitData.CommunityArea.
        /// </summary>
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            int iRow = 0;
            try
            {
                HttpClient _HttpClient = new HttpClient();
                var response = await _HttpClient.GetAsync(InitData.URL + "sql/GetJsonResult" +
                    "?query=GetCommunityArea " + InitData.LoginID.ToString());
                string sreturn = await response.Content.ReadAsStringAsync();
                var postss = JsonConvert.DeserializeObject<List<ClsCommunityArea>>(sreturn);
                ListCommunityArea = new ObservableCollection<ClsCommunityArea>(postss);
                List<int> IndexPosition = new List<int>();
                List<String> Display = new List<string>();
                foreach (var itm in ListCommunityArea)
                {
                    Display.Add(itm.communityarea);
                    IndexPosition.Add(iRow);
                    iRow = iRow + 1;
                }
                PicCommunityArea.ItemsSource = Display;

            }
            catch (Exception e1) { }
            // This runs after the try block, so if the request fails but an earlier load filled
            // ListCommunityArea, the old list is used to preselect.
            iRow = 0;
            List<int> IndexPosition1 = new List<int>();
            if (ListCommunityArea != null)
            {
                foreach (var itm in ListCommunityArea)
                {
                    // Matching is by Contains, so an area name that is part of a longer stored
                    // value is also selected.
                    if (InitData.CommunityArea.Contains(itm.communityarea))
                    {
                        IndexPosition1.Add(iRow);
                    }
                    iRow = iRow + 1;
                }
            }
            PicCommunityArea.SelectedIndices = IndexPosition1;
            overlay.IsVisible = false;
        }
        /// <summary>
        /// Each change of the selected area text fetches that area's groups and fills the group
        /// picker.
        /// </summary>
        private async void PicCommunityArea_TextChanged(object sender, TextChangedEventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient Client = new HttpClient();
                var values = await Client.PostAsync(
                    InitData.URL + "Matrimonial/GetCommunityAreaGroup" +
                    "?communityarea=" + PicCommunityArea.Text +
                    "&communitygroup=" + InitData.CommunityGroup.ToString(), null);
                string sreturn = await values.Content.ReadAsStringAsync();
                var postss = JsonConvert.DeserializeObject<List<ClsCommunityGroup>>(sreturn);
                ListCommunityGroup = new ObservableCollection<ClsCommunityGroup>(postss);

                int iRow = 0;
                List<int> IndexPosition = new List<int>();
                List<String> Display = new List<string>();
                foreach (var itm in ListCommunityGroup)
                {
                    Display.Add(itm.communitygrouptitle);
                    IndexPosition.Add(iRow);
                    iRow = iRow + 1;
                }
                PicCommunityGroup.ItemsSource = Display;
                // Every group is preselected; with three groups returned the indices are 0, 1 and
                // 2.
                PicCommunityGroup.SelectedIndices = IndexPosition;
            }
            catch (Exception e1)
            {
            }
            overlay.IsVisible = false;
        }
        /// <summary>
        /// Shows the tapped thumbnail's image full size in the overlay, which the close tap set up
        /// in the constructor hides again.
        /// </summary>
        private void ImageViewerTapped_Tapped(object sender, EventArgs e)
        {
            Image _ImageView = (Image)sender;
            fullimage.Source = _ImageView.Source;
            View_Image.IsVisible = true;
        }
        /// <summary>
        /// Shares the story by opening WhatsApp with a link made of the app's data scheme, "story/"
        /// and the encrypted text "0" followed by the story id.
        /// </summary>
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            ImageButton _lstsender = sender as ImageButton;
            var dt = _lstsender.BindingContext as storyinfo;
            try
            {
                Launcher.OpenAsync(new Uri("whatsapp://send?text=" + InitData.DataScheme + "://story/" + InitData.Encrypt("0" + dt.storyid.ToString())));
            }
            catch (Exception ex)
            {
                DisplayAlert("Not Installed", "Whatsapp Not Installed...!\n" + ex.Message, "ok");
            }
        }
        private async void ImageAddEditTapped_Tapped(object sender, EventArgs e)
        {
            // Only a tap whose parameter is 0 does anything; other values are ignored.
            if (Convert.ToInt32(((TappedEventArgs)e).Parameter.ToString())==0)
            {
                bool answer = await base.DisplayAlert("Confirmation", "Are you sure delete all unsaved images (Y/N) ?", "Yes", "No");
                if (answer)
                {
                    // Removes every photo with mediaid 0, meaning not yet stored on the server;
                    // the index steps back after each removal so the item that slides into that
                    // slot is checked too, for example ids 0, 0, 5 leave just 5.
                    for (int i=0; i < Media.Count;i++)
                    {
                        if (Media[i].mediaid == 0)
                        {
                            Media[i].isdeleted = true;
                            Media.RemoveAt(i);
                            i = i - 1;
                        }
                    }
                    // Rebinding makes the viewer show Media again, including after Button_Clicked
                    // bound it to the story's own list.
                    ImageViewer.ItemsSource = Media;
                }
            }
        }

        private async void icongallery_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Storage permission is checked first and requested only when not yet granted; the
                // rationale alert appears just when the platform says one should be shown.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Storage Permission", "Allow access your Storage", "OK");
                    }

                    status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();
                    // The picker is refused unless both picking and taking photos are supported.
                    if (!CrossMedia.Current.IsPickPhotoSupported || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                        return;
                    }
                    // Plugin.Media scales the picked photo to 50 percent of its size and saves it
                    // at quality 85, keeping metadata.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        SaveMetaData =true,
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize= 50,
                        CompressionQuality=85
                    });
                    // A cancelled pick returns null and leaves Media unchanged.
                    if (file == null)
                    {
                        return;
                    }
                    // New photos get mediaid 0 and location "Local", which mark them for upload on
                    // save and for removal by the delete-unsaved tap.
                    mediadata _objdata = new mediadata
                    {
                        mediaid = 0,
                        medialocation = "Local",
                        medianame = file.Path,
                        isdeleted=false
                    };
                    Media.Add(_objdata);
                    ImageViewer.ItemsSource = Media;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Opens the story's description as a link only when the story is flagged as one: YouTube
        /// links go to the system launcher, any other address opens in the in-app web view.
        /// </summary>
        private void btnDescription_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            var story = button.BindingContext as storyinfo;
            if (story.isLink)
            {
                if (story.storydescription.ToLower().Contains("youtu.be") || story.storydescription.ToLower().Contains("youtube"))
                {
                    Launcher.OpenAsync(new Uri(story.storydescription));
                }
                else
                {
                    Navigation.PushAsync(new OpenWebView(story.storydescription));
                }
            }
        }
    }
}
