/*
 * Builds the page in code as an AbsoluteLayout stacking a searchable, pull-to-refresh member list
 * under two hidden full-screen pop-ups and a waiting overlay, whose visibility the event handlers
 * toggle.
 */
using Community.Controls;
using Xamarin.Forms;

namespace Community.Views
{
    public partial class AppUsers : ContentPage
    {
        private SearchBar SearchinListView;
        private Label RowCounts;
        private ListView ListDetail;
        private ContentView AddEdit_Data;
        private Label membername;
        private CustomPicker usertype;
        private Button BtnSave;
        private Button BtnClose;
        private ContentView Notification_View;
        private CustomEntry noti_title;
        private CustomEditor noti_body;
        private StackLayout STK_AppCommand;
        private CustomEntry appcommand;
        private Button BtnSend;
        private Button BtnClose1;
        private ContentView overlay;

        /// <summary>
        /// Children are added in drawing order, so the overlay added last covers both pop-ups and
        /// the list.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(VisualElement.StyleProperty, "ContBack");

            var rootLayout = new AbsoluteLayout();

            // Member list
            var listLayout = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);

            SearchinListView = new SearchBar { Placeholder = "Search" };
            SearchinListView.TextChanged += SearchinListView_TextChanged;
            SearchinListView.SetDynamicResource(VisualElement.StyleProperty, "ThemeSearchBar");
            listLayout.Children.Add(SearchinListView);

            RowCounts = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            RowCounts.SetDynamicResource(VisualElement.StyleProperty, "RowCounter");
            listLayout.Children.Add(RowCounts);

