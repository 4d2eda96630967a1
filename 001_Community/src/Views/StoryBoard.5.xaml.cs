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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoryBoard : ContentPage
    {
        public StoryBoard()
        {
            InitializeComponent();
            // Each page gets its own view model, and the tap handlers set its StoryBoardObject.
            BindingContext = new StoryBoardViewModel();
        }

        void ImageAddEditTapped_Tapped(object sender, EventArgs e)
        {
            // The tap's parameter is cast straight to StoryBoardModel, so the recognizer must pass
            // the item itself as its parameter.
            var _currentObj = (StoryBoardModel)((TappedEventArgs)e).Parameter;
            ((StoryBoardViewModel)BindingContext).StoryBoardObject = _currentObj;

            // Portrait images get a third of the width and landscape ones width / 1.2, so with a
            // width of 900 the overlay is 300 or 750 wide.
            if (_currentObj.isverticalimage)
                addeditmedia.WidthRequest = width / 3;
            else
                addeditmedia.WidthRequest = width / 1.2;

            addeditmedia.IsVisible = true;
            grid.IsVisible = false;
            // The footer drops behind the overlay while it is open, and CloseImage_Tapped puts it
            // back at 10.
            footer.ZIndex = -10;
        }

        void ImageViewerTapped_Tapped(object sender, EventArgs e)
        {
            var _currentMedia = (StoryBoardModel)((TappedEventArgs)e).Parameter;

            if (_currentMedia.isverticalimage)
                viewermedia.WidthRequest = width / 3;
            else
                viewermedia.WidthRequest = width / 1.2;

            ((StoryBoardViewModel)BindingContext).StoryBoardObject = _currentMedia;

            viewermedia.IsVisible = true;
            grid.IsVisible = false;
            footer.ZIndex = -10;
        }

        /// <summary>
        /// Both overlays are hidden because this one handler closes whichever of them is open.
        /// </summary>
        void CloseImage_Tapped(object sender, EventArgs e)
        {
            addeditmedia.IsVisible = false;
            viewermedia.IsVisible = false;
            grid.IsVisible = true;
            footer.ZIndex = 10;
        }

        DataTemplate CreateMediaViewerTemplate()
        {
            return new DataTemplate(() =>
            {
                var mediaImage = new Image { HeightRequest = 150 };
                mediaImage.SetBinding(Image.SourceProperty, "_medianame");

                // Each tile built by the template gets its own recognizer, so taps are never
                // shared between tiles.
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
                imageViewerTapped.SetBinding(TapGestureRecognizer.CommandParameterProperty, "mediaid");
                mediaImage.GestureRecognizers.Add(imageViewerTapped);
                mediaGrid.Children.Add(mediaImage);

                var deletedLabel = new Label { Text = "Deleted", TextColor = Color.Red };
                // The label shows only while the item's isdeleted is true, and it shares the
                // grid's single cell, so it sits over the image.
                deletedLabel.SetBinding(VisualElement.IsVisibleProperty, "isdeleted");
                mediaGrid.Children.Add(deletedLabel);

                return mediaGrid;
            });
        }
    }
}
