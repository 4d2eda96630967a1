using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.Database.Query;
using Xamarin.Essentials;
using Xamarin.Forms;
using Community.Models;
using Community.AppResources;
using System.Linq;
using Xamarin.Forms.PlatformConfiguration;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;

namespace Community.Views {
	public partial class StoryBoard : ContentPage {

		private ListView ListDetail;
		private StackLayout FloatingActionButton;
		private ContentView AddEdit_Data;
		private ImageButton icongallery;
		private CarouselView ImageViewer;
		private IndicatorView indiview;
		private Controls.CustomEditor txtStoryDescription;
		private Controls.MultiSelectionPicker PicCommunityArea;
		private Controls.MultiSelectionPicker PicCommunityGroup;
		private Button BtnSave;
		private Button BtnDelete;
		private Button BtnClose;
		private ContentView View_Image;
		private Controls.PinchToZoomImage fullimage;
		private Image overlay_close_img;
		private ContentView overlay;

		public StoryBoard() {
			InitializeComponent();

			// These handlers are removed in ContentPage_Disappearing and added again by
			// RefreshPage. Subscribing the same page and message twice would run the handler
			// twice.
			MessagingCenter.Subscribe<ViewModels.StoryBoardViewModel>(this, "Update_StoryBoardList", (sender) => {
				Device.BeginInvokeOnMainThread(() => {
					// Forwards the view model's current collection to listeners of
					// "Update_StoryBoardData" on the main thread.
					MessagingCenter.Send<StoryBoard, ObservableCollection<Models.StoryBoard>>(this, "Update_StoryBoardData", _viewModel.StoryBoardObject);
				});
			});

			MessagingCenter.Subscribe<ViewModels.StoryBoardViewModel>(this, "Add_StoryBoardData", (sender) => {

				Device.BeginInvokeOnMainThread(() => {
					// Keeps a running count of added stories in preferences, so it survives
					// restarts. It starts at 0 when the key is absent.
					NumberNot = Preferences.Get("Numbernot", 0);
					NumberNot += 1;
					Preferences.Set("Numbernot", NumberNot);
					
					MessagingCenter.Send<StoryBoard>(this, "Hi");
					Catchupdata = 1;
					// A fresh view model replaces the binding context, so the feed reloads and
					// holds no state from the old one.
					_viewModel = new ViewModels.StoryBoardViewModel();
					BindingContext = _viewModel;
				});
			});
			MessagingCenter.Subscribe<ViewModels.StoryBoardViewModel>(this, "ProgressBarAction_StartAnimation", (sender) => {
				Device.InvokeOnMainThreadAsync(() => ProgressBarAction_StartAnimation());
			});
			MessagingCenter.Subscribe<ViewModels.StoryBoardViewModel>(this, "ProgressBarAction_StopAnimation", (sender) => {

				Device.InvokeOnMainThreadAsync(() => ProgressBarAction_StopAnimation());
			});
		}

		private void InitializeComponent() {
			this.SetDynamicResource(StyleProperty, "ContBack");

			ListDetail = new ListView {
				Margin = new Thickness(5),
				IsPullToRefreshEnabled = true,
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = new DataTemplate(LoadListDetailItemTemplate)
			};
			ListDetail.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
			ListDetail.Refreshing += ListDetail_Refreshing;
			ListDetail.ItemSelected += ListDetail_ItemSelected;
			ListDetail.SetDynamicResource(StyleProperty, "ThemeListView");

			var listLayout = new StackLayout { Spacing = 0 };
			AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);
			listLayout.Children.Add(ListDetail);

			var addButton = new Button {
				ImageSource = "icon_add.png",
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent
			};
			addButton.Clicked += FloatingActionButton_Clicked;

