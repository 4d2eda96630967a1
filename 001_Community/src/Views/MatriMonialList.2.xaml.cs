using System;
using System.Threading.Tasks;
using Community.Helpers;
using Community.Model;
using Community.ModelClass;
using Community.PopUpPages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Community.Views
{
    public partial class MatriMonialList : ContentPage
    {
        public MatriMonialList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the row template for the list: a two-column grid (2* photo, 8* details) with one
        /// auto-height row. The action button is not part of the template; it is added per cell in
        /// Cell_Appearing once the binding context is known.
        /// </summary>
        object CreateMatrimonyCell()
        {
            ViewCell cell = new ViewCell();
            cell.Appearing += Cell_Appearing;

            Grid grid = new Grid { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 5) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });

            Image profileImage = new Image { HeightRequest = 100 };
            profileImage.SetBinding(Image.SourceProperty, "pImg");
            grid.Children.Add(profileImage, 0, 0);

            StackLayout details = new StackLayout { Orientation = StackOrientation.Vertical, Margin = new Thickness(5, 0, 0, 5), VerticalOptions = LayoutOptions.Center, Spacing = 0 };

            Label nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "membername");
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentTitle");
            details.Children.Add(nameLabel);

            StackLayout educationRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            educationRow.Children.Add(StyledImage("Img_Education"));
            educationRow.Children.Add(DetailLabel("education"));
            details.Children.Add(educationRow);

            StackLayout ageRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            ageRow.Children.Add(StyledImage("Img_Birthdate"));
            ageRow.Children.Add(DetailLabel("dob_age"));
            details.Children.Add(ageRow);

            StackLayout measuresRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Margin = new Thickness(18, 0, 0, 0) };
            Label heightCaption = new Label { Text = AppResources.Resources.Height };
            heightCaption.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            measuresRow.Children.Add(heightCaption);
            measuresRow.Children.Add(DetailLabel("height"));
            Label weightCaption = new Label { Text = AppResources.Resources.Weight };
            weightCaption.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            weightCaption.Margin = new Thickness(10, 0, 0, 0);
            measuresRow.Children.Add(weightCaption);
            measuresRow.Children.Add(DetailLabel("weight"));
            details.Children.Add(measuresRow);

            StackLayout nativeRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            // The whole native/maternal home row hides with _isVisible, but in the location row
            // only the home icon and city hide; the view count and source icon stay visible.
            nativeRow.SetBinding(VisualElement.IsVisibleProperty, "_isVisible");
            nativeRow.Children.Add(StyledImage("Img_Native"));
            Label nativeLabel = DetailLabel("_nativename");
            // Tail truncation keeps long place names on one line so the horizontal row keeps its
            // height.
            nativeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            nativeRow.Children.Add(nativeLabel);
            Label maternalHomeLabel = DetailLabel("_maternalhome");
            maternalHomeLabel.Margin = new Thickness(5, 0, 0, 0);
            maternalHomeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            nativeRow.Children.Add(maternalHomeLabel);
            details.Children.Add(nativeRow);

            StackLayout locationRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            Image homeImage = StyledImage("HomeLocation");
            homeImage.SetBinding(VisualElement.IsVisibleProperty, "_isVisible");
            locationRow.Children.Add(homeImage);
            Label cityLabel = DetailLabel("cityname");
            cityLabel.SetBinding(VisualElement.IsVisibleProperty, "_isVisible");
            locationRow.Children.Add(cityLabel);
            Image eyeImage = StyledImage("Img_Eye");
            eyeImage.Margin = new Thickness(15, 0, 0, 0);
            locationRow.Children.Add(eyeImage);
            locationRow.Children.Add(DetailLabel("_viewcounts"));
            Image viewFromImage = new Image { WidthRequest = 16, Margin = new Thickness(15, 0, 0, 0) };
            viewFromImage.SetBinding(Image.SourceProperty, "_viewfrom");
            locationRow.Children.Add(viewFromImage);
            details.Children.Add(locationRow);

            grid.Children.Add(details, 1, 0);
            cell.View = grid;
            return cell;
        }

        static Image StyledImage(string styleKey)
        {
            Image image = new Image();
            image.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            return image;
        }

        static Label DetailLabel(string path)
        {
            Label label = new Label();
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            return label;
        }

        void Cell_Appearing(object sender, EventArgs e)
        {
            if (!(sender is ViewCell viewCell)) return;
            // A new button is created every time the cell appears and is bound to the cell's
            // current item, so the click handler always acts on the item shown at that moment.
            ImageButton imgEasyAccess = new ImageButton { Source = "Arrow", VerticalOptions = LayoutOptions.End, WidthRequest = 100, HeightRequest = 20, HorizontalOptions = LayoutOptions.End, BorderColor = Color.Transparent, BackgroundColor = Color.Transparent, BindingContext = viewCell.BindingContext };
            imgEasyAccess.SetBinding(ImageButton.IsVisibleProperty, "_isVisible");
            // The list can hold either MatrimonialModel or MatrimonyContentModel items; each type
            // gets its own icon and click handler, and any other context leaves the cell without a
            // button.
            if (viewCell.BindingContext is MatrimonialModel data)
            {
                // Overrides the same "Arrow" source set in the initializer, so this branch always
                // shows the arrow icon.
                imgEasyAccess.Source = "Arrow";
                imgEasyAccess.Clicked += async (s, arg) => { await EasyAccess(data); };
                ((Grid)viewCell.View)?.Children.Add(imgEasyAccess, 1, 0);
            }
            else if (viewCell.BindingContext is MatrimonyContentModel matrimonyData)
            {
                // Content items show "elipse" instead of the arrow.
                imgEasyAccess.Source = "elipse";
                imgEasyAccess.Clicked += async (s, arg) => await EasyAccessOfMatrimonyData(matrimonyData);
                // Row and column are set as attached properties before the plain Add; the end
                // result matches the Add(view, 1, 0) call in the other branch.
                Grid.SetColumn(imgEasyAccess, 1);
                Grid.SetRow(imgEasyAccess, 0);
                ((Grid)viewCell.View)?.Children.Add(imgEasyAccess);
            }
        }

        async Task EasyAccessOfMatrimonyData(MatrimonyContentModel data)
        {
            try
            {
                Globals._frienduserid = Helpers.Settings.UserIDKey;
                // When PMemberKeyValue is not flagged as present, the selected profile id falls
                // back to 0. Convert.ToInt32 throws on non-numeric text, and the catch below shows
                // that message in an alert.
                PageNavigation.SelectedProfileId = data.PMemberKeyValueKeySpecified ? Convert.ToInt32(data.PMemberKeyValue) : 0;
                // Which path runs depends only on the shared navigation state (OtherUserId,
                // CustomId, _frienduserid), not on the tapped item: popup only, popup then fetch,
                // or direct navigation from the row data.
                if (PageNavigation.OtherUserId != 0 && PageNavigation.CustomId != 0 && PageNavigation.OtherUserId != null)
                {
                    // Returns early unless the popup result equals true.
                    if (!(await CrossPageNavigation.Instance.ShowPopup(new FriendProfilePopup(ActivityIndicator) { BindingContext = Globals._frienduserid })).Equals(true)) return;
                }
                else if (PageNavigation.OtherUserId != 0 && PageNavigation.CustomId == 0 && Globals._frienduserid == 0)
                {
                    // Only reached when _frienduserid is 0, so the fetch runs only after the popup
                    // is confirmed; if it is not, the else-if is checked next.
                    if ((Globals._frienduserid == PageNavigation.OtherUserId || Globals._frienduserid == 0 || Globals._frienduserid == null) && (await CrossPageNavigation.Instance.ShowPopup(new FriendProfilePopup(ActivityIndicator))).Equals(true))
                    {
                        await GetUserInfo(data.PMemberKeyValue, data.PMemberID, LocationType.Match);
                    }
                    else if (Globals._frienduserid == Helpers.Settings.UserIDKey)
                    {
                        // ConfigureAwait(false) means anything after this await may run off the UI
                        // thread.
                        await SetNavigation(data).ConfigureAwait(false);
                    }
                }
                else if (PageNavigation.CustomId != 0)
                {
                    await SetNavigation(data).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // The alert task is discarded on purpose; the user sees the exception message and
                // nothing else happens.
                _ = CrossPageNavigation.Instance.DisplayAlert(AppResources.Resources.Info, e.Message, "Ok");
            }
        }

        /// <summary>
        /// Builds the profile from data the list already holds, with no server call. int.Parse and
        /// Convert.ToInt32 throw on malformed text, and the empty catch means nothing opens and no
        /// message is shown.
        /// </summary>
        async Task SetNavigation(MatrimonyContentModel data)
        {
            try
            {
                FriendInfo userInfo = new FriendInfo { Education = data.education, UserName = data.membername, Nativeplace = data._nativename, IsPhotoLocked = data._isprotected, UserId = int.Parse(data.PMemberKeyValue), Liked = data._isfavourite, PhotoCount = data._photocount, Photo = data.pImg, UnlockImage = data._eyepath, FriendsProfile = false, DobAge = data.dob_age, AddressHeader = data._homelocationtext, Occupation = data.occupation, CustomMemberid = data.PMemberID, NativeName = data._nativename, HomeTown = data.cityname, MartialStatus = data.maritalstatus, HomeAddress = data._maternalhome, FriendsCount = Convert.ToInt32(data._viewcounts), CustomIcon = data._viewfrom, Gender = data.gender, Weight = data.weight, Height = data.height, Religion = data.religion };
                await CrossPageNavigation.Instance.PushAsync(new FriendsProfile(userInfo));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the popup only for a positive member key and only when both OtherUserId and
        /// CustomId are null. int.Parse throws on a non-numeric key, which ends in the info alert.
        /// </summary>
        async Task EasyAccess(MatrimonialModel list)
        {
            try
            {
                if (int.Parse(list.PmemberKeyValue) > 0 && PageNavigation.OtherUserId == null && PageNavigation.CustomId == null)
                {
                    // The "as bool?" cast gives null for any non-bool popup result, and
                    // null.Equals(true) is false, so only an explicit true fetches the profile.
                    var z = await CrossPageNavigation.Instance.ShowPopup(new FriendProfilePopup(ActivityIndicator) { BindingContext = list.PmemberKeyValue }) as bool?;
                    if (z.Equals(true))
                    {
                        await GetUserInfo(list.PmemberKeyValue, list.PmemberId, LocationType.Match);
                    }
                }
            }
            catch (Exception e)
            {
                _ = CrossPageNavigation.Instance.DisplayAlert(AppResources.Resources.Info, e.Message, "Ok");
            }
        }

        /// <summary>
        /// Fetches one member's details and opens the full profile. An empty response or a missing
        /// or empty "BList" node does nothing, and every exception is swallowed, so the user gets
        /// no feedback on failure.
        /// </summary>
        async Task GetUserInfo(string UserId, string customMemberid, string locationtype)
        {
            try
            {
                string userInfoResponse = await BasePage.WebApiServices.SearchResultUserInfo(UserId, customMemberid, Helpers.Settings.LanguageType, locationtype);
                if (!string.IsNullOrEmpty(userInfoResponse))
                {
                    JObject jsonObject = JObject.Parse(userInfoResponse);
                    // The null check must come before HasValues; the indexer returns null for a
                    // missing key.
                    if (jsonObject["BList"] != null && jsonObject["BList"].HasValues)
                    {
                        BListModel friendInfoModel = JsonConvert.DeserializeObject<BListModel>(jsonObject["BList"].ToString());
                        if (friendInfoModel != null)
                        {
                            FriendInfo userInfo = new FriendInfo { FriendsProfile = false, Education = friendInfoModel.Education, Occupation = friendInfoModel.Occupation, UserName = friendInfoModel.Membername, Nativeplace = friendInfoModel.Nativename, IsPhotoLocked = friendInfoModel.Isprotected, UserId = int.Parse(UserId), Liked = friendInfoModel.Isfavourite, PhotoCount = friendInfoModel.Photocount, Photo = friendInfoModel.Pimg, UnlockImage = friendInfoModel.Eyepath, DobAge = friendInfoModel.DobAge, AddressHeader = friendInfoModel.Homelocationtext, ProfileImage = friendInfoModel.Pimg, MartialStatus = friendInfoModel.Maritalstatus, HomeAddress = friendInfoModel.Maternalhome, FriendsCount = Convert.ToInt32(friendInfoModel.Viewcounts), CustomIcon = friendInfoModel.Viewfrom, CustomMemberid = friendInfoModel.Custommemberid, Gender = friendInfoModel.Gender, Height = friendInfoModel.Height, Weight = friendInfoModel.Weight, NativeName = friendInfoModel.Nativename, HomeTown = friendInfoModel.CityName, Religion = friendInfoModel.Religion };
                            // The gallery source and ProfileView are only set when there are
                            // photos; otherwise they keep whatever earlier navigation left there.
                            if (userInfo.PhotoCount > 0)
                            {
                                PageNavigation.PhotoGalleryFrom = Enums.PhotoGalleryFrom.FriendProfile;
                                PageNavigation.ProfileView = userInfo;
                            }
                            await CrossPageNavigation.Instance.PushAsync(new FriendsProfile(userInfo));
                            // The topic name is the NotificationTopicName constant followed by the
                            // member id, e.g. id 42 gives "<constant>42". It is subscribed only
                            // after the page push has completed.
                            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe($"{Constants.NotificationTopicName}{UserId}");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                //ignored
            }
        }
    }
}
