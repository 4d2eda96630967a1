/*
 * Declares the dashboard page's named controls as fields, which InitializeComponent fills when it
 * builds the view. It also declares a small loader whose method a DataTemplate can call to create
 * each tile's content.
 */
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// The named elements that InitializeComponent (DashBoard.View.cs) builds, and the loader of its tile
    /// template.
    /// </summary>
    public partial class DashBoard : ContentPage
    {
        private StackLayout STK_LoggedDetails;
        private Image ImgMyFamily;
        private Label LoggedName;
        private Label LoggedMobile;
        private Label MyCommunity;
        private StackLayout STK_WelComeTitle;
        private Label WelComeTitle;
        private CollectionView CollectionView_Dashboard;
        private ContentView centerview;
        private Label EventNotes;
        private StackLayout STK_Amount;
        private Label lblAmountPerPerson;
        private Entry noofpax;
        private Label noofpersons;
        private StackLayout STK_Pay;
        private Label TotalAmount;
        private Button EventSubmit;
        private Button EventClose;
        private ContentView SCR_Presented;
        private Label lblMName;
        private Label LeftPax;
        private Label BtnClosePax;
        private TapGestureRecognizer btnClosePresented;
        private ContentView overlay;

        /// <summary>
        /// Each call builds a fresh view from the template that CreateDashboardItemTemplate
        /// returns, so no two tiles share controls.
        /// </summary>
        class TileTemplateLoader
        {
            public object[] parentValues;
            public DashBoard root;

            public object LoadDataTemplate()
            {
                return CreateDashboardItemTemplate().CreateContent();
            }
        }
    }
}
