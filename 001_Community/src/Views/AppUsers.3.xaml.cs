using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Community.CustomData;
using Community.CustomServices;
using Community.Services;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using Community.Models;

namespace Community.Views
{
    public partial class AppUsers : ContentPage
    {
        List<Models.ApplicationUserList> _IlstAppUserAll = new List<Models.ApplicationUserList>();

        #region InitializeControls
        public AppUsers()
        {
            InitializeComponent();
            // CreateUserCell runs for every cell the list creates, so each row gets its own swipe
            // items and handlers.
            lvlistview.ItemTemplate = new DataTemplate(CreateUserCell);
            InitDesign();

            lvlistview.ItemsSource = _IlstAppUserAll;
            // The initial load starts from the constructor without being awaited, so the page can
            // appear with the empty list before the server answers.
            Button_Clicked(null, null);
        }
        void InitDesign()
        {
            try
            {
            }
            catch (Exception ex)
            {
                CustomMessage.DisplayAlert("Error", ex.Message);
            }
        }
        #endregion InitializeControls
        #region ItemTemplate
        ViewCell CreateUserCell()
        {
            var swpFamily = new SwipeItem { IconImageSource = "icon_family.png", BackgroundColor = Color.Red, StyleId = "SWP_family" };
            swpFamily.Invoked += SWP_family_Invoked;

            var swpCall = new SwipeItem { IconImageSource = "icon_call.png", BackgroundColor = Color.Red, StyleId = "SWP_Call" };
            swpCall.Invoked += SWP_Call_Invoked;

            var swpWhatsApp = new SwipeItem { IconImageSource = "icon_whatsapp.png", BackgroundColor = Color.Red, StyleId = "SWP_WhatsApp" };
            swpWhatsApp.Invoked += SWP_WhatsApp_Invoked;

            var swpLogin = new SwipeItem { IconImageSource = "icon_loginas.png", BackgroundColor = Color.Red, StyleId = "SWP_Login" };
            swpLogin.Invoked += SWP_Login_Invoked;
            // "Log in as" shows only for rows whose item has a true loginas property.
            swpLogin.SetBinding(SwipeItem.IsVisibleProperty, "loginas");

            // Reveal mode keeps the row content in place and slides the actions out from the left
            // edge.
            var leftItems = new SwipeItems { Mode = SwipeMode.Reveal };
            leftItems.Add(swpFamily);
            leftItems.Add(swpCall);
            leftItems.Add(swpWhatsApp);
            leftItems.Add(swpLogin);

            var swpNotification = new SwipeItem { IconImageSource = "icon_notification.png", BackgroundColor = Color.Red, StyleId = "SWP_Notification" };
            swpNotification.Invoked += SWP_Notification_Invoked;

            var swpLogout = new SwipeItem { IconImageSource = "icon_logout.png", BackgroundColor = Color.Red, StyleId = "SWP_Logout" };
            swpLogout.Invoked += SWP_Logout_Invoked;
            // The single logout and the bulk logout share the item's logout flag, so both show or
            // hide together.
            swpLogout.SetBinding(SwipeItem.IsVisibleProperty, "logout");

            var swpBulkLogout = new SwipeItem { IconImageSource = "icon_alllogout.png", BackgroundColor = Color.Red, StyleId = "SWP_BulkLogout" };
            swpBulkLogout.Invoked += SWP_BulkLogout_Invoked;
            swpBulkLogout.SetBinding(SwipeItem.IsVisibleProperty, "logout");

            var rightItems = new SwipeItems { Mode = SwipeMode.Reveal };
            rightItems.Add(swpNotification);
            rightItems.Add(swpLogout);
            rightItems.Add(swpBulkLogout);

            var imgFullView = new Image();
            imgFullView.SetDynamicResource(VisualElement.StyleProperty, "Img_DoubleTrue");
            // The full-view marker after the name appears only when the item's fullview is true.
            imgFullView.SetBinding(VisualElement.IsVisibleProperty, "fullview");

            var nameLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            nameLayout.Children.Add(CreateContentLabel("_membername", null));
            nameLayout.Children.Add(imgFullView);

            var lblCity = CreateContentLabel("cityname", "નિવાસી સ્થળ : {0}");
            lblCity.Margin = new Thickness(5, 0, 0, 0);

            var placeLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            placeLayout.Children.Add(CreateContentLabel("nativename", "વતન : {0}"));
            placeLayout.Children.Add(lblCity);

            var infoLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            // The bound date is shown as, for example, "Last Login : 05-Mar-2024 14:30 PM". HH is
            // the 24-hour hour, so tt repeats the AM/PM marker after it.
            infoLayout.Children.Add(CreateContentLabel("logintime", "Last Login : {0:dd-MMM-yyyy HH:mm tt}"));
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
            // A single row holds the details and the role side by side. The 8.2 and 1.8 star
            // widths split the row 82% to 18%.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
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
            // Every created cell subscribes to Appearing.
            cell.Appearing += Cell_Appearing;
            return cell;
        }

