/*
 * Builds two per-item DataTemplates for media on the page: a plain image that opens the viewer on
 * tap, and an editor cell with an image plus a "Deleted" marker. Both bind the image source to
 * each item's "_medianame".
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms;

using Community.Models;
using Community.Views;
using Community.Helpers;
using Community.Services;
using Community.Payloads;
using Community.ViewModels;
using Plugin.Media;

namespace Community.Views
{
    public partial class StoryBoard : ContentPage
    {

        DataTemplate CreateMediaViewerTemplate()
        {
            // The factory runs once for each rendered item, so every item gets its own Image and
            // tap recognizer, bound to that item's context.
            return new DataTemplate(() =>
            {
                var mediaImage = new Image { HeightRequest = 150 };
                mediaImage.SetBinding(Image.SourceProperty, "_medianame");

                var imageViewerTapped = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                imageViewerTapped.Tapped += ImageViewerTapped_Tapped;
                mediaImage.GestureRecognizers.Add(imageViewerTapped);

                return mediaImage;
            });
        }

        DataTemplate CreateMediaEditorTemplate()
        {
            return new DataTemplate(() =>
            {
                var mediaGrid = new Grid();

                var mediaImage = new Image { HeightRequest = 150 };
                mediaImage.SetBinding(Image.SourceProperty, "_medianame");

                var imageViewerTapped = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                imageViewerTapped.Tapped += ImageAddEditTapped_Tapped;
                // Exposes the item's "mediaid" as the recognizer's CommandParameter, so the tap
                // handler can tell which item was tapped.
                imageViewerTapped.SetBinding(TapGestureRecognizer.CommandParameterProperty, "mediaid");
                mediaImage.GestureRecognizers.Add(imageViewerTapped);
                mediaGrid.Children.Add(mediaImage);

                // With no rows or columns defined, the label shares cell 0,0 and overlays the
                // image, shown only while "isdeleted" is true.
                var deletedLabel = new Label { Text = "Deleted", TextColor = Color.Red };
                deletedLabel.SetBinding(VisualElement.IsVisibleProperty, "isdeleted");
                mediaGrid.Children.Add(deletedLabel);

                return mediaGrid;
            });
        }
    }
}
