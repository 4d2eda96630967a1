/*
 * Builds the page from its XAML and gives list cells alternating backgrounds in the order they
 * appear, using one counter shared across all cells.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class PersonDetails : ContentPage
    {
        public PersonDetails()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
        /// <summary>
        /// Starts at 1 and is not reset here, so the first cell to appear is white and the second
        /// is light grey.
        /// </summary>
        int indexRow = 1;
        void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (indexRow % 2 == 0)
                viewCell.View.BackgroundColor = Color.FromHex("#f2f2f2");
            else
                viewCell.View.BackgroundColor = Color.White;
            // Advances the counter after each cell, so the row parity follows the order of
            // appearance.
            indexRow++;
        }
    }
}
