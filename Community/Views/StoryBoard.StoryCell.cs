/*
 * Builds in code the list cell that shows one story: a header with the poster's photo, name,
 * community and an edit button, a swipeable media carousel, and a footer with the date, a share
 * icon and the story text, shown either as a label or as a tappable button. Every displayed value
 * and each section's visibility come from bindings resolved against the cell's binding context, so
 * the bound item must expose the property names used here. Taps and the cell's appearance are
 * routed to handlers declared elsewhere in this partial page class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Community.AppResources;
using Community.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class StoryBoard : ContentPage
    {
        public StoryBoard()
        {
            // Loads the page's XAML-defined content; the cell factory below does not depend on it.
            InitializeComponent();
        }

        /// <summary>
        /// Returns a new cell on each call with its own views and handler subscriptions, so no
        /// views are shared between cells.
        /// </summary>
        private ViewCell CreateStoryCell()
        {
            var cell = new ViewCell();
            // Appearing fires each time the cell comes on screen, including when a recycled cell
            // is shown again.
            cell.Appearing += ViewCell_Appearing;

            var frame = new Frame { Margin = new Thickness(5, 10, 15, 0) };
            // A dynamic resource is looked up by key at runtime and re-applied if the resource
            // dictionary entry changes, unlike a one-time style assignment.
            frame.SetDynamicResource(VisualElement.StyleProperty, "ThemeFrame");

            // Three auto-height rows stack header, media and footer; the single star column takes
            // the full width whatever its factor.
            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) }
                }
            };

            // Header: poster photo, name and community, edit button
            var header = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 10, 10, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) }
                }
            };

            // A fixed 30 by 30 frame that clips its image, so a large photo cannot grow the
            // header.
            var photoFrame = new Frame
            {
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent,
                HeightRequest = 30,
                WidthRequest = 30
            };
            photoFrame.SetDynamicResource(VisualElement.StyleProperty, "PostPhotoFrame");
            var photo = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFill
            };
            // AspectFill fills the square and crops the overflow rather than letterboxing.
            photo.SetBinding(Image.SourceProperty, "pImg");
            photoFrame.Content = photo;
            header.Children.Add(photoFrame, 0, 0);

            var nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            var memberLabel = new Label();
            memberLabel.SetBinding(Label.TextProperty, "membername");
            memberLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewContentDetails");
            nameLayout.Children.Add(memberLabel);
            // Micro is the smallest named font size, keeping the community name below the member
            // name in visual weight.
            var communityLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
            communityLabel.SetBinding(Label.TextProperty, "communityname");
            communityLabel.SetDynamicResource(VisualElement.StyleProperty, "GrayLabel");
            nameLayout.Children.Add(communityLabel);
            header.Children.Add(nameLayout, 1, 0);

            var editLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            // After the auto-sized photo column, the remaining header width is split 1 to 0.13, so
            // with 300 units left the name gets about 265.5 and this button's column about 34.5.
            var editButton = new Button
            {
                Text = "...",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Transparent,
                BorderWidth = 0
            };
            editButton.Clicked += Button_Clicked;
            // The button is visible only when the item's isedit is true; the column keeps its
            // width either way.
            editButton.SetBinding(VisualElement.IsVisibleProperty, "isedit");
            editLayout.Children.Add(editButton);
            header.Children.Add(editLayout, 2, 0);

            layout.Children.Add(header, 0, 0);

            // Media carousel
            var mediaLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 4,
                BackgroundColor = Color.Transparent,
                HeightRequest = 170
            };
            // Hiding the media block when isMedia is false also removes its fixed 170 height, so
            // text-only stories take less room.
            mediaLayout.SetBinding(VisualElement.IsVisibleProperty, "isMedia");
            var indiview = new IndicatorView
            {
                IndicatorColor = Color.LightGray,
                SelectedIndicatorColor = Color.Black,
                IndicatorSize = 5,
                HorizontalOptions = LayoutOptions.Center
            };
            // Linking the indicator view makes its dots follow the carousel position, with one dot
            // per item in the bound media collection.
            var imageViewer = new CarouselView
            {
                IndicatorView = indiview,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                BackgroundColor = Color.Transparent,
                ItemTemplate = CreateMediaViewerTemplate()
            };
            imageViewer.SetBinding(ItemsView.ItemsSourceProperty, "media");
            mediaLayout.Children.Add(imageViewer);
            mediaLayout.Children.Add(indiview);
            layout.Children.Add(mediaLayout, 0, 1);

            // Footer: date, share button, text or link
            var footer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 10, 10, 10),
                Spacing = 0
            };

            var dateLayout = new StackLayout { Spacing = 0 };
            // The fixed 16-unit column matches the share icon's size, leaving the date the rest of
            // the row.
            var dateGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(16) }
                }
            };
            var dateLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
            // The date shows day, month and year in 12-hour time followed by AM/PM, for example
            // "05-Mar-2024 02:30 PM".
            dateLabel.SetBinding(Label.TextProperty, "storydate", stringFormat: "{0:dd-MMM-yyyy hh:mm tt}");
            dateLabel.SetDynamicResource(VisualElement.StyleProperty, "GrayLabel");
            dateGrid.Children.Add(dateLabel, 0, 0);
            // Starts hidden; nothing in this method makes it visible.
            var shareButton = new ImageButton
            {
                Source = "icon_whatsapp.png",
                WidthRequest = 16,
                HeightRequest = 16,
                IsVisible = false
            };
            shareButton.Clicked += ImageButton_Clicked;
            dateGrid.Children.Add(shareButton, 1, 0);
            dateLayout.Children.Add(dateGrid);
            footer.Children.Add(dateLayout);

            var textLayout = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start
            };
            // The description appears as a plain label when isText is true.
            textLayout.SetBinding(VisualElement.IsVisibleProperty, "isText");
            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Label.TextProperty, "storydescription");
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelCaption");
            textLayout.Children.Add(descriptionLabel);
            footer.Children.Add(textLayout);

            var linkLayout = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start
            };
            // The same description is bound to a button here, so that when isLink is true it can
            // be tapped and handled by btnDescription_Clicked; if both flags are true, both
            // versions show.
            linkLayout.SetBinding(VisualElement.IsVisibleProperty, "isLink");
            var btnDescription = new Button();
            btnDescription.SetBinding(Button.TextProperty, "storydescription");
            btnDescription.Clicked += btnDescription_Clicked;
            btnDescription.SetDynamicResource(VisualElement.StyleProperty, "LinkCaption");
            linkLayout.Children.Add(btnDescription);
            footer.Children.Add(linkLayout);

            layout.Children.Add(footer, 0, 2);

            // The grid goes inside the themed frame, and the frame becomes the cell's view;
            // callers take the returned cell, for example from a data template.
            frame.Content = layout;
            cell.View = frame;
            return cell;
        }

    }
}
