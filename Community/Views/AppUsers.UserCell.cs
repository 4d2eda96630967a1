/*
 * Builds in code the row template for the user list. Each row is a ViewCell holding a SwipeView,
 * which wraps a two-column grid of labels bound to the row's data item. Swipe items on both sides
 * call page handlers. Bindings to item properties show or hide several swipe items and the
 * full-view icon, and each cell's Appearing event goes to Cell_Appearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Community.Services;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using Community.Models;

namespace Community.Views
{
    public partial class AppUsers : ContentPage
    {

        #region ItemTemplate
        /// <summary>
        /// Each call builds a fresh set of controls and subscribes the same page handlers again, so
        /// no control is shared between rows.
        /// </summary>
        ViewCell CreateUserCell()
        {
            // All swipe items share the red background and differ only in icon, StyleId and
            // handler.
            var swpFamily = new SwipeItem { IconImageSource = "icon_family.png", BackgroundColor = Color.Red, StyleId = "SWP_family" };
            swpFamily.Invoked += SWP_family_Invoked;

            var swpCall = new SwipeItem { IconImageSource = "icon_call.png", BackgroundColor = Color.Red, StyleId = "SWP_Call" };
            swpCall.Invoked += SWP_Call_Invoked;

            var swpWhatsApp = new SwipeItem { IconImageSource = "icon_whatsapp.png", BackgroundColor = Color.Red, StyleId = "SWP_WhatsApp" };
            swpWhatsApp.Invoked += SWP_WhatsApp_Invoked;

            var swpLogin = new SwipeItem { IconImageSource = "icon_loginas.png", BackgroundColor = Color.Red, StyleId = "SWP_Login" };
            swpLogin.Invoked += SWP_Login_Invoked;
            // The bound loginas value on the row's item decides whether this item is shown for
            // that row.
            swpLogin.SetBinding(SwipeItem.IsVisibleProperty, "loginas");

            // Reveal mode slides the content aside to expose the items, which appear in the order
            // they are added.
            var leftItems = new SwipeItems { Mode = SwipeMode.Reveal };
            leftItems.Add(swpFamily);
            leftItems.Add(swpCall);
            leftItems.Add(swpWhatsApp);
            leftItems.Add(swpLogin);

            var swpNotification = new SwipeItem { IconImageSource = "icon_notification.png", BackgroundColor = Color.Red, StyleId = "SWP_Notification" };
            swpNotification.Invoked += SWP_Notification_Invoked;

            var swpLogout = new SwipeItem { IconImageSource = "icon_logout.png", BackgroundColor = Color.Red, StyleId = "SWP_Logout" };
            swpLogout.Invoked += SWP_Logout_Invoked;
            // This item and the bulk logout item both bind to the same logout property, so they
            // always show or hide together.
            swpLogout.SetBinding(SwipeItem.IsVisibleProperty, "logout");

            var swpBulkLogout = new SwipeItem { IconImageSource = "icon_alllogout.png", BackgroundColor = Color.Red, StyleId = "SWP_BulkLogout" };
            swpBulkLogout.Invoked += SWP_BulkLogout_Invoked;
            swpBulkLogout.SetBinding(SwipeItem.IsVisibleProperty, "logout");

            var rightItems = new SwipeItems { Mode = SwipeMode.Reveal };
            rightItems.Add(swpNotification);
            rightItems.Add(swpLogout);
            rightItems.Add(swpBulkLogout);

            var imgFullView = new Image();
            // Because the style is a dynamic resource, changing the Img_DoubleTrue resource later
            // restyles rows that are already built.
            imgFullView.SetDynamicResource(VisualElement.StyleProperty, "Img_DoubleTrue");
            imgFullView.SetBinding(VisualElement.IsVisibleProperty, "fullview");

            var nameLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            // With a null format the label shows the bound value's text unchanged.
            nameLayout.Children.Add(CreateContentLabel("_membername", null));
            nameLayout.Children.Add(imgFullView);

            // The format places the bound city after a fixed prefix, and the left margin separates
            // it from the native-place label beside it.
            var lblCity = CreateContentLabel("cityname", "નિવાસી સ્થળ : {0}");
            lblCity.Margin = new Thickness(5, 0, 0, 0);

            var placeLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            placeLayout.Children.Add(CreateContentLabel("nativename", "વતન : {0}"));
            placeLayout.Children.Add(lblCity);

            var infoLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            // The bound date is shown as, for example, "Last Login : 05-Mar-2024 02:30 PM".
            infoLayout.Children.Add(CreateContentLabel("logintime", "Last Login : {0:dd-MMM-yyyy hh:mm tt}"));
            infoLayout.Children.Add(CreateContentLabel("fullmobileno", "Mo. {0}"));
            infoLayout.Children.Add(CreateContentLabel("deviceinfo", "Device : {0}"));

            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 5, 0, 5),
                Spacing = 0
            };
            detailLayout.Children.Add(nameLayout);
            detailLayout.Children.Add(placeLayout);
            detailLayout.Children.Add(infoLayout);

            var lblUserType = CreateContentLabel("usertypename", null);
            lblUserType.VerticalOptions = LayoutOptions.Center;

            var grid = new Grid();
            // As the only row, this star-sized row takes the full cell height whatever its weight.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            // The star weights 8.2 and 1.8 split the width 82 to 18, so a 400-unit row gives 328
            // units to details and 72 to the user type.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
            grid.Children.Add(detailLayout, 0, 0);
            grid.Children.Add(lblUserType, 1, 0);

            var swipeView = new SwipeView
            {
                LeftItems = leftItems,
                RightItems = rightItems,
                Content = grid
            };

            var cell = new ViewCell { View = swipeView };
            // Appearing fires when the list brings the row into view.
            cell.Appearing += Cell_Appearing;
            return cell;
        }

        Label CreateContentLabel(string path, string format)
        {
            var label = new Label();
            // The binding passes the value to String.Format as {0}, so the format string controls
            // the prefix and date layout.
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentLabel");
            return label;
        }
        #endregion ItemTemplate


    }
}
