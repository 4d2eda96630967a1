/*
 * Runs the city list and the add/edit form from one page class. On appearing, LoadData fetches the
 * countries and then the cities of the current community, keeps the full city list and hands it to
 * ShowCities, which groups the cities by country code. Search text filters that kept list locally
 * and regroups it. Tapping a row or the add button pushes a new instance built by the private
 * constructor, which receives the current country list. Row colours alternate through one toggle
 * shared by every cell, which ShowCities resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Community.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Community.Views
{
	public partial class CityMst : ContentPage
	{
		/// <summary>
		/// The cities of one country code, the list's group.
		/// </summary>
		private class CityGroup : List<ModelCityMst>
		{
			public string CountryCode { get; set; }
			/// <summary>
			/// Header text the group cell binds to: three cities with code 44 give "+44 (3)".
			/// </summary>
			public string _header { get; set; }
		}

		string countryCode = "";
		/// <summary>
		/// The last loaded cities, which search filters without asking the server; null before the
		/// first load completes.
		/// </summary>
		List<ModelCityMst> ListViewData;
		/// <summary>
		/// Replaced on each load and handed to every form page pushed from the list.
		/// </summary>
		List<ClassCityMst> Countries;
		/// <summary>
		/// One toggle shared by all cells, flipped as each new cell first appears.
		/// </summary>
		bool isRowEven;

		/// <summary>
		/// The page is its own BindingContext: uid is the city the form edits (0 adds one) and
		/// ClassCountry the country picker's list.
		/// </summary>
		public int uid { get; set; }
		/// <summary>
		/// Exposes Countries to the picker binding; LoadData raises the change after replacing the
		/// list so the picker rereads it.
		/// </summary>
		public IList ClassCountry
		{
			get
			{
				return Countries;
			}
		}

		/// <summary>
		/// The add / edit form for one city, pushed over the list; Save, Delete and Close pop it
		/// and the list reloads as it appears again.
		/// </summary>
		private CityMst(ModelCityMst city, List<ClassCityMst> countries)
		{
			InitializeComponent();
			Countries = countries;
			BindingContext = this;
			Title = "City";
			// A null city means adding: the fields stay empty, uid stays 0 and Delete stays
			// hidden.
			if (city != null)
			{
				uid = (int)city.cityid;
				cityname.Text = city.cityname;
				statename.Text = city.statename;
				// FindIndex gives -1 when no country matches, and a null list also gives -1
				// through ??, leaving the picker unselected.
				country.SelectedIndex = Countries?.FindIndex(x => x.countrycode == city.countrycode) ?? -1;
				// Set after the country picker, so the city's own digit count wins over any value
				// the picker's change handler copies in.
				mobiledigit.Text = city._mobiledigit.ToString();
				isNative.IsToggled = city.isnative;
				isResident.IsToggled = city.isresident;
				isSignup.IsToggled = city.issignup;
				txtcityinfo.Text = city.cityinfo;
				BtnDelete.IsVisible = true;
			}
			AddEdit_Data.IsVisible = true;
		}

		private void CityMst_Appearing(object sender, EventArgs e)
		{
			LoadData();
		}

		/// <summary>
		/// Both requests share one client; any failure is swallowed, leaving the previous list on
		/// screen, and the overlay is hidden either way.
		/// </summary>
		private async void LoadData()
		{
			overlay.IsVisible = true;
			try
			{
				var httpClient = new HttpClient();
				// Single quotes in the name are doubled so it stays one quoted argument; a null
				// name becomes an empty pair of quotes.
				var response = await httpClient.GetAsync(InitData.URL + "sql?query=GetAllCountryCode '" + InitData.AppsIdentityName?.Replace("'", "''") + "'");
				Countries = JsonConvert.DeserializeObject<List<ClassCityMst>>(await response.Content.ReadAsStringAsync());
				OnPropertyChanged(nameof(ClassCountry));

				var values = new FormUrlEncodedContent(new[]
				{
					new KeyValuePair<string, string>("communityid", InitData.CommunityID.ToString())
				});
				response = await httpClient.PostAsync(InitData.URL + "city/GetCity", values);
				ListViewData = JsonConvert.DeserializeObject<List<ModelCityMst>>(await response.Content.ReadAsStringAsync());
				ShowCities(ListViewData);
			}
			catch (Exception)
			{
			}
			overlay.IsVisible = false;
		}

		/// <summary>
		/// Shows the cities grouped by country code, each header with its number of cities.
		/// </summary>
		private void ShowCities(IEnumerable<ModelCityMst> cities)
		{
			// Resetting here makes each new list start with the even-row colour.
			isRowEven = false;
			var groups = new List<CityGroup>();
			// GroupBy keeps the groups in the order each code first appears, and keeps each
			// group's cities in list order.
			foreach (var g in cities.GroupBy(x => x.countrycode))
			{
				var group = new CityGroup { CountryCode = g.Key, _header = string.Format("+{0} ({1})", g.Key, g.Count()) };
				group.AddRange(g);
				groups.Add(group);
			}
			ListDetail.ItemsSource = groups;
			// The count covers every city passed in across all groups; a filtered sequence is
			// enumerated again here.
			RowCounts.Text = string.Format("{0} {1}", cities.Count(), AppResources.Resources.NoOfRecords);
		}

		private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Nothing to filter before the first load.
			if (ListViewData == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				ShowCities(ListViewData);
			}
			else
			{
				// Matches the typed text anywhere in the city or state name, ignoring case through
				// ToUpper; a null name counts as empty.
				ShowCities(ListViewData.Where(x => (x.cityname ?? "").ToUpper().Contains(e.NewTextValue.ToUpper()) || (x.statename ?? "").ToUpper().Contains(e.NewTextValue.ToUpper())));
			}
		}

		private ViewCell LoadGroupHeaderCell()
		{
			var label = new Label { Margin = new Thickness(5, 0, 0, 0), VerticalOptions = LayoutOptions.Center };
			label.SetBinding(Label.TextProperty, "_header");
			label.SetDynamicResource(StyleProperty, "ListViewHeaderLabel");
			return new ViewCell { View = new StackLayout { Children = { label } } };
		}

		private ViewCell LoadItemCell()
		{
			var name = new Label();
			name.SetBinding(Label.TextProperty, "fullcityname");
			name.SetDynamicResource(StyleProperty, "ListViewContentTitle");
			var counts = new Label();
			// Both counts go into one label: 12 and 40 give "Families : 12  Persons : 40".
			counts.SetBinding(Label.TextProperty, new MultiBinding
			{
				Bindings = { new Binding("familycount"), new Binding("personscount") },
				StringFormat = "Families : {0}  Persons : {1}"
			});
			counts.SetDynamicResource(StyleProperty, "ListViewContentDetails");
			var cell = new ViewCell { View = new StackLayout { Margin = new Thickness(5), Spacing = 0, Children = { name, counts } } };
			cell.Appearing += Cell_Appearing;
			return cell;
		}

		private void Cell_Appearing(object sender, EventArgs e)
		{
			var view = ((ViewCell)sender).View;
			// Only a cell still at the default colour is painted, so a reappearing cell keeps its
			// colour and leaves the toggle alone; colours follow the order in which cells first
			// appear.
			if (view != null && view.BackgroundColor == Color.Default)
			{
				view.BackgroundColor = Color.FromHex(Application.Current.Resources[isRowEven ? "ListviewOddRow" : "ListviewEvenRow"].ToString());
				isRowEven = !isRowEven;
			}
		}

		private async void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
				// Clearing the selection lets the same row be tapped again; the null selection
				// this raises is skipped by the check above.
				ListDetail.SelectedItem = null;
				await Navigation.PushAsync(new CityMst((ModelCityMst)e.SelectedItem, Countries));
			}
		}

		private void ListDetail_Refreshing(object sender, EventArgs e)
		{
			// LoadData returns at its first await, so IsBusy is reset before the data arrives.
			IsBusy = true;
			LoadData();
			IsBusy = false;
		}

		private async void FloatingActionButton_Clicked(object sender, EventArgs e)
		{
			// Passing null opens the form empty for a new city.
			await Navigation.PushAsync(new CityMst(null, Countries));
		}

		private void country_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The pattern skips a null selection, such as index -1.
			if (country.SelectedItem is ClassCityMst item)
			{
				countryCode = item.countrycode;
				LBLCountryCode.Text = "+" + item.countrycode;
				countrycode.Text = item.countrycode;
				// The cast to int drops any fraction before the digit count is shown.
				mobiledigit.Text = ((int)item.mobiledigit).ToString();
			}
		}
	}
}
