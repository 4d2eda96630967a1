/*
 * Builds a list row in code: a grid whose left column stacks bound detail labels and a place line
 * with icons, and whose right column shows an eye icon beside a count. Each label binds by
 * property path to the cell's binding context, so the row fills from whichever item the list
 * assigns. Styles come from dynamic resource keys, so they resolve from the app's resource
 * dictionaries at runtime.
 */
using Community.Controls;
using Firebase.Analytics;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http.Headers;
using Community.AppResources;
using Community.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class PersonDetails : ContentPage
    {

		#region Data Templates
		private ViewCell LoadPersonCell()
		{
			var cell = new ViewCell();
			// The handler is attached to the cell before its view is built, so it runs each time
			// this row comes into view.
			cell.Appearing += Cell_Appearing;

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 0, 5)
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The star widths split the row 8 to 2, so a 400-unit-wide row gives 320 units to the
			// details and 80 to the view count.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			var detailsStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(5, 0, 0, 5),
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
			};
			Grid.SetRow(detailsStack, 0);
			Grid.SetColumn(detailsStack, 0);
			detailsStack.Children.Add(CreateDetailLabel("communityfullname"));
			detailsStack.Children.Add(CreateDetailLabel("viewby_membername"));

			var placeStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 2
			};
			placeStack.Children.Add(CreateIcon("Img_Native"));
			placeStack.Children.Add(CreateDetailLabel("nativename"));
			placeStack.Children.Add(CreateIcon("Img_City"));
			placeStack.Children.Add(CreateDetailLabel("cityname"));
			detailsStack.Children.Add(placeStack);

			// The hh and tt specifiers give 12-hour time with AM or PM, so 14:05 shows as 02:05
			// PM.
			detailsStack.Children.Add(CreateDetailLabel("lastview", "Dt. {0:dd-MMM-yyyy hh:mm tt}"));
			grid.Children.Add(detailsStack);

			var viewsStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 2,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(viewsStack, 0);
			Grid.SetColumn(viewsStack, 1);
			viewsStack.Children.Add(CreateIcon("Img_Eye"));
			viewsStack.Children.Add(CreateDetailLabel("viewcounts"));
			grid.Children.Add(viewsStack);

			cell.View = grid;
			return cell;
		}

		private static Label CreateDetailLabel(string path, string stringFormat = null)
		{
			var label = new Label();
			// A null stringFormat shows the bound value's own text unchanged.
			label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
			label.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
			return label;
		}

		private static Image CreateIcon(string styleKey)
		{
			var image = new Image();
			// The image has no source of its own, so the style under this key must supply it.
			image.SetDynamicResource(VisualElement.StyleProperty, styleKey);
			return image;
		}
		#endregion
    }
}
