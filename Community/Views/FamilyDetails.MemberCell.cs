/*
 * Builds, in code, the list cell shown for each family member: a ViewCell whose SwipeView wraps a
 * three-column grid of photo, name and detail rows. Every shown value and every swipe action's
 * visibility comes from bindings on the row's binding context, so one template serves all rows.
 * The swipe items are named in a name scope local to the cell. Their Invoked events, and the
 * cell's Appearing event, go to handlers reached through root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Community.Views {
	public partial class FamilyDetails : ContentPage {

		private sealed partial class MemberCellTemplate {
			/// <summary>
			/// Each call creates a new cell and new child elements, so no view object is shared
			/// between rows.
			/// </summary>
			internal object LoadDataTemplate() {
				var cell = new ViewCell();
				// The scope is attached to this cell only, so the same four names can be
				// registered again in every cell without meeting each other.
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(cell, nameScope);

				// Registers the name and copies it into StyleId only when StyleId is still null,
				// so a StyleId set earlier is kept.
				void Register(string name, Element element) {
					nameScope.RegisterName(name, element);
					if (element.StyleId == null)
						element.StyleId = name;
				}

				var swpSetMain = new SwipeItem { Text = "Set Main", BackgroundColor = Color.Red };
				var swpMove = new SwipeItem { Text = "Move", BackgroundColor = Color.Red };
				var swpSeperate = new SwipeItem { Text = "Seperate", BackgroundColor = Color.Red };
				var swpAddinFair = new SwipeItem { Text = "Add in Fair", BackgroundColor = Color.Red };
				Register("SWP_setmain", swpSetMain);
				Register("SWP_move", swpMove);
				Register("SWP_seperate", swpSeperate);
				Register("SWP_AddinFair", swpAddinFair);

				// Subscribed once per created cell, so every row's appearance reaches the same
				// handler on root.
				cell.Appearing += root.Cell_Appearing;

				// Reveal mode uncovers the actions behind the content when swiped, rather than
				// running one on a full swipe. Right-side items are added as set main, move,
				// separate, and that order is the order they are revealed in.
				var rightItems = new SwipeItems { Mode = SwipeMode.Reveal };
				swpSetMain.Invoked += root.SWP_setmain_Invoked;
				// Visibility follows a flag on the bound item: issetmain false hides the action
				// for that row. If the item has no such property, the binding has no effect and
				// IsVisible keeps its default of true.
				swpSetMain.SetBinding(SwipeItem.IsVisibleProperty, new Binding("issetmain"));
				rightItems.Add(swpSetMain);
				swpMove.Invoked += root.SWP_move_Invoked;
				swpMove.SetBinding(SwipeItem.IsVisibleProperty, new Binding("ismove"));
				rightItems.Add(swpMove);
				swpSeperate.Invoked += root.SWP_seperate_Invoked;
				swpSeperate.SetBinding(SwipeItem.IsVisibleProperty, new Binding("isseperate"));
				rightItems.Add(swpSeperate);

				var swipeView = new SwipeView();
				swipeView.RightItems = rightItems;

				// The left side holds just the Add in Fair action, shown or hidden by the
				// addinfair flag.
				var leftItems = new SwipeItems { Mode = SwipeMode.Reveal };
				swpAddinFair.Invoked += root.SWP_AddinFair_Invoked;
				swpAddinFair.SetBinding(SwipeItem.IsVisibleProperty, new Binding("addinfair"));
				leftItems.Add(swpAddinFair);
				swipeView.LeftItems = leftItems;

				// Row 0 is sized to the name label, and row 1, the only star row, takes all
				// remaining height. Column weights 1.5 : 4 : 4.5 add up to 10, giving 15%, 40% and
				// 45% of the width.
				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4.5, GridUnitType.Star) });

				var imgPhoto = new Image();
				Grid.SetRow(imgPhoto, 0);
				Grid.SetColumn(imgPhoto, 0);
				// The photo fills column 0 across both rows, so the name and detail columns sit
				// beside it.
				Grid.SetRowSpan(imgPhoto, 2);
				imgPhoto.SetBinding(Image.SourceProperty, new Binding("pImg"));
				imgPhoto.HeightRequest = 100d;
				grid.Children.Add(imgPhoto);

				var lblMemberName = new Label();
				Grid.SetRow(lblMemberName, 0);
				Grid.SetColumn(lblMemberName, 1);
				// The name spans columns 1 and 2 along the top row, above both detail columns.
				Grid.SetColumnSpan(lblMemberName, 2);
				lblMemberName.SetBinding(Label.TextProperty, new Binding("membername"));
				// A dynamic resource is looked up by key and re-applied if the resource under that
				// key changes later.
				lblMemberName.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentSubTitle");
				lblMemberName.Margin = new Thickness(5d, 5d, 0d, 0d);
				grid.Children.Add(lblMemberName);

				var middleColumn = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Spacing = 0d,
					VerticalOptions = LayoutOptions.Start,
					Margin = new Thickness(5d, 0d, 0d, 5d)
				};
				Grid.SetRow(middleColumn, 1);
				Grid.SetColumn(middleColumn, 1);

				var educationRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2d };
				var imgEducation = new Image();
				imgEducation.SetDynamicResource(VisualElement.StyleProperty, "Img_Education");
				educationRow.Children.Add(imgEducation);
				var lblEducation = new Label();
				lblEducation.SetBinding(Label.TextProperty, new Binding("education"));
				lblEducation.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				educationRow.Children.Add(lblEducation);
				middleColumn.Children.Add(educationRow);

				var statusRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2d };
				var imgStatus = new Image();
				imgStatus.SetDynamicResource(VisualElement.StyleProperty, "Img_MarriageStatus");
				statusRow.Children.Add(imgStatus);
				var lblStatus = new Label();
				lblStatus.SetBinding(Label.TextProperty, new Binding("_statusname"));
				lblStatus.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				statusRow.Children.Add(lblStatus);
				middleColumn.Children.Add(statusRow);

				var maternalHomeRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5d };
				// The caption is fixed text, not bound, so it is the same in every row.
				var lblMaternalHomeCaption = new Label { Text = AppResources.Resources.MaternalHome };
				lblMaternalHomeCaption.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				maternalHomeRow.Children.Add(lblMaternalHomeCaption);
				var lblMaternalHome = new Label();
				// The format turns a bound value such as abc into ": abc", which reads as a suffix
				// to the caption.
				lblMaternalHome.SetBinding(Label.TextProperty, new Binding("maternalhome", stringFormat: ": {0}"));
				lblMaternalHome.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				maternalHomeRow.Children.Add(lblMaternalHome);
				middleColumn.Children.Add(maternalHomeRow);
				grid.Children.Add(middleColumn);

				var rightColumn = new StackLayout {
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Start,
					Margin = new Thickness(5d, 5d, 0d, 5d),
					Spacing = 0d
				};
				Grid.SetRow(rightColumn, 1);
				Grid.SetColumn(rightColumn, 2);

				var genderRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2d };
				var imgGender = new Image();
				imgGender.SetDynamicResource(VisualElement.StyleProperty, "Img_Gender");
				genderRow.Children.Add(imgGender);
				var lblGender = new Label();
				lblGender.SetBinding(Label.TextProperty, new Binding("_gendername"));
				lblGender.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				genderRow.Children.Add(lblGender);
				rightColumn.Children.Add(genderRow);

				var birthdateRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2d };
				var imgBirthdate = new Image();
				imgBirthdate.SetDynamicResource(VisualElement.StyleProperty, "Img_Birthdate");
				birthdateRow.Children.Add(imgBirthdate);
				var lblBirthdate = new Label();
				// A date value shows as two-digit day, abbreviated month name and four-digit year
				// joined by hyphens. A string value is shown unchanged, because the format applies
				// only to formattable values.
				lblBirthdate.SetBinding(Label.TextProperty, new Binding("dob", stringFormat: "{0:dd-MMM-yyyy}"));
				lblBirthdate.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				birthdateRow.Children.Add(lblBirthdate);
				rightColumn.Children.Add(birthdateRow);

				var mobileRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2d };
				var imgMobile = new Image();
				imgMobile.SetDynamicResource(VisualElement.StyleProperty, "MobileIcon");
				mobileRow.Children.Add(imgMobile);
				var lblMobile = new Label();
				lblMobile.SetBinding(Label.TextProperty, new Binding("_mobileno"));
				lblMobile.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
				mobileRow.Children.Add(lblMobile);
				rightColumn.Children.Add(mobileRow);
				grid.Children.Add(rightColumn);

				// The grid is the swiped content and the swipe view becomes the cell's whole view,
				// so both swipe sides work on the entire row.
				swipeView.Content = grid;
				cell.View = swipeView;
				return cell;
			}
		}
	}
}
