/*
 * Builds the story page's layout in code: a pull-to-refresh story list, with hidden full-screen
 * layers above it for an add button, an edit form, an image viewer and a waiting overlay. Handlers
 * defined elsewhere in the class toggle these layers.
 */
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


		/// <summary>
		/// The root layout's children are added in drawing order, so the waiting overlay, added
		/// last, covers the list and every other layer when shown.
		/// </summary>
		private void InitializeComponent() {
			this.SetDynamicResource(StyleProperty, "ContBack");

			ListDetail = new ListView {
				Margin = new Thickness(5),
				IsPullToRefreshEnabled = true,
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = new DataTemplate(CreateStoryCell)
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
				ItemTemplate = CreateMediaEditorTemplate()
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

	}
}
