/*
 * Builds the matrimony list page's row template in code: a ViewCell whose grid pairs a bound
 * profile photo with a stack of detail rows. All text and images come from binding paths on each
 * row's data item and from dynamic resource style keys, so a renamed item property or resource key
 * must be changed here too. Two static helpers create the repeated styled icons and detail labels.
 */
using System;
using System.Threading.Tasks;
using Community.Helpers;
using Community.Model;
using Community.ModelClass;
using Community.PopUpPages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Community.Views
{
    public partial class MatriMonialList : ContentPage
    {
        public MatriMonialList()
        {
            // Loads the XAML-declared part of the page and must run before anything uses those
            // elements.
            InitializeComponent();
        }

        /// <summary>
        /// Builds the row template for the list: a two-column grid (2* photo, 8* details) with one
        /// auto-height row. Cell_Appearing colours the row when the cell appears.
        /// </summary>
        object CreateMatrimonyCell()
        {
            ViewCell cell = new ViewCell();
            // Each created cell gets its own subscription, so the handler runs once per cell as it
            // appears.
            cell.Appearing += Cell_Appearing;

            Grid grid = new Grid { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 5) };
            // The Auto height lets the row grow to whichever is taller, the 100-unit photo or the
            // detail stack.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star weights 2 and 8 split the width 20/80; on a 400-unit-wide list the photo
            // column gets 80 and the details get 320.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });

            Image profileImage = new Image { HeightRequest = 100 };
            profileImage.SetBinding(Image.SourceProperty, "pImg");
            grid.Children.Add(profileImage, 0, 0);

            StackLayout details = new StackLayout { Orientation = StackOrientation.Vertical, Margin = new Thickness(5, 0, 0, 5), VerticalOptions = LayoutOptions.Center, Spacing = 0 };

            Label nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "membername");
            // A dynamic resource is looked up by key, so the style follows later changes to that
            // resource entry.
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentTitle");
            details.Children.Add(nameLabel);

            StackLayout educationRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            educationRow.Children.Add(StyledImage("Img_Education"));
            educationRow.Children.Add(DetailLabel("education"));
            details.Children.Add(educationRow);

            StackLayout ageRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            ageRow.Children.Add(StyledImage("Img_Birthdate"));
            ageRow.Children.Add(DetailLabel("dob_age"));
            details.Children.Add(ageRow);

            // This row has no leading icon and uses a fixed 18-unit left margin instead.
            StackLayout measuresRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Margin = new Thickness(18, 0, 0, 0) };
            // The caption is read once when the cell is built and is not bound, so it does not
            // change with the item.
            Label heightCaption = new Label { Text = AppResources.Resources.Height };
            heightCaption.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            measuresRow.Children.Add(heightCaption);
            measuresRow.Children.Add(DetailLabel("height"));
            Label weightCaption = new Label { Text = AppResources.Resources.Weight };
            weightCaption.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            weightCaption.Margin = new Thickness(10, 0, 0, 0);
            measuresRow.Children.Add(weightCaption);
            measuresRow.Children.Add(DetailLabel("weight"));
            details.Children.Add(measuresRow);

            StackLayout nativeRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            // When the item's _isVisible is false, this whole row is hidden. On the location row
            // the same flag hides only the home icon and the city label, so the view count and the
            // _viewfrom image stay visible.
            nativeRow.SetBinding(VisualElement.IsVisibleProperty, "_isVisible");
            nativeRow.Children.Add(StyledImage("Img_Native"));
            Label nativeLabel = DetailLabel("_nativename");
            // Tail truncation keeps a long name on one line with an ellipsis instead of wrapping
            // inside the horizontal row.
            nativeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            nativeRow.Children.Add(nativeLabel);
            Label maternalHomeLabel = DetailLabel("_maternalhome");
            maternalHomeLabel.Margin = new Thickness(5, 0, 0, 0);
            maternalHomeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            nativeRow.Children.Add(maternalHomeLabel);
            details.Children.Add(nativeRow);

            StackLayout locationRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            Image homeImage = StyledImage("HomeLocation");
            homeImage.SetBinding(VisualElement.IsVisibleProperty, "_isVisible");
            locationRow.Children.Add(homeImage);
            Label cityLabel = DetailLabel("cityname");
            cityLabel.SetBinding(VisualElement.IsVisibleProperty, "_isVisible");
            locationRow.Children.Add(cityLabel);
            Image eyeImage = StyledImage("Img_Eye");
            eyeImage.Margin = new Thickness(15, 0, 0, 0);
            locationRow.Children.Add(eyeImage);
            locationRow.Children.Add(DetailLabel("_viewcounts"));
            // This image is sized by a fixed width instead of a style key, and its source comes
            // straight from the bound _viewfrom value.
            Image viewFromImage = new Image { WidthRequest = 16, Margin = new Thickness(15, 0, 0, 0) };
            viewFromImage.SetBinding(Image.SourceProperty, "_viewfrom");
            locationRow.Children.Add(viewFromImage);
            details.Children.Add(locationRow);

            grid.Children.Add(details, 1, 0);
            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Returns a new image on every call, which is needed because a view can belong to only one
        /// parent layout.
        /// </summary>
        static Image StyledImage(string styleKey)
        {
            Image image = new Image();
            image.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            return image;
        }

        /// <summary>
        /// Binds the text to the given item path and applies the shared detail style used across
        /// all detail rows.
        /// </summary>
        static Label DetailLabel(string path)
        {
            Label label = new Label();
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            return label;
        }

    }
}
