/*
 * Builds the list cell for the Meetings page in code. The cell is a one-row, one-column grid
 * holding a vertical stack. The stack shows a bound meeting name above an indented horizontal row
 * that reads start date, "To", end date. Each label's style comes from a dynamic resource key, so
 * the look follows the page resources. The cell also hooks the class's Appearing and
 * BindingContextChanged handlers.
 */
namespace Community.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class Meetings : ContentPage
    {
        private ViewCell CreateMeetingCell()
        {
            var cell = new ViewCell();
            cell.Appearing += Cell_Appearing;
            cell.BindingContextChanged += OnBindingContextChanged;

            var grid = new Grid();
            // With a single row and column, the star weights have nothing to divide against, so
            // the content fills the whole grid.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

            var content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0
            };
            Grid.SetRow(content, 0);
            Grid.SetColumn(content, 0);

            var nameLabel = new Label();
            // The path is resolved against each item's binding context, so the item must expose
            // this property name.
            nameLabel.SetBinding(Label.TextProperty, "meetingname");
            // A dynamic resource keeps tracking the key, so replacing that resource later restyles
            // existing labels.
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentTitle");
            content.Children.Add(nameLabel);

            var dates = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(10, 0, 0, 0)
            };

            var startLabel = new Label();
            startLabel.SetBinding(Label.TextProperty, "_meetingdate");
            startLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentLabel");
            dates.Children.Add(startLabel);

            // This label is fixed text and is not bound.
            var toLabel = new Label { Text = "To" };
            toLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentLabel");
            dates.Children.Add(toLabel);

            var endLabel = new Label();
            endLabel.SetBinding(Label.TextProperty, "_enddate");
            endLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentLabel");
            dates.Children.Add(endLabel);

            content.Children.Add(dates);
            grid.Children.Add(content);
            // The grid becomes the cell's only view.
            cell.View = grid;
            return cell;
        }
    }
}
