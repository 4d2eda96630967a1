/*
 * Builds the dashboard page in code, stacking the member header, a three-column tile grid and
 * three hidden overlays in one absolute layout.
 */
using Community.AppResources;
using Community.Model;
using Community.Services;
using System;
using System.Net.NetworkInformation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Lang = Community.AppResources.Resources;
namespace Community.Views
{
    [XamlFilePath("Views/DashBoard.xaml")]
    public partial class DashBoard : ContentPage
    {
        /// <summary>
        /// Children added later draw on top, so the busy overlay covers everything else when it is
        /// shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetDynamicResource(VisualElement.StyleProperty, "ContBack");

            var rootLayout = new AbsoluteLayout();

            // Main content: member details, welcome title and the dashboard tiles
            var mainStack = new StackLayout { Padding = new Thickness(10) };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var headerGrid = new Grid();
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            STK_LoggedDetails = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            STK_LoggedDetails.SetDynamicResource(VisualElement.StyleProperty, "WelComeTitle");
            Grid.SetRow(STK_LoggedDetails, 0);
            Grid.SetColumn(STK_LoggedDetails, 0);

            var loggedGrid = new Grid();
            loggedGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loggedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(37) });
            loggedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            ImgMyFamily = new Image
            {
                Source = (ImageSource)new ImageFromResource { Source = "Community.Images.icon_familybook.png" }.ProvideValue(null),
                WidthRequest = 32,
                HeightRequest = 32,
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(ImgMyFamily, 0);
            Grid.SetColumn(ImgMyFamily, 0);
            loggedGrid.Children.Add(ImgMyFamily);

            var loggedTextStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetRow(loggedTextStack, 0);
            Grid.SetColumn(loggedTextStack, 1);

            LoggedName = new Label { HorizontalTextAlignment = TextAlignment.Start };
            LoggedName.SetDynamicResource(VisualElement.StyleProperty, "WelComeTitleBold");
            loggedTextStack.Children.Add(LoggedName);

            LoggedMobile = new Label { HorizontalOptions = LayoutOptions.Start };
            LoggedMobile.SetDynamicResource(VisualElement.StyleProperty, "WelComeTitleBold");
            loggedTextStack.Children.Add(LoggedMobile);

            MyCommunity = new Label { HorizontalTextAlignment = TextAlignment.Start };
            MyCommunity.SetDynamicResource(VisualElement.StyleProperty, "WelComeTitleBold");
            loggedTextStack.Children.Add(MyCommunity);

            loggedGrid.Children.Add(loggedTextStack);
            STK_LoggedDetails.Children.Add(loggedGrid);
            headerGrid.Children.Add(STK_LoggedDetails);

            STK_WelComeTitle = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
                IsVisible = false
            };
            STK_WelComeTitle.SetDynamicResource(VisualElement.StyleProperty, "WelComeTitle");
            Grid.SetRow(STK_WelComeTitle, 1);
            Grid.SetColumn(STK_WelComeTitle, 0);

            WelComeTitle = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };
            WelComeTitle.Style = (Style)Application.Current.Resources["WelComeTitleBold"];
            STK_WelComeTitle.Children.Add(WelComeTitle);
            headerGrid.Children.Add(STK_WelComeTitle);

            mainStack.Children.Add(headerGrid);

            var dashboardScroll = new ScrollView { Orientation = ScrollOrientation.Vertical };

            CollectionView_Dashboard = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                BackgroundColor = Color.Transparent
            };
            CollectionView_Dashboard.SelectionChanged += CollectionView_Dashboard_SelectionChanged;
            CollectionView_Dashboard.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                Span = 3,
                VerticalItemSpacing = 5,
                HorizontalItemSpacing = 5
            };
            var dashboardItemTemplate = new DataTemplate();
            ((IDataTemplate)dashboardItemTemplate).LoadTemplate = new TileTemplateLoader
            {
                parentValues = new object[] { dashboardItemTemplate, CollectionView_Dashboard, dashboardScroll, mainStack, rootLayout, this },
                root = this
            }.LoadDataTemplate;
            CollectionView_Dashboard.ItemTemplate = dashboardItemTemplate;

            dashboardScroll.Content = CollectionView_Dashboard;
            mainStack.Children.Add(dashboardScroll);
            rootLayout.Children.Add(mainStack);

            // Event participation pop-up
            centerview = new ContentView
            {
                BackgroundColor = Color.FromHex("#C0808080"),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(centerview, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(centerview, AbsoluteLayoutFlags.All);

            var eventBox = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20, 0, 20, 0)
            };
            eventBox.SetDynamicResource(VisualElement.StyleProperty, "EventAlertBox");

            var eventNotesScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Margin = new Thickness(10, 5, 10, 5)
            };
            EventNotes = new Label { FontAttributes = FontAttributes.Bold };
            EventNotes.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            eventNotesScroll.Content = EventNotes;
            eventBox.Children.Add(eventNotesScroll);

            STK_Amount = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };
            var amountCaption = new Label { Text = "Amount per person(s) " };
            amountCaption.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            STK_Amount.Children.Add(amountCaption);
            lblAmountPerPerson = new Label();
            lblAmountPerPerson.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            STK_Amount.Children.Add(lblAmountPerPerson);
            eventBox.Children.Add(STK_Amount);

            var paxStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            var paxCaption = new Label
            {
                Text = Lang.EntryNoofPax,
                VerticalTextAlignment = TextAlignment.Center
            };
            paxCaption.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            paxStack.Children.Add(paxCaption);
            noofpax = new Entry
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                MaxLength = 2
            };
            noofpax.TextChanged += Noofpax_TextChanged;
            paxStack.Children.Add(noofpax);
            noofpersons = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            noofpersons.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            paxStack.Children.Add(noofpersons);
            eventBox.Children.Add(paxStack);

            STK_Pay = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            var payCaption = new Label { Text = "Please pay : " };
            payCaption.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            STK_Pay.Children.Add(payCaption);
            TotalAmount = new Label();
            TotalAmount.SetDynamicResource(VisualElement.StyleProperty, "EventText");
            STK_Pay.Children.Add(TotalAmount);
            eventBox.Children.Add(STK_Pay);

            var eventButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };
            EventSubmit = new Button
            {
                Text = Lang.BTNNext,
                VerticalOptions = LayoutOptions.Center
            };
            EventSubmit.SetDynamicResource(VisualElement.StyleProperty, "ThemeButton");
            EventSubmit.Clicked += EventSubmit_Clicked;
            eventButtons.Children.Add(EventSubmit);
            EventClose = new Button
            {
                Text = Lang.BTNClose,
                VerticalOptions = LayoutOptions.Center
            };
            EventClose.SetDynamicResource(VisualElement.StyleProperty, "ThemeButton");
            EventClose.Clicked += EventClose_Clicked;
            eventButtons.Children.Add(EventClose);
            eventBox.Children.Add(eventButtons);

            eventBox.Children.Add(new StackLayout { HeightRequest = 10 });

            centerview.Content = eventBox;
            rootLayout.Children.Add(centerview);

            // Confirmation screen to show at the counter
            SCR_Presented = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(SCR_Presented, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(SCR_Presented, AbsoluteLayoutFlags.All);

            var presentedStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            lblMName = new Label();
            lblMName.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            presentedStack.Children.Add(lblMName);

            var counterNotice = new Label
            {
                Text = "Please show this screen at counter",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            counterNotice.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            presentedStack.Children.Add(counterNotice);

            LeftPax = new Label { Margin = new Thickness(0, 20, 0, 0) };
            LeftPax.SetDynamicResource(VisualElement.StyleProperty, "EntryLabel");
            presentedStack.Children.Add(LeftPax);

            BtnClosePax = new Label
            {
                Text = "Close",
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(10, 10, 10, 10),
                Margin = new Thickness(0, 30, 0, 0)
            };
            btnClosePresented = new TapGestureRecognizer { NumberOfTapsRequired = 3 };
            btnClosePresented.Tapped += btnClosePresented_Tapped;
            BtnClosePax.GestureRecognizers.Add(btnClosePresented);
            presentedStack.Children.Add(BtnClosePax);

            SCR_Presented.Content = presentedStack;
            rootLayout.Children.Add(SCR_Presented);

            // Busy overlay
            overlay = new ContentView { IsVisible = false };
            overlay.SetDynamicResource(VisualElement.StyleProperty, "ThemeOverlayWaiting");
            var waitingStack = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var waitingIndicator = new ActivityIndicator { IsRunning = true };
            waitingIndicator.SetDynamicResource(VisualElement.StyleProperty, "ThemeActivityIndicator");
            waitingStack.Children.Add(waitingIndicator);
            overlay.Content = waitingStack;
            rootLayout.Children.Add(overlay);

            Content = rootLayout;
        }
    }
}