			FloatingActionButton = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutFlags(FloatingActionButton, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(FloatingActionButton, new Rectangle(0.95, 1.75, 0.18, 0.5));
			FloatingActionButton.Children.Add(addButton);

			icongallery = new ImageButton {
				Source = "icon_gallery.png",
				WidthRequest = 24,
				HorizontalOptions = LayoutOptions.End
			};
			icongallery.Clicked += icongallery_Clicked;

			indiview = new IndicatorView {
				IndicatorColor = Color.LightGray,
				SelectedIndicatorColor = Color.Black,
				IndicatorSize = 5,
				HorizontalOptions = LayoutOptions.Center
			};

			ImageViewer = new CarouselView {
				IndicatorView = indiview,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				BackgroundColor = Color.Transparent,
				HeightRequest = 150,
				ItemTemplate = new DataTemplate(LoadImageViewerItemTemplate)
			};
			ImageViewer.SetBinding(ItemsView.ItemsSourceProperty, "Media");

			var mediaLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				HeightRequest = 170
			};
			Grid.SetRow(mediaLayout, 1);
			Grid.SetColumn(mediaLayout, 0);
			mediaLayout.Children.Add(icongallery);
			mediaLayout.Children.Add(new Frame {
				BorderColor = Color.Black,
				CornerRadius = 20,
				HasShadow = false,
				Content = ImageViewer
			});
			mediaLayout.Children.Add(indiview);

			var captionLabel = new Label { Text = "Caption", HorizontalOptions = LayoutOptions.Start };
			captionLabel.SetDynamicResource(StyleProperty, "EntryLabel");

			txtStoryDescription = new Controls.CustomEditor { HeightRequest = 80, WidthRequest = 300 };
			txtStoryDescription.SetDynamicResource(StyleProperty, "ObjEdit");
			var descriptionFrame = new Frame { Content = txtStoryDescription };
			descriptionFrame.SetDynamicResource(StyleProperty, "EditorFrame");

			var publishTitle = new Label { Text = AppResources.Resources.PostPublish, HorizontalTextAlignment = TextAlignment.Center };
			publishTitle.SetDynamicResource(StyleProperty, "LabelDataViewPOPUPTitles");

			var areaLabel = new Label { Text = AppResources.Resources.CommunityArea, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.Start };
			areaLabel.SetDynamicResource(StyleProperty, "EntryLabel");
			PicCommunityArea = new Controls.MultiSelectionPicker();
			PicCommunityArea.SetDynamicResource(StyleProperty, "ObjEntry");
			PicCommunityArea.SetValue(Controls.MultiSelectionPicker.AllowEmptyProperty, false);
			PicCommunityArea.TextChanged += PicCommunityArea_TextChanged;
			var areaFrame = new Frame { Content = PicCommunityArea };
			areaFrame.SetDynamicResource(StyleProperty, "EditorFrame");
			var areaLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, HorizontalOptions = LayoutOptions.Fill };
			areaLayout.Children.Add(areaLabel);
			areaLayout.Children.Add(areaFrame);

