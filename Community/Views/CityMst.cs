/*
 * Builds a city list page entirely in code: a grouped, searchable, pull-to-refresh list, an add
 * button, and three overlays (an add/edit form, a city-info editor and a busy spinner) stacked in
 * one AbsoluteLayout. Each panel is shown or hidden through IsVisible. Save and delete copy the
 * form fields into a CityMstModel, send it through RESTServices and then pop the page. Any
 * exception becomes a short platform alert instead of crashing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Community.ViewModels;
using Community.Models;

using System.Reflection;
using Newtonsoft.Json;
using Community.Services;
using Community.AppResources;

using Community.Controls;

namespace Community.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CityMst : ContentPage
	{		
		SearchBar SearchinListView;
		Label RowCounts;
		ListView ListDetail;
		StackLayout FloatingActionButton;
		ContentView AddEdit_Data;
		ImageButton BtnCityInfo;
		CustomEntry cityname;
		CustomEntry statename;
		Label LBLCountryCode;
		CustomPicker country;
		CustomEntry countrycode;
		Entry mobiledigit;
		Switch isNative;
		Switch isResident;
		Switch isSignup;
		Button BtnSave;
		Button BtnDelete;
		Button BtnClose;
		ContentView View_CityInfo;
		CustomEditor txtcityinfo;
		Button BtnOkCityInfo;
		ContentView overlay;

		public CityMst ()
		{
			InitializeComponent ();
			Title = "Cities";
			BindingContext = this;
			// Only user types 0 and 2 see the add button; for other types it stays hidden as
			// created in InitializeComponent.
			if (InitData.UserType == 0 || InitData.UserType == 2)
			{
				FloatingActionButton.IsVisible = true;
			}
			// The list (re)loads each time it shows, also on return from the city form.
			Appearing += CityMst_Appearing;
		}

		/// <summary>
		/// Later children of the AbsoluteLayout draw above earlier ones, so the form, the info
		/// panel and the busy overlay cover the list when made visible; bounds (0,0,1,1) with all
		/// proportional flags make each fill the page.
		/// </summary>
		private void InitializeComponent()
		{
			this.SetDynamicResource(StyleProperty, "ContBack");

			// City list
			SearchinListView = new SearchBar { Placeholder = "Search" };
			SearchinListView.TextChanged += SearchinListView_TextChanged;
			SearchinListView.SetDynamicResource(StyleProperty, "ThemeSearchBar");

			RowCounts = new Label { HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 10, 0) };
			RowCounts.SetDynamicResource(StyleProperty, "LabelTextStyle1");

			ListDetail = new ListView
			{
				HeightRequest = 150,
				Margin = new Thickness(5),
				IsPullToRefreshEnabled = true,
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None,
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("CountryCode"),
				GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderCell),
				ItemTemplate = new DataTemplate(LoadItemCell)
			};
			ListDetail.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
			ListDetail.ItemSelected += ListDetail_ItemSelected;
			ListDetail.Refreshing += ListDetail_Refreshing;
			ListDetail.SetDynamicResource(StyleProperty, "ThemeListView");

			var listLayout = new StackLayout { Spacing = 0, Children = { SearchinListView, RowCounts, ListDetail } };
			AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);

			// Add button
			var addButton = new Button { Image = "icon_add.png", BorderColor = Color.Transparent, BackgroundColor = Color.Transparent };
			addButton.Clicked += FloatingActionButton_Clicked;
			FloatingActionButton = new StackLayout { IsVisible = false, Children = { addButton } };
			AbsoluteLayout.SetLayoutFlags(FloatingActionButton, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(FloatingActionButton, new Rectangle(0.95, 1.75, 0.18, 0.5));

			// Add / edit form
			var cityNameLabel = CreateEntryLabel("City Name");
			cityNameLabel.HorizontalOptions = LayoutOptions.Start;
			cityNameLabel.VerticalOptions = LayoutOptions.Center;
			BtnCityInfo = new ImageButton { Source = "icon_info.png", WidthRequest = 24, HeightRequest = 24 };
			BtnCityInfo.Clicked += BtnCityInfo_Clicked;
			var cityNameHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, Children = { cityNameLabel, BtnCityInfo } };

			cityname = new CustomEntry { Placeholder = "e.g. વડોદરા", Keyboard = Xamarin.Forms.Keyboard.Default };
			cityname.SetDynamicResource(StyleProperty, "ObjEntry");

			statename = new CustomEntry { Placeholder = "e.g. ગુજરાત", Keyboard = Xamarin.Forms.Keyboard.Default };
			statename.SetDynamicResource(StyleProperty, "ObjEntry");
			var stateLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Children = { CreateEntryLabel("State"), CreateEditorFrame(statename) }
			};
			Grid.SetRow(stateLayout, 0);
			Grid.SetColumn(stateLayout, 0);

			LBLCountryCode = CreateEntryLabel(null);
			country = new CustomPicker { ItemDisplayBinding = new Binding("country") };
			country.SetDynamicResource(StyleProperty, "ObjPicker");
			country.SetBinding(Picker.ItemsSourceProperty, "ClassCountry");
			country.SelectedIndexChanged += country_SelectedIndexChanged;
			var countryLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Children =
				{
					new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5, Children = { CreateEntryLabel("Country"), LBLCountryCode } },
					CreateEditorFrame(country)
				}
			};
			Grid.SetRow(countryLayout, 0);
			Grid.SetColumn(countryLayout, 1);

			var stateCountryGrid = new Grid
			{
				RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }
				},
				Children = { stateLayout, countryLayout }
			};

			countrycode = new CustomEntry { Placeholder = "e.g. 91", Keyboard = Xamarin.Forms.Keyboard.Numeric, MaxLength = 3 };
			countrycode.SetDynamicResource(StyleProperty, "ObjEntry");
			var countryCodeLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Children = { CreateEntryLabel("Country Code"), CreateEditorFrame(countrycode) }
			};
			Grid.SetRow(countryCodeLayout, 0);
			Grid.SetColumn(countryCodeLayout, 0);

			var mobileDigitLabel = CreateEntryLabel("No of Digit in Mobile #");
			Grid.SetRow(mobileDigitLabel, 0);
			Grid.SetColumn(mobileDigitLabel, 1);
			mobiledigit = new Entry { Placeholder = "10", Keyboard = Xamarin.Forms.Keyboard.Numeric, MaxLength = 2 };
			mobiledigit.SetDynamicResource(StyleProperty, "ObjEntry");
			var mobileDigitFrame = CreateEditorFrame(mobiledigit);
			Grid.SetRow(mobileDigitFrame, 1);
			Grid.SetColumn(mobileDigitFrame, 1);
			var mobileDigitLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Children = { mobileDigitLabel, mobileDigitFrame }
			};
			Grid.SetRow(mobileDigitLayout, 0);
			Grid.SetColumn(mobileDigitLayout, 1);

			var phoneGrid = new Grid
			{
				IsVisible = false,
				RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }
				},
				Children = { countryCodeLayout, mobileDigitLayout }
			};

			var nativeLabel = CreateEntryLabel("Native");
			nativeLabel.VerticalTextAlignment = TextAlignment.Center;
			isNative = new Switch { IsEnabled = false };
			var residentLabel = CreateEntryLabel("Resident");
			residentLabel.VerticalTextAlignment = TextAlignment.Center;
			isResident = new Switch();
			var signupLabel = CreateEntryLabel("Sign Up City");
			signupLabel.VerticalTextAlignment = TextAlignment.Center;
			isSignup = new Switch();

			var flagsGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(200) }
				}
			};
			flagsGrid.Children.Add(nativeLabel, 0, 0);
			flagsGrid.Children.Add(isNative, 1, 0);
			flagsGrid.Children.Add(residentLabel, 0, 1);
			flagsGrid.Children.Add(isResident, 1, 1);
			flagsGrid.Children.Add(signupLabel, 0, 2);
			flagsGrid.Children.Add(isSignup, 1, 2);

			BtnSave = new Button { Text = AppResources.Resources.BTNSave };
			BtnSave.Clicked += BtnSave_Clicked;
			BtnDelete = new Button { Text = AppResources.Resources.BTNDelete, IsVisible = false };
			BtnDelete.Clicked += BtnDelete_Clicked;
			BtnClose = new Button { Text = AppResources.Resources.BTNClose };
			BtnClose.Clicked += BtnClose_Clicked;
			var buttonLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 20, 0),
				Children = { BtnSave, BtnDelete, BtnClose }
			};

			AddEdit_Data = new ContentView
			{
				BackgroundColor = Color.FromHex("#C0808080"),
				IsVisible = false,
				Content = new ScrollView
				{
					Orientation = ScrollOrientation.Vertical,
					Content = new StackLayout
					{
						Padding = new Thickness(10),
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.Center,
						Margin = new Thickness(20, 0, 20, 0),
						Children = { cityNameHeader, CreateEditorFrame(cityname), stateCountryGrid, phoneGrid, flagsGrid, buttonLayout }
					}
				}
			};
			AbsoluteLayout.SetLayoutBounds(AddEdit_Data, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(AddEdit_Data, AbsoluteLayoutFlags.All);

			// City info popup
			txtcityinfo = new CustomEditor { Keyboard = Xamarin.Forms.Keyboard.Default, HeightRequest = 400 };
			txtcityinfo.SetDynamicResource(StyleProperty, "ObjEdit");
			BtnOkCityInfo = new Button { Text = "Ok", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
			BtnOkCityInfo.SetDynamicResource(StyleProperty, "ThemeButton");
			BtnOkCityInfo.Clicked += BtnOkCityInfo_Clicked;

			View_CityInfo = new ContentView
			{
				BackgroundColor = Color.FromHex("#C0808080"),
				IsVisible = false,
				Content = new ScrollView
				{
					Orientation = ScrollOrientation.Vertical,
					Content = new StackLayout
					{
						Padding = new Thickness(10),
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.Center,
						Margin = new Thickness(20, 0, 20, 0),
						Children = { CreateEditorFrame(txtcityinfo), BtnOkCityInfo }
					}
				}
			};
			AbsoluteLayout.SetLayoutBounds(View_CityInfo, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(View_CityInfo, AbsoluteLayoutFlags.All);

			// Busy overlay
			overlay = new ContentView
			{
				BackgroundColor = Color.FromHex("#C0808080"),
				IsVisible = false,
				Content = new StackLayout
				{
					Padding = new Thickness(10),
					BackgroundColor = Color.White,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Children = { new ActivityIndicator { Color = Color.Blue, IsRunning = true } }
				}
			};
			AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.All);

			Content = new AbsoluteLayout
			{
				Children = { listLayout, FloatingActionButton, AddEdit_Data, View_CityInfo, overlay }
			};
		}

		/// <summary>
		/// A null text gives an empty label, as used for LBLCountryCode.
		/// </summary>
		private Label CreateEntryLabel(string text)
		{
			var label = new Label { Text = text };
			label.SetDynamicResource(StyleProperty, "EntryLabel");
			return label;
		}

		private Frame CreateEditorFrame(View content)
		{
			var frame = new Frame { Content = content };
			frame.SetDynamicResource(StyleProperty, "EditorFrame");
			return frame;
		}

		#region AddEdit
		/// <summary>
		/// The info text stays in txtcityinfo between openings and is sent with the city on save.
		/// </summary>
		private async void BtnCityInfo_Clicked(object sender, EventArgs e)
		{
			try
			{
				txtcityinfo.Keyboard = Xamarin.Forms.Keyboard.Default;
				txtcityinfo.HeightRequest = 400;
				this.View_CityInfo.IsVisible = true;
				
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert(ex.Message + "\n" + ex.TargetSite);
			}
		}
		private async void BtnOkCityInfo_Clicked(object sender, EventArgs e)
		{
			try
			{				
				txtcityinfo.Keyboard = Xamarin.Forms.Keyboard.Default;
				// -1 restores automatic height, undoing the 400 set when the panel opened.
				txtcityinfo.HeightRequest = -1;
				this.View_CityInfo.IsVisible = false;
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert(ex.Message + "\n" + ex.TargetSite);
			}
		}
		private async void BtnSave_Clicked(object sender, EventArgs e)
		{
			try
			{
				// BindingContext is the page, so IsBusy also drives the list's IsRefreshing
				// binding.
				IsBusy = true;
				RESTServices _RestApp = new RESTServices();
				string countryCode = "+" + countrycode.Text;
				string mob = mobiledigit.Text;

				// If the typed code differs from the countryCode field, the digit count is
				// dropped: field 91 and typed 44 compare "+44" with "+91", so MobileDigit is sent
				// as "".
				if (countryCode != "+" + this.countryCode) {
					mob = "";
				}

				// A missing or non-numeric uid throws here and ends in the alert below; the model
				// stores the field's country code, not the typed one.
				CityMstModel _CityMstModel = new CityMstModel()
				{
					uid = int.Parse(this.BindingContext.GetType().GetProperty("uid").GetValue(this.BindingContext, null).ToString()),
					CityName = cityname.Text,
					stateName = statename.Text,
					CountryCode = this.countryCode,
					MobileDigit = mob,
					isNative = isNative.IsToggled,
					isResident = isResident.IsToggled,
                    isSignup = isSignup.IsToggled,
                    CityInfo = this.txtcityinfo.Text
                };
				
				await _RestApp.InsertCityMstDetailsAsync(_CityMstModel);
				await Navigation.PopAsync();

			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert(ex.Message);
			}
			// Runs after success or failure, because the catch does not rethrow.
			IsBusy = false;
		}
		private async void BtnDelete_Clicked(object sender, EventArgs e)
		{
			try
			{				
				// Without a city name, delete stops, alerts and refocuses the entry after one
				// second.
				if (string.IsNullOrWhiteSpace(cityname.Text))
				{				
					cityname.Focus();
					DependencyService.Get<IMessage>().ShortAlert(AppResources.Resources.RegVldSelectCityName);
					await Task.Delay(1000);
					cityname.Focus();
					return;
				}
				RESTServices _RestApp = new RESTServices();

				// Only uid and CityName are sent for a delete.
				CityMstModel _CityMstModel = new CityMstModel()
				{
					uid = int.Parse(this.BindingContext.GetType().GetProperty("uid").GetValue(this.BindingContext, null).ToString()),
					CityName = cityname.Text,
									
				};

				await _RestApp.DeleteCityMstDetailsAsync(_CityMstModel);
				await Navigation.PopAsync();

			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert(ex.Message);
			}
		}
		/// <summary>
		/// Leaves without saving anything.
		/// </summary>
		private async void BtnClose_Clicked(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PopAsync();
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert(ex.Message + "\n" + ex.TargetSite);
			}
		}
		#endregion
    }
}
