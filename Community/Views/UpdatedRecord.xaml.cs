/*
 * Builds, in code, a page that lists grouped records under a search bar and date picker, plus a
 * hidden popup for editing a member's local-language name and a hidden busy overlay. The
 * constructor loads the XAML and keeps the item template of the XAML-loaded ListView. It then
 * replaces the page content with the layout from BuildPage, wires search and loads data. All three
 * layers sit in one AbsoluteLayout, so later children draw above earlier ones: list, then edit
 * popup, then overlay. Every event handler is attached inside BuildPage, so none can fire before
 * the controls exist.
 */
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
namespace Community.Views
{
    using System.IO;
    using ZXing.Common;
    using System.Collections.Generic;
    using ZXing.Mobile;
    using com.paytm.pgsdk;
    using System.Linq;
    using Community.Controls;
    using Community.Models;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatedRecord : ContentPage
    {
        /// <summary>
        /// Fields are assigned in BuildPage, not by XAML loading, so any handler that
        /// runs before it (for example during a base constructor) would see them null.
        /// </summary>
        private SearchBar SearchinListView;
        private CustomDatePicker PicDate;
        private Label RowCounts;
        private ListView ListDetail;
        private ContentView AddEdit_Data;
        private Label lblMemberName;
        private CustomEntry membername;
        private Image btnLanguageNameChange;
        private Button BtnSave;
        private Button BtnClose;
        private ContentView overlay;

        public UpdatedRecord()
        {
            InitializeComponent();
            // This has to run before BuildPage: once BuildPage assigns Content to the new
            // AbsoluteLayout, this cast would throw InvalidCastException. It also throws if the
            // XAML root is anything other than a ListView.
            XamlItemTemplate = ((ListView)Content).ItemTemplate;
            BuildPage();
            // Subscribed only after BuildPage, because SearchinListView is null until then and
            // subscribing earlier would throw NullReferenceException.
            SearchinListView.TextChanged += SearchinListView_TextChanged;
            // Runs last, so every control created by BuildPage already exists when it runs.
            LoadData();
        }

        private void BuildPage()
        {
            // A dynamic resource keeps tracking its key, so replacing "ContBack" in the resources
            // later restyles the page without rebuilding it.
            SetDynamicResource(VisualElement.StyleProperty, "ContBack");

            var layout = new AbsoluteLayout();

            // List area
            var listPanel = new StackLayout { Spacing = 0 };
            // Proportional bounds (0,0,1,1) with the All flag make the list panel fill the whole
            // page.
            AbsoluteLayout.SetLayoutBounds(listPanel, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listPanel, AbsoluteLayoutFlags.All);

            var searchGrid = new Grid();
            searchGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SearchBackground");
            // The 5.5-star column is the only star column, so the search bar takes all the width
            // left over. The date picker column sizes to its content, and the search button column
            // is fixed at 32 to match its WidthRequest.
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.5, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });

            SearchinListView = new SearchBar { Placeholder = "Search" };
            Grid.SetColumn(SearchinListView, 0);
            SearchinListView.SetDynamicResource(VisualElement.StyleProperty, "ThemeSearchBar");
            searchGrid.Children.Add(SearchinListView);

            var dateFrame = new Frame();
            dateFrame.SetDynamicResource(VisualElement.StyleProperty, "EditorFrame");
            Grid.SetColumn(dateFrame, 1);
            PicDate = new CustomDatePicker { Format = "dd-MMM-yyyy" };
            PicDate.SetDynamicResource(VisualElement.StyleProperty, "ObjDatePicker");
            dateFrame.Content = PicDate;
            searchGrid.Children.Add(dateFrame);

            var searchButton = new ImageButton();
            Grid.SetColumn(searchButton, 2);
            // The ImageFromResource markup extension is called directly in code with a null
            // service provider, and its result is cast to ImageSource.
            searchButton.Source = (ImageSource)new ImageFromResource { Source = "Community.Images.icon_dashboard_search.png" }.ProvideValue(null);
            searchButton.WidthRequest = 32;
            searchButton.Clicked += ImageButton_Clicked;
            searchGrid.Children.Add(searchButton);

            listPanel.Children.Add(searchGrid);

            RowCounts = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            RowCounts.SetDynamicResource(VisualElement.StyleProperty, "RowCounter");
            listPanel.Children.Add(RowCounts);

            ListDetail = new ListView
            {
                HeightRequest = 150,
                Margin = new Thickness(5),
                IsPullToRefreshEnabled = true
            };
            // The pull-to-refresh spinner follows IsBusy on the page's binding context; because
            // the binding is one way, the ListView's own IsRefreshing changes are never written
            // back to IsBusy.
            ListDetail.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
            ListDetail.ItemSelected += ListDetail_ItemSelected;
            ListDetail.Refreshing += ListDetail_Refreshing;
            ListDetail.HasUnevenRows = true;
            ListDetail.SeparatorVisibility = SeparatorVisibility.None;
            // With grouping on, ItemsSource is read as a collection of groups. Each group's
            // communityid gives its display text, and its header is built by
            // LoadGroupHeaderTemplate.
            ListDetail.IsGroupingEnabled = true;
            ListDetail.GroupDisplayBinding = new Binding("communityid");
            ListDetail.SetDynamicResource(VisualElement.StyleProperty, "ThemeListView");
            ListDetail.GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            // Rows are rendered with the template from LoadItemTemplate; the XamlItemTemplate
            // captured in the constructor is held separately.
            ListDetail.ItemTemplate = new DataTemplate(LoadItemTemplate);
            listPanel.Children.Add(ListDetail);