			var groupLabel = new Label { Text = AppResources.Resources.Community, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.Start };
			groupLabel.SetDynamicResource(StyleProperty, "EntryLabel");
			PicCommunityGroup = new Controls.MultiSelectionPicker();
			PicCommunityGroup.SetDynamicResource(StyleProperty, "ObjEntry");
			PicCommunityGroup.SetValue(Controls.MultiSelectionPicker.AllowEmptyProperty, false);
			var groupFrame = new Frame { Content = PicCommunityGroup };
			groupFrame.SetDynamicResource(StyleProperty, "EditorFrame");
			var groupLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, HorizontalOptions = LayoutOptions.Fill };
			groupLayout.Children.Add(groupLabel);
			groupLayout.Children.Add(groupFrame);

			var publishLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
			publishLayout.Children.Add(publishTitle);
			publishLayout.Children.Add(areaLayout);
			publishLayout.Children.Add(groupLayout);
			var publishFrame = new Frame { BorderColor = Color.Transparent, HasShadow = false, Content = publishLayout };

			BtnSave = new Button { Text = AppResources.Resources.BTNSave };
			BtnSave.Clicked += BtnSave_Clicked;
			BtnSave.SetDynamicResource(StyleProperty, "ThemeButton");

			BtnDelete = new Button { Text = AppResources.Resources.BTNDelete };
			BtnDelete.Clicked += BtnDelete_Clicked;
			BtnDelete.SetDynamicResource(StyleProperty, "ThemeButton");

			BtnClose = new Button { Text = AppResources.Resources.BTNClose };
			BtnClose.Clicked += BtnClose_Clicked;
			BtnClose.SetDynamicResource(StyleProperty, "ThemeButton");

			var buttonLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 20, 0)
			};
			buttonLayout.Children.Add(BtnSave);
			buttonLayout.Children.Add(BtnDelete);
			buttonLayout.Children.Add(BtnClose);

			var editLayout = new StackLayout {
				Padding = new Thickness(10),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(20, 0, 20, 0)
			};
			editLayout.Children.Add(mediaLayout);
			editLayout.Children.Add(captionLabel);
			editLayout.Children.Add(descriptionFrame);
			editLayout.Children.Add(publishFrame);
			editLayout.Children.Add(buttonLayout);

			AddEdit_Data = new ContentView {
				BackgroundColor = Color.FromHex("#C0808080"),
				IsVisible = false,
				Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = editLayout }
			};
			AbsoluteLayout.SetLayoutBounds(AddEdit_Data, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(AddEdit_Data, AbsoluteLayoutFlags.All);

			fullimage = new Controls.PinchToZoomImage();
			overlay_close_img = new Image();
			overlay_close_img.SetDynamicResource(StyleProperty, "OverlayCloseImage");
			var imageGrid = new Grid();
			imageGrid.Children.Add(fullimage);
			imageGrid.Children.Add(overlay_close_img);

			View_Image = new ContentView { IsVisible = false, Content = imageGrid };
			AbsoluteLayout.SetLayoutBounds(View_Image, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(View_Image, AbsoluteLayoutFlags.All);

			var waitingIndicator = new ActivityIndicator { IsRunning = true };
			waitingIndicator.SetDynamicResource(StyleProperty, "ThemeActivityIndicator");
			var waitingLayout = new StackLayout {
				Padding = new Thickness(10),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			waitingLayout.Children.Add(waitingIndicator);

			overlay = new ContentView { IsVisible = false, Content = waitingLayout };
			overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");

			var rootLayout = new AbsoluteLayout();
			rootLayout.Children.Add(listLayout);
			rootLayout.Children.Add(FloatingActionButton);
			rootLayout.Children.Add(AddEdit_Data);
			rootLayout.Children.Add(View_Image);
			rootLayout.Children.Add(overlay);

			Content = rootLayout;
		}

		public void RefreshPage()
        {
			// Subscribes the same two handlers as the constructor. Call it only after
			// ContentPage_Disappearing has removed them.
			MessagingCenter.Subscribe<ViewModels.StoryBoardViewModel>(this, "Update_StoryBoardList", (sender) => {
				Device.BeginInvokeOnMainThread(() => {
					MessagingCenter.Send<StoryBoard, ObservableCollection<Models.StoryBoard>>(this, "Update_StoryBoardData", _viewModel.StoryBoardObject);
				});
			});

			MessagingCenter.Subscribe<ViewModels.StoryBoardViewModel>(this, "Add_StoryBoardData", (sender) => {

				Device.BeginInvokeOnMainThread(() => {
					NumberNot = Preferences.Get("Numbernot", 0);
					NumberNot += 1;
					Preferences.Set("Numbernot", NumberNot);

					MessagingCenter.Send<StoryBoard>(this, "Hi");
					Catchupdata = 1;
					_viewModel = new ViewModels.StoryBoardViewModel();
					BindingContext = _viewModel;
				});
			});
		}

		private void ContentPage_Appearing(object sender, EventArgs e) {
			// The feed is on by default. When "EnableStoryBoard" is false, the list is emptied
			// instead of loaded.
			if (Preferences.Get("EnableStoryBoard", true)) {
				// With no collection yet, data is fetched. With search text present, the search is
				// reapplied so the filter survives returning to the page. Otherwise data is
				// fetched again.
				if (_viewModel.StoryBoardObject is null) {
					Device.InvokeOnMainThreadAsync(() => _viewModel.RemoteCheckDataAsync());
				} else if ((_viewModel.searchbar.Text != "") && (_viewModel.searchbar.Text != null)) {
					_viewModel.SearchButtonAsync();
				} else {
					Device.InvokeOnMainThreadAsync(() => _viewModel.RemoteCheckDataAsync());
				}
			} else {
				_viewModel.SetDataSourceBlank();
			}

		}
		private void ContentPage_Disappearing(object sender, EventArgs e) {
			MessagingCenter.Unsubscribe<ViewModels.StoryBoardViewModel>(this, "Update_StoryBoardList");

			MessagingCenter.Unsubscribe<ViewModels.StoryBoardViewModel>(this, "Add_StoryBoardData");
			

		}
		/// <summary>
		/// IsBusy drives the list's pull-to-refresh spinner through the IsRefreshing binding.
		/// </summary>
		public void ProgressBarAction_StartAnimation() {
			IsBusy = true;
		}

		public void ProgressBarAction_StopAnimation() {
			IsBusy = false;
		}


		private async void FloatingActionButton_Clicked(object sender, EventArgs e) {

			// Only authenticated users can open the add form. Everyone else gets a toast pointing
			// to login.
			if (_viewModel.UserIsAuthenticated) {
				await Navigation.PushModalAsync(new Popups.Input_Data_FromPrivilege());

			} else {

				MessagingCenter.Send(this, Constants.ToastMessage, AppResources.Resources.LoginPageTitle);

			}
		}

		private async void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
			if (sender is ListView listView)
				listView.SelectedItem = null;

			_ = await ShareData();
		}

		private async Task<bool> ShareData() {
			try {
				// The cast chain assumes the item template's shape: a StackLayout whose first
				// child is a ContentView holding a Grid whose first child is an Image with a
				// StreamImageSource. Any other shape throws, the catch turns that into false, and
				// nothing is shared.
				var _image_data = (Image)((Grid)((ContentView)((StackLayout)ListDetail.SelectedItem).Children.ElementAt(0)).Content).Children.ElementAt(0);
				var ms = new MemoryStream();
				((StreamImageSource)_image_data.Source).Stream(CancellationToken.None).Result.CopyTo(ms);

				// A fixed file name in the cache directory is used, so each share overwrites the
				// previous file because FileMode.Create truncates it.
				var _sharebypath = string.Format("{0}\\{1}", FileSystem.CacheDirectory, "sharestorayboard.jpg");

				using (var fs = new FileStream(_sharebypath, FileMode.Create)) {
					ms.WriteTo(fs);
					fs.Flush();
					fs.Close();
				}
				ms.Dispose();

				await Share.RequestAsync(
					new ShareFileRequest {
						Title = AppResources.Resources.StoryBoard,
						File = new ShareFile(_sharebypath)
					}
				);
				return true;
			}
			catch {
				return false;
			}

		}

		private void ImageViewer_SizeChanged(object sender, EventArgs e) {
			// Width and Height are -1 until the first layout pass, so sizing is skipped until real
			// values exist.
			if (ImageViewer.Width < 0 || ImageViewer.Height < 0) {
				return;
			}

			Device.BeginInvokeOnMainThread(() => {
				// Usable width is the carousel width minus the left and right padding of the edit
				// panel's StackLayout, found by walking up the parent chain. With width 300 and
				// padding 10 on each side this gives 280. Math.Max keeps the result from going
				// below 0.
				var desiredItemWidth = Math.Max(ImageViewer.Width - ((StackLayout)((ContentView)((Frame)((StackLayout)((ImageViewer.Parent as Frame).Parent as StackLayout).Parent).Children.ElementAt(0)).Parent).Parent).Padding.Left - ((StackLayout)((ContentView)((Frame)((StackLayout)((ImageViewer.Parent as Frame).Parent as StackLayout).Parent).Children.ElementAt(0)).Parent).Parent).Padding.Right, 0);
				var desiredItemHeight = Math.Max(ImageViewer.Height - ((StackLayout)((ContentView)((Frame)((StackLayout)((ImageViewer.Parent as Frame).Parent as StackLayout).Parent).Children.ElementAt(0)).Parent).Parent).Padding.Bottom - ((StackLayout)((ContentView)((Frame)((StackLayout)((ImageViewer.Parent as Frame).Parent as StackLayout).Parent).Children.ElementAt(0)).Parent).Parent).Padding.Top, 0);
				// The smaller side sets a square span. For example, 280 wide and 130 high gives
				// 130. The caption editor and both pickers then get 130 - 50 = 80.
				var desiredItemSpan = Math.Min(desiredItemWidth, desiredItemHeight);

				ImageViewer.WidthRequest = desiredItemSpan;
				ImageViewer.HeightRequest = desiredItemSpan * SpacingUtils.ListViewItemCropRatio;

				txtStoryDescription.WidthRequest = desiredItemSpan == null ? 0 : desiredItemSpan - 50;
				PicCommunityArea.WidthRequest = desiredItemSpan == null ? 0 : desiredItemSpan - 50;
				PicCommunityGroup.WidthRequest = desiredItemSpan == null ? 0 : desiredItemSpan - 50;
			});
		}

		private void BtnSave_Clicked(object sender, EventArgs e) {
			// A null or empty caption makes Save do nothing.
			if ((txtStoryDescription.Text != null) && (txtStoryDescription.Text != string.Empty)) {
				// The new story goes at index 0, and the message below reads index 0, so the item
				// sent is always the one just inserted.
				_viewModel.StoryBoardObject.Insert(0, new Models.StoryBoard {
					Media = MediaType,
					Filename = Filename,
					Story = txtStoryDescription.Text.Trim(),
					Community_Area = PicCommunityArea.GetPickedLabels(),
					Community_Group = PicCommunityGroup.GetPickedLabels()
				});

				MessagingCenter.Send(this, Constants.ToastMessage, AppResources.Resources.MSGULoad);
				// Subscribers of "AddEdit_Story" receive the new story object itself, not a copy.
				MessagingCenter.Send<StoryBoard, Models.StoryBoard>(this, "AddEdit_Story", _viewModel.StoryBoardObject[0]);

				txtStoryDescription.Text = string.Empty;
				PicCommunityArea.SelectedItemsPickedLabels.Clear();
				PicCommunityArea.Content = null;
				// Detaching the picker's content and putting its ContentView back forces the
				// picker to redraw with the cleared selection.
				PicCommunityArea.ContentView.Content = PicCommunityArea.Content;
				PicCommunityArea.Content = PicCommunityArea.ContentView;

				PicCommunityGroup.SelectedItemsPickedLabels.Clear();
				PicCommunityGroup.Content = null;
				PicCommunityGroup.ContentView.Content = PicCommunityGroup.Content;
				PicCommunityGroup.Content = PicCommunityGroup.ContentView;

				Filename = string.Empty;
				MediaType = string.Empty;
			}
		}

		private async void BtnDelete_Clicked(object sender, EventArgs e) {
			bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.Resources.DELETE_myPost, AppResources.Resources.DELETE_Story, AppResources.Resources.Yes, AppResources.Resources.No);

			// If the user picks No, nothing is sent and the form keeps its contents.
			if (!answer) { return; }

			MessagingCenter.Send(this, Constants.ToastMessage, AppResources.Resources.MSGULoad);

			if (txtStoryDescription != null) {
				MessagingCenter.Send<StoryBoard, Models.StoryBoard>(this, "AddEdit_Story", _viewModel.StoryBoardObject[0]);

				Filename = string.Empty;
				MediaType = string.Empty;
				txtStoryDescription.Text = string.Empty;
				PicCommunityArea.SelectedItemsPickedLabels.Clear();
				PicCommunityArea.Content = null;
				PicCommunityArea.ContentView.Content = PicCommunityArea.Content;
				PicCommunityArea.Content = PicCommunityArea.ContentView;

				PicCommunityGroup.SelectedItemsPickedLabels.Clear();
				PicCommunityGroup.Content = null;
				PicCommunityGroup.ContentView.Content = PicCommunityGroup.Content;
				PicCommunityGroup.Content = PicCommunityGroup.ContentView;
			}
		}

		private void BtnClose_Clicked(object sender, EventArgs e) {

			MessagingCenter.Send(this, Constants.ToastMessage, AppResources.Resources.MSGULoad);

			if ((txtStoryDescription.Text != null) || (txtStoryDescription.Text != string.Empty)) {
				MessagingCenter.Send<StoryBoard, Models.StoryBoard>(this, "AddEdit_Story", _viewModel.StoryBoardObject[0]);

				Filename = string.Empty;
				txtStoryDescription.Text = string.Empty;
				PicCommunityArea.SelectedItemsPickedLabels.Clear();
				PicCommunityArea.Content = null;
				PicCommunityArea.ContentView.Content = PicCommunityArea.Content;
				PicCommunityArea.Content = PicCommunityArea.ContentView;

				PicCommunityGroup.SelectedItemsPickedLabels.Clear();
				PicCommunityGroup.Content = null;
				PicCommunityGroup.ContentView.Content = PicCommunityGroup.Content;
				PicCommunityGroup.Content = PicCommunityGroup.ContentView;

				MediaType = string.Empty;
			}
		}

		public void OnNavigatedFrom() {

			MessagingCenter.Send(this, Constants.ToastMessage, AppResources.Resources.MSGULoad);


		}

		public void OnNavigatedTo() {

			if (!(_viewModel.StoryBoardObject is null)) {

				if ((txtStoryDescription.Text != null) || (txtStoryDescription.Text != string.Empty)) {

					txtStoryDescription.Text = string.Empty;
					PicCommunityArea.SelectedItemsPickedLabels.Clear();
					PicCommunityArea.Content = null;
					PicCommunityArea.ContentView.Content = PicCommunityArea.Content;
					PicCommunityArea.Content = PicCommunityArea.ContentView;

					PicCommunityGroup.SelectedItemsPickedLabels.Clear();
					PicCommunityGroup.Content = null;
					PicCommunityGroup.ContentView.Content = PicCommunityGroup.Content;
					PicCommunityGroup.Content = PicCommunityGroup.ContentView;

				}
				Filename = string.Empty;
				MediaType = string.Empty;

				if (Preferences.Get("myPost", false)) {

					// Posts are matched by their caption text, stored under "PostStory".
					// ToDictionary needs captions to be unique, and ElementAt(0) needs at least
					// one match. Otherwise this throws.
					Dictionary<string, Models.StoryBoard> content = _viewModel.StoryBoardObject.Where(x => x.Story == Preferences.Get("PostStory", "")).ToDictionary(x => x.Story, x => x);
					var _selected_data = content.Values.ElementAt(0);

					// Restores the carousel slide saved in preferences, falling back to the first
					// slide.
					indiview.SelectedIndex = Preferences.Get("SelectedCarouselSlide", 0);

					txtStoryDescription.Text = $"{_selected_data.Story}";
					PicCommunityArea.SetTextValue(_selected_data.Community_Area);

					PicCommunityGroup.SetTextValue(_selected_data.Community_Group);

					_ = PicCommunityArea.GetPickedLabels();

					_ = PicCommunityGroup.GetPickedLabels();

				}
			}
		}

		private void PicCommunityArea_TextChanged(object sender, TextChangedEventArgs e) {
			// When the area text is cleared, the picked labels are cleared too, so the selection
			// always follows the visible text.
			if ((PicCommunityArea.Text == "") || (PicCommunityArea.Text is null)) {
				PicCommunityArea.SelectedItemsPickedLabels.Clear();
			}
		}

		private bool _isLoaded; // for setting the initial size after page has loaded.
		private bool _isRotationChanged;

		protected override void OnSizeAllocated(double width, double height) {
			base.OnSizeAllocated(width, height);
			if ((width > 0) && (height > 0)) {

				Device.BeginInvokeOnMainThread(async () => {
					// _isLoaded keeps this first-layout setup from running again on later size
					// changes such as rotation.
					if (_isLoaded == false && width > 0 && height > 0) {
						_isLoaded = true;
						if (Preferences.Get("myPost", false)) {

							// The same caption lookup as in OnNavigatedTo, run once after the
							// first layout. It also needs exactly one post with that caption.
							Dictionary<string, Models.StoryBoard> _content = _viewModel.StoryBoardObject.Where(x => x.Story == Preferences.Get("PostStory", "")).ToDictionary(x => x.Story, x => x);
							var _selected_data = _content.Values.ElementAt(0);

							indiview.SelectedIndex = 0;

							txtStoryDescription.Text = $"{_selected_data.Story}";
							PicCommunityArea.SetTextValue(_selected_data.Community_Area);

							PicCommunityGroup.SetTextValue(_selected_data.Community_Group);

							_ = PicCommunityArea.GetPickedLabels();

							_ = PicCommunityGroup.GetPickedLabels();
						}
					}

					if (_isRotationChanged) {
						_isRotationChanged = false;
						ImageViewer_SizeChanged(null, null);
					}
				});
			}
		}

		private async void icongallery_Clicked(object sender, EventArgs e) {
			try {

				// The user's details are fetched from the database only once, then reused for
				// later taps.
				if (Views.Account_Login_Signup.User_Data_Credential is null) {
					Views.Account_Login_Signup.User_Data_Credential = await ((FirebaseClient)Account_Login_Signup.DataBase).Child(AppResources.Resources.Users).Child(Account_Login_Signup.UserUid).Child(AppResources.Resources.MyDetails).OnceSingleAsync<Models.Users>();
				}

				// When the flag is set, the current modal is replaced by a profile view. Which one
				// depends on _view_user_data_change_imagecover. Otherwise the account profile is
				// pushed on top.
				if (Preferences.Get("IsUserIsAuthenticatedAndNotMyProduct", false)) {

					if (Views.AllUsers_Profile._view_user_data_change_imagecover )
						{

					Views.AllUsers_Profile.imagecover = (Xamarin.Forms.FileImageSource)user_image_cover.User_ImageCover;
					_ = await Navigation.PopModalAsync();
					_ = await Navigation.PushModalAsync(new Views.AllUsers_Profile());
					return;

					} else {

					Views.StoryBoard_Profile_Viewer.imagecover = (Xamarin.Forms.FileImageSource)user_image_cover.User_ImageCover;
					_ = await Navigation.PopModalAsync();
					_ = await Navigation.PushModalAsync(new Views.StoryBoard_Profile_Viewer());
					return;

					}

				}
				_ = await Navigation.PushModalAsync(new Views.Account_Profile());
			}
			catch (Exception ex) {
				// Failures are only written to debug output, and the page stays as it was.
				System.Diagnostics.Debug.WriteLine(@"ERROR {0}", ex.Message);
			}
		}
	}
}
