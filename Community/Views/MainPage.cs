/*
 * Builds the signed-in shell as a FlyoutPage: a ListView of six HomeMenuItems, shown by Title,
 * sits in the Flyout, and the Detail starts as the dashboard inside a NavigationPage. Choosing an
 * item replaces the whole Detail with a new NavigationPage around a new page, so each choice
 * starts a fresh back stack.
 */
using System;
using System.Collections.Generic;
using Community.Models;
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// The app's shell once signed in: the menu of HomeMenuItems beside the page it opens,
    /// the dashboard first.
    /// </summary>
    public class MainPage : FlyoutPage
    {
        public MainPage()
        {
            var menu = new ListView
            {
                ItemsSource = new List<HomeMenuItem>
                {
                    new HomeMenuItem { Id = 0, Title = "Dashboard" },
                    new HomeMenuItem { Id = 1, Title = "Meetings", TargetType = typeof(Meetings) },
                    new HomeMenuItem { Id = 2, Title = AppResources.Resources.Menu08, TargetType = typeof(AppUsers) },
                    new HomeMenuItem { Id = 3, Title = "Cities", TargetType = typeof(CityMst) },
                    new HomeMenuItem { Id = 4, Title = "Updated records", TargetType = typeof(UpdatedRecord) },
                    new HomeMenuItem { Id = 5, Title = AppResources.Resources.OptOut, TargetType = typeof(Optout) },
                },
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(HomeMenuItem.Title));
                    return cell;
                }),
            };
            menu.ItemSelected += (s, e) =>
            {
                if (e.SelectedItem is HomeMenuItem item)
                {
                    // Activator picks the TargetType constructor whose parameters match item.args,
                    // so each listed page type needs a constructor of that shape.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType, item.args));
                    IsPresented = false;
                    // Clearing the selection lets the same item be chosen again; it re-raises
                    // ItemSelected with a null item, which the pattern test above skips.
                    menu.SelectedItem = null;
                }
            };
            Flyout = new ContentPage { Title = "Menu", Content = menu };
            Detail = new NavigationPage(new DashBoard());
        }
    }
}