            ListDetail = new ListView
            {
                HeightRequest = 150,
                Margin = new Thickness(5),
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            ListDetail.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
            ListDetail.ItemSelected += ListDetail_ItemSelected;
            ListDetail.Refreshing += ListDetail_Refreshing;
            ListDetail.SetDynamicResource(VisualElement.StyleProperty, "ThemeListView");

            var header = new Grid();
            header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.2, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });

            var headerBox = new BoxView();
            Grid.SetColumnSpan(headerBox, 2);
            headerBox.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeader");
            header.Children.Add(headerBox);

            var headerName = new Label
            {
                Text = "Name of Person",
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(headerName, 0);
            Grid.SetColumn(headerName, 0);
            headerName.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabel");
            header.Children.Add(headerName);

            var headerType = new Label { Text = "Type" };
            Grid.SetRow(headerType, 0);
            Grid.SetColumn(headerType, 1);
            headerType.SetDynamicResource(VisualElement.StyleProperty, "ListViewHeaderLabel");
            header.Children.Add(headerType);

            ListDetail.Header = header;
            ListDetail.ItemTemplate = new DataTemplate(CreateUserCell);
            listLayout.Children.Add(ListDetail);
            rootLayout.Children.Add(listLayout);

            // Edit user type pop-up
            AddEdit_Data = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(AddEdit_Data, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(AddEdit_Data, AbsoluteLayoutFlags.All);

            var editScroll = new ScrollView { Orientation = ScrollOrientation.Vertical };
            var editLayout = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };

            var memberNameCaption = new Label
            {
                Text = "Member Name",
                HorizontalOptions = LayoutOptions.Start
            };
            memberNameCaption.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            editLayout.Children.Add(memberNameCaption);

            membername = new Label();
            membername.SetDynamicResource(Label.TextColorProperty, "DarkTextColor");
            editLayout.Children.Add(membername);

            var userTypeCaption = new Label
            {
                Text = "User Type",
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            editLayout.Children.Add(userTypeCaption);

            var userTypeFrame = new Frame();
            userTypeFrame.SetDynamicResource(VisualElement.StyleProperty, "EditorFrame");
            usertype = new CustomPicker();
            usertype.SetBinding(Picker.ItemsSourceProperty, new Binding("ModelUserType"));
            usertype.ItemDisplayBinding = new Binding("usertypename");
            usertype.SetDynamicResource(VisualElement.StyleProperty, "ObjPicker");
            userTypeFrame.Content = usertype;
            editLayout.Children.Add(userTypeFrame);

            var editButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };
            BtnSave = new Button { Text = "Save" };
            BtnSave.Clicked += BtnSave_Clicked;
            editButtons.Children.Add(BtnSave);
            BtnClose = new Button { Text = "Close" };
            BtnClose.Clicked += BtnClose_Clicked;
            editButtons.Children.Add(BtnClose);
            editLayout.Children.Add(editButtons);

            editScroll.Content = editLayout;
            AddEdit_Data.Content = editScroll;
            rootLayout.Children.Add(AddEdit_Data);

            // Notification pop-up
            Notification_View = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(Notification_View, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Notification_View, AbsoluteLayoutFlags.All);

            var notificationScroll = new ScrollView { Orientation = ScrollOrientation.Vertical };
            var notificationLayout = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };

            var titleCaption = new Label
            {
                Text = "Title",
                HorizontalOptions = LayoutOptions.Start
            };
            titleCaption.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            notificationLayout.Children.Add(titleCaption);

            var titleFrame = new Frame();
            titleFrame.SetDynamicResource(VisualElement.StyleProperty, "EditorFrame");
            noti_title = new CustomEntry();
            noti_title.SetDynamicResource(VisualElement.StyleProperty, "ObjEntry");
            titleFrame.Content = noti_title;
            notificationLayout.Children.Add(titleFrame);

            var messageCaption = new Label
            {
                Text = "Message",
                HorizontalOptions = LayoutOptions.Start
            };
            messageCaption.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            notificationLayout.Children.Add(messageCaption);

            var messageFrame = new Frame();
            messageFrame.SetDynamicResource(VisualElement.StyleProperty, "EditorFrame");
            noti_body = new CustomEditor { HeightRequest = 70 };
            noti_body.SetDynamicResource(VisualElement.StyleProperty, "ObjEdit");
            messageFrame.Content = noti_body;
            notificationLayout.Children.Add(messageFrame);

            STK_AppCommand = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                IsVisible = false
            };
            var urlCaption = new Label
            {
                Text = "URL",
                HorizontalOptions = LayoutOptions.Start
            };
            urlCaption.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            STK_AppCommand.Children.Add(urlCaption);

            var commandFrame = new Frame();
            commandFrame.SetDynamicResource(VisualElement.StyleProperty, "EditorFrame");
            appcommand = new CustomEntry { Keyboard = Keyboard.Url };
            appcommand.SetDynamicResource(VisualElement.StyleProperty, "ObjEntry");
            commandFrame.Content = appcommand;
            STK_AppCommand.Children.Add(commandFrame);
            notificationLayout.Children.Add(STK_AppCommand);

            var notificationButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };
            BtnSend = new Button { Text = "Send" };
            BtnSend.Clicked += BtnSend_Clicked;
            notificationButtons.Children.Add(BtnSend);
            BtnClose1 = new Button { Text = "Close" };
            BtnClose1.Clicked += BtnClose1_Clicked;
            notificationButtons.Children.Add(BtnClose1);
            notificationLayout.Children.Add(notificationButtons);

            notificationScroll.Content = notificationLayout;
            Notification_View.Content = notificationScroll;
            rootLayout.Children.Add(Notification_View);

            // Waiting overlay
            overlay = new ContentView { IsVisible = false };
            overlay.SetDynamicResource(VisualElement.StyleProperty, "ThemeOverlayWaiting");
            var overlayLayout = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var activity = new ActivityIndicator { IsRunning = true };
            activity.SetDynamicResource(VisualElement.StyleProperty, "ThemeActivityIndicator");
            overlayLayout.Children.Add(activity);
            overlay.Content = overlayLayout;
            rootLayout.Children.Add(overlay);

            Content = rootLayout;
        }
    }
}
