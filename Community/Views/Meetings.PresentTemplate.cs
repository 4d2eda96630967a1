/*
 * Builds the row template for a list view: each row shows three bound text values (membername,
 * nativename, cityname) separated by commas on one line, with a bound time value beneath it. All
 * labels take the "ListViewContentDetails" style from the page resources. Every cell the template
 * creates subscribes its Appearing event to this page's Cell_Appearing handler.
 */
using Community.Constants;
using Community.CustomEventArgs;
using Community.Events;
using Community.Helpers;
using Community.Models;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class Meetings : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs once per cell, so each row gets its own labels, layouts and
            // Appearing subscription rather than sharing instances.
            DataTemplate memberTemplate = new DataTemplate(() =>
            {
                var membername = new Label();
                membername.SetBinding(Label.TextProperty, "membername");
                // A dynamic resource lookup means a later change to "ListViewContentDetails" in
                // the resource dictionary restyles existing rows too.
                membername.SetDynamicResource(Label.StyleProperty, "ListViewContentDetails");

                var memberComma = new Label();
                memberComma.Text = ",";
                memberComma.SetDynamicResource(Label.StyleProperty, "ListViewContentDetails");

                var nativename = new Label();
                nativename.SetBinding(Label.TextProperty, "nativename");
                nativename.SetDynamicResource(Label.StyleProperty, "ListViewContentDetails");
                // With the row spacing at zero, this left margin is the only gap between the comma
                // and the next value.
                nativename.Margin = new Thickness(10, 0, 0, 0);

                var nativeComma = new Label();
                nativeComma.Text = ",";
                nativeComma.SetDynamicResource(Label.StyleProperty, "ListViewContentDetails");

                var cityname = new Label();
                cityname.SetBinding(Label.TextProperty, "cityname");
                cityname.SetDynamicResource(Label.StyleProperty, "ListViewContentDetails");
                cityname.Margin = new Thickness(10, 0, 0, 0);

                StackLayout horizontalLayout = new StackLayout();
                horizontalLayout.Orientation = StackOrientation.Horizontal;
                // Zero spacing keeps each comma flush against the text before it.
                horizontalLayout.Spacing = 0;
                horizontalLayout.Children.Add(membername);
                horizontalLayout.Children.Add(memberComma);
                horizontalLayout.Children.Add(nativename);
                horizontalLayout.Children.Add(nativeComma);
                horizontalLayout.Children.Add(cityname);

                StackLayout VerticalLayout = new StackLayout();
                VerticalLayout.Orientation = StackOrientation.Vertical;
                VerticalLayout.Margin = new Thickness(5, 0, 0, 5);
                VerticalLayout.VerticalOptions = LayoutOptions.Center;
                VerticalLayout.Spacing = 0;
                VerticalLayout.Children.Add(horizontalLayout);

                var presenttime = new Label();
                // The binding path includes the leading underscore, so the bound item's property
                // must carry that exact name.
                presenttime.SetBinding(Label.TextProperty, "_presenttime");
                presenttime.SetDynamicResource(Label.StyleProperty, "ListViewContentDetails");
                presenttime.Margin = new Thickness(10, 0, 0, 0);
                VerticalLayout.Children.Add(presenttime);

                Grid grid = new Grid();
                grid.VerticalOptions = LayoutOptions.Center;
                grid.Margin = new Thickness(0, 0, 0, 5);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // With only one column, the star weight of 10 has no relative effect; the column
                // simply fills the full width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.Children.Add(VerticalLayout, 0, 0);

                ViewCell cell = new ViewCell();
                // The handler is attached per cell, so it fires for each row as that row appears.
                cell.Appearing += Cell_Appearing;
                cell.View = grid;
                return cell;
            });
            return memberTemplate;
        }
    }
}