            layout.Children.Add(listPanel);

            // Add / edit popup
            AddEdit_Data = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                IsVisible = false
            };
            // The popup covers the whole page like the list panel. Color.FromRgba takes 0–255 ints
            // here, so an alpha of 192 is about 75% opaque grey, which dims the list behind it.
            AbsoluteLayout.SetLayoutBounds(AddEdit_Data, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(AddEdit_Data, AbsoluteLayoutFlags.All);

            // Lets the edit panel scroll when it is taller than the space available.
            var editScroll = new ScrollView { Orientation = ScrollOrientation.Vertical };

            var editPanel = new StackLayout
            {
                Padding = new Thickness(10),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };

            // Has no text here, so the popup's title is empty until it is assigned.
            lblMemberName = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            lblMemberName.SetDynamicResource(Label.TextColorProperty, "DarkTextColor");
            editPanel.Children.Add(lblMemberName);

            var localNameLabel = new Label
            {
                Text = "Name in Local Language ( e.g. રમેશ મોહનભાઈ શાહ )",
                HorizontalOptions = LayoutOptions.Start
            };
            localNameLabel.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            editPanel.Children.Add(localNameLabel);

            var namePanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Fill
            };

            var nameGrid = new Grid();
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // OnPlatform converts implicitly to GridLength when assigned, using the current
            // runtime platform. On both iOS and Android the name column is star and the second
            // column is 0 wide, so btnLanguageNameChange in column 1 gets no width.
            var nameColumnWidth = new OnPlatform<GridLength>();
            nameColumnWidth.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = GridLength.Star });
            nameColumnWidth.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = GridLength.Star });
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = nameColumnWidth });

            var languageColumnWidth = new OnPlatform<GridLength>();
            languageColumnWidth.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = new GridLength(0) });
            languageColumnWidth.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = new GridLength(0) });
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = languageColumnWidth });

            var nameFrame = new Frame();
            nameFrame.SetDynamicResource(VisualElement.StyleProperty, "EditorFrame");

            membername = new CustomEntry
            {
                Placeholder = "પુરુ નામ",
                ReturnType = ReturnType.Next
            };
            Grid.SetRow(membername, 0);
            Grid.SetColumn(membername, 0);
            // Fires when the entry loses focus, for example after the user leaves it with the Next
            // return key.
            membername.Unfocused += membername_Unfocused;
            membername.SetDynamicResource(VisualElement.StyleProperty, "ObjEntry");
            membername.Keyboard = Keyboard.Create(KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeWord);
            nameFrame.Content = membername;
            nameGrid.Children.Add(nameFrame);

            btnLanguageNameChange = new Image();
            Grid.SetRow(btnLanguageNameChange, 0);
            Grid.SetColumn(btnLanguageNameChange, 1);
            btnLanguageNameChange.SetDynamicResource(VisualElement.StyleProperty, "LanguageIcon");
            nameGrid.Children.Add(btnLanguageNameChange);

            namePanel.Children.Add(nameGrid);
            editPanel.Children.Add(namePanel);

            // The right margin of 20 shrinks the space the centred buttons are placed in, which
            // shifts them left by 10.
            var buttonPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };

            BtnSave = new Button { Text = "Save" };
            BtnSave.SetDynamicResource(VisualElement.StyleProperty, "ThemeButton");
            BtnSave.Clicked += BtnSave_Clicked;
            buttonPanel.Children.Add(BtnSave);

            BtnClose = new Button { Text = "Close" };
            BtnClose.SetDynamicResource(VisualElement.StyleProperty, "ThemeButton");
            BtnClose.Clicked += BtnClose_Clicked;
            buttonPanel.Children.Add(BtnClose);

            editPanel.Children.Add(buttonPanel);
            editScroll.Content = editPanel;
            AddEdit_Data.Content = editScroll;
            // Added after the list panel, so when IsVisible is set it draws over the list.
            layout.Children.Add(AddEdit_Data);

            // Busy overlay
            overlay = new ContentView { IsVisible = false };
            // Added last, so it draws above both the list and the popup. No layout bounds are set
            // here, so unless the ThemeOverlayWaiting style supplies them, it uses
            // AbsoluteLayout's default position and size instead of filling the page.
            overlay.SetDynamicResource(VisualElement.StyleProperty, "ThemeOverlayWaiting");

            var waitingPanel = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The indicator always runs; whether it is seen depends only on the overlay's
            // IsVisible.
            var waitingIndicator = new ActivityIndicator { IsRunning = true };
            waitingIndicator.SetDynamicResource(VisualElement.StyleProperty, "ThemeActivityIndicator");
            waitingPanel.Children.Add(waitingIndicator);

            overlay.Content = waitingPanel;
            layout.Children.Add(overlay);

            // Assigning Content drops the XAML-built ListView from the page; only the template
            // read in the constructor is kept from it.
            Content = layout;
        }
    }
}
