/*
 * Builds the Meetings page in code: a meeting list with a row counter and a hidden "+" button,
 * then four hidden full-page pop-ups (add/edit form, meeting details, QR card, attendance list)
 * and a busy overlay, all stacked at full size in one AbsoluteLayout. Views are kept in fields so
 * handlers can fill them and toggle IsVisible to open or close each pop-up.
 */
using Community.Controls;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Community.Views
{
    public partial class Meetings : ContentPage
    {
        Label RowCounts;
        ListView ListDetail;
        Button FloatingAction;
        ContentView AddEdit_Data;
        CustomPicker PicMeetingType;
        CustomDatePicker startdate;
        TimePicker starttime;
        TimePicker enddate;
        CustomEntry txtPlace;
        CustomEditor txtAgenda;
        CustomEditor txtMinutesInfo;
        Button BtnSave;
        Button BtnDelete;
        Button BtnClose;
        ContentView Cont_ViewData;
        Label lblMeetingType;
        Label lblmeetingdate;
        Label lblPlace;
        Label lblAgenda;
        Label lblMinutesInfo;
        StackLayout Stk_Present01;
        Label lblPresent;
        Button BtnCloseView;
        ContentView SCR_ViewQR;
        Label AppName;
        Label MeetingType;
        Label MeetingDate;
        Label MeetingTime;
        ZXingBarcodeImageView QRCode;
        StackLayout Stk_Present02;
        Label lblBarPresent;
        StackLayout BTNBar;
        Button BtnQRShare;
        Button BtnQRClose;
        ContentView View_Presents;
        Label PresentCounts;
        ListView ListPresents;
        Button btnViewLogs_Close;
        ContentView overlay;

        /// <summary>
        /// Later children of the AbsoluteLayout draw on top: the pop-ups cover the list and the
        /// busy overlay covers everything.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(StyleProperty, "ContBack");

            // Meeting list
            RowCounts = new Label { HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 10, 0) };
            RowCounts.SetDynamicResource(StyleProperty, "RowCounter");
            ListDetail = new ListView { HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.None, ItemTemplate = new DataTemplate(CreateMeetingCell) };
            ListDetail.ItemSelected += ListDetail_ItemSelected;
            ListDetail.SetDynamicResource(StyleProperty, "ThemeListView");
            FloatingAction = new Button { Text = "+", IsVisible = false, HorizontalOptions = LayoutOptions.End };
            FloatingAction.Clicked += FloatingActionButton_Clicked;
            var listLayout = new StackLayout { Spacing = 0, Children = { RowCounts, ListDetail, FloatingAction } };

            // Add / edit form
            PicMeetingType = new CustomPicker { ItemDisplayBinding = new Binding("meetingname") };
            startdate = new CustomDatePicker { Format = "dd-MMM-yyyy" };
            starttime = new TimePicker();
            enddate = new TimePicker();
            txtPlace = new CustomEntry { Text = "" };
            txtAgenda = new CustomEditor { Text = "", HeightRequest = 100 };
            txtMinutesInfo = new CustomEditor { Text = "", HeightRequest = 100 };
            BtnSave = new Button { Text = "Save" };
            BtnSave.Clicked += BtnSave_Clicked;
            BtnDelete = new Button { Text = "Delete", IsVisible = false };
            BtnDelete.Clicked += BtnDelete_Clicked;
            BtnClose = new Button { Text = "Close" };
            BtnClose.Clicked += BtnClose_Clicked;
            AddEdit_Data = CreatePopup(
                CreateEntryLabel("Meeting Type"), PicMeetingType,
                CreateEntryLabel("Date"), startdate,
                CreateEntryLabel("Start Time"), starttime,
                CreateEntryLabel("End Time"), enddate,
                CreateEntryLabel("Place"), txtPlace,
                CreateEntryLabel("Agenda"), txtAgenda,
                CreateEntryLabel("Minutes"), txtMinutesInfo,
                new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { BtnSave, BtnDelete, BtnClose } });

            // Meeting details
            lblMeetingType = new Label();
            lblmeetingdate = new Label();
            lblPlace = new Label();
            lblAgenda = new Label();
            lblMinutesInfo = new Label();
            lblPresent = new Label();
            Stk_Present01 = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { CreateEntryLabel("Present"), lblPresent } };
            BtnCloseView = new Button { Text = "Close" };
            BtnCloseView.Clicked += BtnCloseView_Clicked;
            Cont_ViewData = CreatePopup(lblMeetingType, lblmeetingdate, CreateEntryLabel("Place"), lblPlace, CreateEntryLabel("Agenda"), lblAgenda, CreateEntryLabel("Minutes"), lblMinutesInfo, Stk_Present01, BtnCloseView);

            // QR card
            AppName = new Label { IsVisible = false, HorizontalTextAlignment = TextAlignment.Center };
            MeetingType = new Label { HorizontalTextAlignment = TextAlignment.Center };
            MeetingDate = new Label { HorizontalTextAlignment = TextAlignment.Center };
            MeetingTime = new Label { HorizontalTextAlignment = TextAlignment.Center };
            QRCode = new ZXingBarcodeImageView { BarcodeFormat = ZXing.BarcodeFormat.QR_CODE, WidthRequest = 300, HeightRequest = 300 };
            lblBarPresent = new Label();
            Stk_Present02 = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { CreateEntryLabel("Present"), lblBarPresent } };
            BtnQRShare = new Button { Text = "Share" };
            BtnQRShare.Clicked += BtnQRShare_Clicked;
            BtnQRClose = new Button { Text = "Close" };
            BtnQRClose.Clicked += BtnQRClose_Clicked;
            BTNBar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { BtnQRShare, BtnQRClose } };
            SCR_ViewQR = CreatePopup(AppName, MeetingType, MeetingDate, MeetingTime, QRCode, Stk_Present02, BTNBar);

            // Attendance list
            PresentCounts = new Label { HorizontalOptions = LayoutOptions.End };
            PresentCounts.SetDynamicResource(StyleProperty, "RowCounter");
            ListPresents = new ListView { HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.None, HeightRequest = 400, ItemTemplate = LoadDataTemplate() };
            btnViewLogs_Close = new Button { Text = "Close" };
            btnViewLogs_Close.Clicked += btnViewLogs_Close_Clicked;
            View_Presents = CreatePopup(PresentCounts, ListPresents, btnViewLogs_Close);

            // Busy overlay
            overlay = new ContentView { IsVisible = false, Content = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center } };
            overlay.SetDynamicResource(StyleProperty, "ThemeOverlayWaiting");

            var layout = new AbsoluteLayout();
            layout.Children.Add(listLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(AddEdit_Data, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(Cont_ViewData, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(SCR_ViewQR, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(View_Presents, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(overlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Content = layout;
        }

        private Label CreateEntryLabel(string text)
        {
            var label = new Label { Text = text };
            label.SetDynamicResource(StyleProperty, "EntryLabel");
            return label;
        }

        /// <summary>
        /// A hidden full-page pop-up holding the given views on a white panel.
        /// </summary>
        private ContentView CreatePopup(params View[] views)
        {
            var panel = new StackLayout { Padding = new Thickness(10), BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(20, 0, 20, 0) };
            foreach (var view in views)
            {
                // Views are added in argument order, which becomes their top-to-bottom order on
                // the panel.
                panel.Children.Add(view);
            }
            // FromHex reads #C0808080 as ARGB, a grey at about 75 percent opacity that dims the
            // page behind; the ScrollView keeps long forms such as add/edit reachable on short
            // screens.
            return new ContentView { BackgroundColor = Color.FromHex("#C0808080"), IsVisible = false, Content = new ScrollView { Content = panel } };
        }
    }
}
