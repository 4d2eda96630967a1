/*
 * Defines nested data classes that hold structured results (event attendance, a start-up bundle of
 * lists, mass-wedding entries, a share message), plus a factory for dashboard tiles. The tile
 * factory returns a DataTemplate whose lambda builds a new two-row grid each time it runs: a
 * styled frame behind an icon row and a title row. The tile's colour, image and text come from
 * bindings on the item's binding context.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.NetworkInformation;
using Community.Models;
using Community.ViewModels;
using Newtonsoft.Json;
using Community.AppResources;
using Xamarin.Forms.Xaml;
using Plugin.Screenshot;
using Plugin.FirebasePushNotification;
using Permission = Xamarin.Essentials.Permissions;

namespace Community.Views
{
    public partial class DashBoard : ContentPage
    {
        #region Json Deserialization Root Classes

        /// <summary>
        /// Holds attendance counts for one member; leftpax is derived from the counts and is never
        /// stored.
        /// </summary>
        class EventPerson
        {
            public int personid { get; set; }
            public string membername { get; set; }
            public int noofpax { get; set; }
            public int presents { get; set; }
            public int leftpax
            {
                get
                {
                    // For example, noofpax 5 and presents 3 give 2; if presents exceeds noofpax
                    // the result is negative.
                    return this.noofpax - this.presents;
                }
            }
        }

        /// <summary>
        /// Bundles five lists under lowercase names; any list that is never assigned stays null, so
        /// check for null before iterating.
        /// </summary>
        class StartApp
        {
            public List<ModelAlert> alert { get; set; }
            public List<ModelGetEvent> events { get; set;}
            public List<ModelPendingRelation> pendingrelations { get; set; }
            public List<ModelMatrimonialFair> matrimonialfairs { get; set; }
            public List<ModelStartMassWedding> masswedding { get; set;}
        }

        class ModelStartMassWedding
        {
            /// <summary>
            /// Nullable so an absent id stays null rather than becoming 0; personid here is a
            /// string, unlike the int in EventPerson.
            /// </summary>
            public int? id { get; set; }
            public string personid { get; set; }
            public int weddingid { get; set; }
            public DateTime weddingdate { get; set; }
            public string details { get; set; }
            public string organizedby { get; set; }
            public string membername { get; set; }
            public string msg { get; set; }
        }

        class ShareAppMsg
        {
            public string msg { get; set; }
        }

        #endregion

        #region Dashboard Item Template

        /// <summary>
        /// Static because the template depends on no page state; the lambda runs once per displayed
        /// item.
        /// </summary>
        private static DataTemplate CreateDashboardItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { BackgroundColor = Color.Transparent };
                // The fixed heights, 50 for the icon and 30 for the title, make each tile 80 units
                // tall.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var frame = new Frame();
                // Spans both rows and is added first, so it sits behind the icon and title as the
                // tile background.
                Grid.SetRowSpan(frame, 2);
                Grid.SetColumn(frame, 0);
                frame.SetDynamicResource(VisualElement.StyleProperty, "Frame_Dashboard_Menu");
                // Resolved against each item's binding context; if the item has no BackGrdClr
                // property, the frame keeps its default colour.
                frame.SetBinding(VisualElement.BackgroundColorProperty, "BackGrdClr");
                grid.Children.Add(frame);

                var icon = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 5, 0, 0),
                    WidthRequest = 48
                };
                Grid.SetRow(icon, 0);
                Grid.SetColumn(icon, 0);
                icon.SetBinding(Image.SourceProperty, "_iconfile");
                grid.Children.Add(icon);

                var title = new Label
                {
                    Margin = new Thickness(0, 2, 0, 5),
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(title, 1);
                Grid.SetColumn(title, 0);
                title.SetBinding(Label.TextProperty, "title");
                title.SetDynamicResource(Label.TextColorProperty, "DashboardTextColor");
                title.SetDynamicResource(VisualElement.StyleProperty, "LabelTitleBold");
                grid.Children.Add(title);

                return grid;
            });
        }

        #endregion
    }
}