        Label CreateContentLabel(string path, string format)
        {
            var label = new Label();
            // With a null format the bound value is shown as is. The style is a dynamic resource,
            // so changing it at runtime restyles existing labels.
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentLabel");
            return label;
        }
        #endregion ItemTemplate
        #region Button_Clicked
        public async void Button_Clicked(object sender, EventArgs e)
        {
            IEnumerable<KeyValuePair<string, string>> qparams = new List<KeyValuePair<string, string>>
                                    {
                                        new KeyValuePair<string, string>("applicationid", Config._AppId),
                                        new KeyValuePair<string, string>("usertypeid", "1,2,3,4,5,6,7"),
                                        new KeyValuePair<string, string>("ignoreusertype", "false"),
                                        new KeyValuePair<string, string>("ignorefilter", "true"),
                                        new KeyValuePair<string, string>("status", "0"),
                                    };
            string _url = "/api/application/applicationuserlist?" + Utils.GetQueryString(qparams);
            RequestResult<List<Models.ApplicationUserList>> _LUser = await ResponseHelper.Get<List<Models.ApplicationUserList>>(Config.RequestProvider, APITransaction("GET", 0, _url));
            if (_LUser != null)
            {
                // An expired token logs the user out and stops here, so the list keeps whatever it
                // showed before.
                if (_LUser.StatusCode == Enums.HttpStatusCodes.TokenExpired)
                {
                    await App.LogOut();
                    return;
                }

                // A warning, a not-found reply or a failure leaves the current rows in place
                // rather than clearing them.
                if (_LUser.ResultType == Enums.ApiResultTypes.Success && _LUser.ResultData != null)
                {
                    // ItemsSource is cleared and then reassigned because a plain List raises no
                    // change notifications. Assigning the new list alone might not redraw the
                    // rows.
                    lvlistview.ItemsSource = null;
                    _IlstAppUserAll = _LUser.ResultData;
                    lvlistview.ItemsSource = _IlstAppUserAll;

                    // Removing the handler before adding it keeps exactly one Refreshing
                    // subscription, no matter how many times a load succeeds.
                    lvlistview.Refreshing -= LvCatRef_Refreshing;
                    lvlistview.Refreshing += LvCatRef_Refreshing;
                }
                else if (_LUser.StatusCode == Enums.HttpStatusCodes.NotFound || _LUser.ResultType == Enums.ApiResultTypes.Warning)
                {
                }
            }
        }

        public async void Button_add(object sender, EventArgs e)
        {
            // Everything below runs only when the add-visibility setting parses to exactly 1. Any
            // other number does nothing, silently.
            if (byte.Parse(Config._ModuleUserVisibility._addvisible) == 1)
            {

                IEnumerable<KeyValuePair<string, string>> qparams = new List<KeyValuePair<string, string>>
                       {
                           new KeyValuePair<string, string>("applicationid", Config._AppId),
                           new KeyValuePair<string, string>("usertypeid", "1,2,3,4,5,6,7"),
                           new KeyValuePair<string, string>("ignoreusertype", "false"),
                           new KeyValuePair<string, string>("ignorefilter", "false"),
                           new KeyValuePair<string, string>("status", "0"),
                       };
                string _url = "/api/application/applicationuserlist?" + Utils.GetQueryString(qparams);
                RequestResult<List<Models.ApplicationUserList>> _LUser = await ResponseHelper.Get<List<Models.ApplicationUserList>>(Config.RequestProvider, APITransaction("GET", 0, _url));
                if (_LUser != null)
                {
                    if (_LUser.StatusCode == Enums.HttpStatusCodes.TokenExpired)
                    {
                        await App.LogOut();
                        return;
                    }

                    if (_LUser.ResultType == Enums.ApiResultTypes.Success && _LUser.ResultData != null)
                    {

                        // Both settings are parsed as byte, so each must be a whole number from 0
                        // to 255 or byte.Parse throws. The block only triggers when the count
                        // equals the limit exactly. For example, a limit of "50" with 50 members
                        // returned and approval set to "0" shows the alert and stops.
                        if (_LUser.ResultData.Count() == byte.Parse(Config._MaxMemberLimit)
                             && byte.Parse(Config._ApprovalRequired) == 0)
                        {
                            await CustomMessage.DisplayAlertError("Error", "You have reached limit. please contact to admin.");
                            return;
                        }

                        // The limit was not hit, so txtest1 is hidden and txtest2 is shown.
                        txtest1.IsVisible = false;
                        txtest2.IsVisible = true;
                    }
                }
            }
        }
        #endregion Button_Clicked



        async void LvCatRef_Refreshing(object sender, EventArgs e)
        {
            // A pull-to-refresh reruns the full page load with the same query.
            Button_Clicked(null, null);
        }


    }
}
