/*
 * Defines entry-based controls for the app's pages. Five subclasses add no members and behave as
 * their base controls. MultiSelectionPicker is a read-only entry that shows chosen items as text.
 * Tapping it opens a repeated action sheet in which each choice toggles one item's tick. The final
 * choice is written to SelectedIndices, whose change handler redraws the text.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Community.Controls
{
    /// <summary>
    /// CustomEntry and the next four classes add nothing to their base types.
    /// </summary>
    public class CustomEntry : Entry
    {
    }

    public class CustomPicker : Picker
    {
    }

    public class CustomEditor : Editor
    {
    }

    public class CustomDatePicker : DatePicker
    {
    }

    public class PinchToZoomImage : Image
    {
    }

    /// <summary>
    /// An entry that shows the chosen items of ItemsSource joined with ", "; tapping it lets the
    /// user tick or untick items.
    /// </summary>
    public class MultiSelectionPicker : Entry
    {
        /// <summary>
        /// Changing either ItemsSource or SelectedIndices re-renders Text through ShowSelected.
        /// AllowEmpty defaults to true.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(List<string>), typeof(MultiSelectionPicker), null, propertyChanged: (b, o, n) => ((MultiSelectionPicker)b).ShowSelected());
        public static readonly BindableProperty SelectedIndicesProperty = BindableProperty.Create(nameof(SelectedIndices), typeof(List<int>), typeof(MultiSelectionPicker), null, propertyChanged: (b, o, n) => ((MultiSelectionPicker)b).ShowSelected());
        public static readonly BindableProperty AllowEmptyProperty = BindableProperty.Create(nameof(AllowEmpty), typeof(bool), typeof(MultiSelectionPicker), true);

        public List<string> ItemsSource
        {
            get => (List<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public List<int> SelectedIndices
        {
            get => (List<int>)GetValue(SelectedIndicesProperty);
            set => SetValue(SelectedIndicesProperty, value);
        }

        public bool AllowEmpty
        {
            get => (bool)GetValue(AllowEmptyProperty);
            set => SetValue(AllowEmptyProperty, value);
        }

        public MultiSelectionPicker()
        {
            // Read-only keeps the keyboard from editing the joined text; the tap gesture replaces
            // typing.
            IsReadOnly = true;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(PickItems) });
        }

        void ShowSelected()
        {
            if (ItemsSource == null || SelectedIndices == null)
            {
                return;
            }
            // Out-of-range indices are skipped and order follows SelectedIndices. For example,
            // items [A, B, C] with indices [2, 5, 0] show "C, A".
            Text = string.Join(", ", SelectedIndices.Where(i => i >= 0 && i < ItemsSource.Count).Select(i => ItemsSource[i]));
        }

        async void PickItems()
        {
            if (ItemsSource == null)
            {
                return;
            }
            // Walks up the parents to the enclosing Page, which is needed for DisplayActionSheet.
            // With no page, the loop below never runs and SelectedIndices is set from the text
            // alone.
            var page = this.Parent;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            // the ticks start from what the entry shows, which callers may set as text
            var shown = (Text ?? "").Split(new[] { ", " }, System.StringSplitOptions.None);
            // Ticks are matched by item text, so every item equal to a shown name is ticked. An
            // item containing ", " cannot match after the split.
            var selected = Enumerable.Range(0, ItemsSource.Count).Where(i => shown.Contains(ItemsSource[i])).ToList();
            while (page != null)
            {
                var choices = ItemsSource.Select((item, i) => (selected.Contains(i) ? "[x] " : "[ ] ") + item).ToArray();
                // The sheet returns the chosen label. "Done", dismissal, or null are not in
                // choices, so IndexOf gives -1 and the loop ends.
                var index = System.Array.IndexOf(choices, await ((Page)page).DisplayActionSheet(Placeholder, "Done", null, choices));
                if (index < 0)
                {
                    break;
                }
                // Toggles the tapped item. When removing the last tick with AllowEmpty false, the
                // item is put back so at least one stays selected.
                if (!selected.Remove(index))
                {
                    selected.Add(index);
                }
                else if (!AllowEmpty && selected.Count == 0)
                {
                    selected.Add(index);
                }
            }
            // Indices are stored sorted. Assigning a new list fires the property-changed handler,
            // which redraws Text.
            SelectedIndices = selected.OrderBy(i => i).ToList();
        }
    }
}
