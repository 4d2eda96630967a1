// Stand-in for the phone (Xamarin.Forms platform side): what the screen shows, as text. The
// visible page's title and toolbar, its visible elements in order, list rows, the open dialog,
// and what the app asked of the device since the last input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace Phone
{
    public static partial class Screen
    {
        /// <summary>The screen as text.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            var page = Visible;
            if (page == null)
            {
                sb.AppendLine("=== (no page) ===");
            }
            else
            {
                sb.AppendLine("=== " + PageLabel(page) + " ===");
                var toolbar = ToolbarItems.ToList();
                if (toolbar.Count > 0)
                {
                    sb.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(t => "<" + (t.Text ?? SourceName(t.IconImageSource) ?? "?") + ">" + NameSuffix(t) + (t.IsEnabled ? "" : " (disabled)"))));
                }
                if (page.IsBusy)
                {
                    sb.AppendLine("(busy)");
                }
                var lines = new List<string>();
                Visit(page, lines, "  ");
                foreach (var line in lines)
                {
                    sb.AppendLine(line);
                }
            }
            foreach (var d in Dialogs.Open)
            {
                AppendDialog(sb, d);
            }
            var pages = PagesShown;
            if (pages.Count > 1)
            {
                sb.AppendLine("shown: " + string.Join(" -> ", pages));
            }
            if (Status != null)
            {
                sb.AppendLine("phone: " + Status);
            }
            foreach (var line in RecentDeviceLines)
            {
                sb.AppendLine("device: " + line);
            }
            foreach (var line in RecentErrors)
            {
                sb.AppendLine("error: " + line);
            }
            return sb.ToString();
        }

        /// <summary>A page's title (or class name when it has none) and its class.</summary>
        public static string PageLabel(Page page)
        {
            if (page == null)
            {
                return "no page";
            }
            var title = page.Title;
            return string.IsNullOrEmpty(title) ? page.GetType().Name : $"{title} ({page.GetType().Name})";
        }

        static void AppendDialog(StringBuilder sb, Dialog d)
        {
            switch (d.Kind)
            {
                case DialogKind.Alert:
                    sb.AppendLine("--- alert: " + (d.Title ?? ""));
                    break;
                case DialogKind.ActionSheet:
                    sb.AppendLine("--- action sheet: " + (d.Title ?? ""));
                    break;
                default:
                    sb.AppendLine("--- prompt: " + (d.Title ?? ""));
                    break;
            }
            if (!string.IsNullOrEmpty(d.Message))
            {
                foreach (var line in d.Message.Replace("\r", "").Split('\n'))
                {
                    sb.AppendLine("    " + line);
                }
            }
            if (d.Kind == DialogKind.Prompt)
            {
                sb.AppendLine("    [prompt: " + (string.IsNullOrEmpty(d.Text) ? "(" + (d.Placeholder ?? "") + ")" : d.Text) + "]");
            }
            sb.AppendLine("    " + string.Join(" ", d.Buttons.Select(b => "<" + b + ">")));
        }

        static string NameSuffix(object e)
        {
            var n = NameOf(e);
            return n == null ? "" : " #" + n;
        }

        /// <summary>The file name an image source shows (file, uri, or the resource id's file name).</summary>
        public static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return null;
                case FileImageSource f:
                    return f.File;
                case UriImageSource u:
                    return u.Uri?.ToString();
                case FontImageSource font:
                    return "glyph " + font.Glyph;
                case StreamImageSource s:
                    var found = FindResourceName(s.Stream, 0);
                    return found ?? "(image)";
                default:
                    return "(image)";
            }
        }

        static string FindResourceName(Delegate d, int depth)
        {
            if (d == null || depth > 4 || d.Target == null)
            {
                return null;
            }
            foreach (var f in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var v = f.GetValue(d.Target);
                if (v is string s && ImageFile.IsMatch(s))
                {
                    return ShortResource(s);
                }
            }
            foreach (var f in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.GetValue(d.Target) is Delegate inner)
                {
                    var r = FindResourceName(inner, depth + 1);
                    if (r != null)
                    {
                        return r;
                    }
                }
            }
            return null;
        }

        static readonly System.Text.RegularExpressions.Regex ImageFile = new System.Text.RegularExpressions.Regex(@"^[\w\-. /\\:]+\.(png|jpe?g|gif|bmp|webp|svg)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        static string ShortResource(string id)
        {
            // Community.Images.icon_edit.png -> icon_edit.png
            var parts = id.Split('.');
            if (parts.Length >= 2)
            {
                return parts[parts.Length - 2] + "." + parts[parts.Length - 1];
            }
            return id;
        }

        static string Value(object v) => v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);

        /// <summary>Dumps an element (one or more lines) at an indent; skips what is not visible.</summary>
        static void Visit(Element e, List<string> lines, string indent)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible))
            {
                return;
            }
            string name = NameSuffix(e);
            string disabled = e is VisualElement v2 && !v2.IsEnabled && !(e is Layout) ? " (disabled)" : "";
            string tappable = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !(e is Layout) ? " (tap)" : "";
            string red = e is InputView iv0 && iv0.BackgroundColor == Color.Red ? " (red)" : "";
            switch (e)
            {
                case Page p when !(p is ContentPage):
                    return;
                case Label l:
                    {
                        var text = TextOf(l);
                        if (!string.IsNullOrEmpty(text))
                        {
                            var parts = text.Replace("\r", "").Split('\n');
                            string q = inRow ? "" : "\"";
                            for (int i = 0; i < parts.Length; i++)
                            {
                                bool last = i == parts.Length - 1;
                                lines.Add(indent + (i == 0 ? q : " ") + parts[i] + (last ? q + name + tappable : ""));
                            }
                        }
                        else if (name.Length > 0 && tappable.Length > 0)
                        {
                            lines.Add(indent + "\"\"" + name + tappable);
                        }
                        return;
                    }
                case Entry en:
                    lines.Add(indent + "[" + (NameOf(e) is string n1 ? n1 + ": " : "") + FieldText(en.Text, en.Placeholder, en.IsPassword) + "]" + (en.IsReadOnly ? " (read-only)" : "") + disabled + red);
                    return;
                case Editor ed:
                    lines.Add(indent + "[" + (NameOf(e) is string n2 ? n2 + ": " : "") + FieldText(ed.Text, ed.Placeholder, false) + "]" + (ed.IsReadOnly ? " (read-only)" : "") + disabled + red);
                    return;
                case SearchBar sbar:
                    lines.Add(indent + "[search" + (NameOf(e) is string n3 ? " " + n3 : "") + ": " + FieldText(sbar.Text, sbar.Placeholder, false) + "]" + disabled);
                    return;
                case Button b:
                    lines.Add(indent + "<" + (b.Text ?? SourceName(b.ImageSource) ?? "") + ">" + name + disabled);
                    return;
                case ImageButton ib:
                    lines.Add(indent + "<img " + (SourceName(ib.Source) ?? "") + ">" + name + disabled);
                    return;
                case ZXing.Net.Mobile.Forms.ZXingBarcodeImageView bc:
                    lines.Add(indent + "barcode \"" + bc.BarcodeValue + "\" image " + (SourceName(bc.Source) ?? "(none)") + name);
                    return;
                case Image im:
                    lines.Add(indent + "image " + (SourceName(im.Source) ?? "(none)") + name + tappable);
                    return;
                case Picker pk:
                    {
                        var items = PickerItems(pk);
                        string selected = pk.SelectedIndex >= 0 && pk.SelectedIndex < items.Count ? items[pk.SelectedIndex] : "(" + (pk.Title ?? "none") + ")";
                        lines.Add(indent + "pick" + name + ": " + selected + " [" + items.Count + " items]" + disabled);
                        return;
                    }
                case DatePicker dp:
                    lines.Add(indent + "date" + name + ": " + dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "yyyy-MM-dd" : dp.Format, CultureInfo.InvariantCulture) + disabled);
                    return;
                case TimePicker tp:
                    // The time always shows as hh:mm and ignores the picker's Format, which
                    // defaults to "t" in Xamarin.Forms. On a phone the picker displays the time in
                    // that format.
                    lines.Add(indent + "time" + name + ": " + tp.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + disabled);
                    return;
                case CheckBox cb:
                    lines.Add(indent + (cb.IsChecked ? "[x]" : "[ ]") + name + disabled);
                    return;
                case Switch sw:
                    lines.Add(indent + "switch" + name + ": " + (sw.IsToggled ? "on" : "off") + disabled);
                    return;
                case RadioButton rb:
                    lines.Add(indent + (rb.IsChecked ? "(o) " : "( ) ") + Value(rb.Content) + name + disabled);
                    return;
                case Slider sl:
                    lines.Add(indent + "slider" + name + ": " + Value(sl.Value) + disabled);
                    return;
                case Stepper st:
                    lines.Add(indent + "stepper" + name + ": " + Value(st.Value) + disabled);
                    return;
                case ProgressBar pb:
                    lines.Add(indent + "progress" + name + ": " + Value(pb.Progress));
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning)
                    {
                        lines.Add(indent + "(busy)" + name);
                    }
                    return;
                case WebView wv:
                    lines.Add(indent + "web" + name + ": " + (wv.Source is UrlWebViewSource u ? u.Url : wv.Source is HtmlWebViewSource h ? "(html) " + Short(h.Html) : ""));
                    return;
                case ListView lv:
                    DumpListView(lv, lines, indent, name);
                    return;
                case CarouselView carousel:
                    DumpItems(carousel, lines, indent, "carousel" + name, carousel.Position);
                    return;
                case ItemsView iv:
                    DumpItems(iv, lines, indent, "collection" + name, -1);
                    return;
                case SwipeView sv:
                    {
                        foreach (var child in Children(sv))
                        {
                            Visit(child, lines, indent);
                        }
                        var items = SwipeItems(sv);
                        if (items.Count > 0)
                        {
                            lines.Add(indent + "swipe" + name + ": " + string.Join(", ", items.Select(SwipeText)));
                        }
                        return;
                    }
            }
            if (tappable.Length > 0 || (name.Length > 0 && e is Frame))
            {
                // A tappable layout/frame: mark it, then its content.
                if (tappable.Length > 0)
                {
                    lines.Add(indent + "(tap" + (name.Length > 0 ? name : "") + ":)");
                }
            }
            foreach (var child in Children(e))
            {
                Visit(child, lines, indent);
            }
            if (e.GetType().Assembly != typeof(Page).Assembly && !(e is Layout) && !(e is ContentView) && !(e is Page) && !Children(e).Any() && !(e is Cell))
            {
                // A control of another assembly (map, barcode view ...): show its type and name.
                lines.Add(indent + "(" + e.GetType().Name + ")" + name + DescribeForeign(e));
            }
        }

        static string DescribeForeign(Element e)
        {
            if (e.GetType().GetProperty("MapType")?.GetValue(e) is object mapType && e is System.Collections.IEnumerable mapPins)
            {
                // A map: its type, the centre of the region it was moved to and the positions of its pins.
                var pins = mapPins.Cast<object>().Select(p => Value(p.GetType().GetProperty("Position")?.GetValue(p))).ToList();
                var region = e.GetType().GetProperty("VisibleRegion")?.GetValue(e);
                return " " + mapType + (region != null ? " centre " + Value(region.GetType().GetProperty("Center").GetValue(region)) : "")
                    + (pins.Count > 0 ? " pin " + string.Join("; ", pins) : "");
            }
            foreach (var prop in new[] { "BarcodeValue", "Text", "Source" })
            {
                var p = e.GetType().GetProperty(prop);
                if (p != null && p.GetIndexParameters().Length == 0)
                {
                    try
                    {
                        var v = p.GetValue(e);
                        if (v != null)
                        {
                            return " " + prop + "=" + (v is ImageSource src ? SourceName(src) : Value(v));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return "";
        }

        static string Short(string s) => s == null ? "" : (s.Length > 60 ? s.Substring(0, 60) + "..." : s).Replace("\n", " ");

        static string FieldText(string text, string placeholder, bool password)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "(" + (placeholder ?? "") + ")";
            }
            // A password shows here as one star per character, where Android's password field
            // draws dots.
            return password ? new string('*', text.Length) : text;
        }

        /// <summary>The texts of a row's content on one line, " | " between them.</summary>
        [ThreadStatic]
        static bool inRow;

        public static string RowText(Element root)
        {
            var lines = new List<string>();
            bool was = inRow;
            inRow = true;
            try
            {
                Visit(root, lines, "");
            }
            finally
            {
                inRow = was;
            }
            return string.Join(" | ", lines.Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case null:
                    return "";
                case ImageCell ic:
                    return Join(ic.Text, ic.Detail, SourceName(ic.ImageSource) is string s ? "image " + s : null);
                case TextCell tc:
                    return Join(tc.Text, tc.Detail);
                case SwitchCell sc:
                    return Join(sc.Text, "switch: " + (sc.On ? "on" : "off"));
                case EntryCell ec:
                    return Join(ec.Label, "[" + FieldText(ec.Text, ec.Placeholder, false) + "]");
                case ViewCell vc:
                    return vc.View == null || !vc.View.IsVisible ? "" : RowText(vc.View);
                default:
                    return cell.GetType().Name;
            }
        }

        static string Join(params string[] parts) => string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)));

        static void DumpListView(ListView lv, List<string> lines, string indent, string name)
        {
            int count = RowCount(lv);
            lines.Add(indent + "list" + name + ": " + count + (count == 1 ? " row" : " rows") + (lv.IsRefreshing ? " (refreshing)" : "") + (lv.IsEnabled ? "" : " (disabled)"));
            if (lv.HeaderElement != null)
            {
                Visit(lv.HeaderElement, lines, indent + "  ");
            }
            else if (lv.Header is string hs)
            {
                lines.Add(indent + "  \"" + hs + "\"");
            }
            int shown = 0;
            foreach (var row in Rows(lv))
            {
                // At most MaxRows item rows are written, with the rest counted on one line, while
                // a ListView on a phone shows every row by scrolling. Group header rows are
                // written without counting toward that limit.
                if (shown >= MaxRows)
                {
                    lines.Add(indent + "    ... " + (count - shown) + " more");
                    break;
                }
                if (row.IsHeader)
                {
                    var header = row.Cell != null ? CellText(row.Cell) : Value(row.Item);
                    lines.Add(indent + "  -- " + header + " --");
                    continue;
                }
                shown++;
                string selected = lv.SelectedItem != null && Equals(lv.SelectedItem, row.Item) ? " *" : "";
                string text = CellText(row.Cell);
                var swipe = SwipeItems((row.Cell as ViewCell)?.View, row.Cell);
                string swipeText = swipe.Count > 0 && !(text.Contains("swipe")) ? " | swipe: " + string.Join(", ", swipe.Select(SwipeText)) : "";
                lines.Add(indent + "    [" + row.Global + "]" + selected + " " + text + swipeText);
            }
            if (lv.FooterElement != null)
            {
                Visit(lv.FooterElement, lines, indent + "  ");
            }
            else if (lv.Footer is string fs)
            {
                lines.Add(indent + "  \"" + fs + "\"");
            }
        }

        static void DumpItems(ItemsView iv, List<string> lines, string indent, string label, int position)
        {
            var items = Items(iv).ToList();
            lines.Add(indent + label + ": " + items.Count + (items.Count == 1 ? " item" : " items") + (iv.IsEnabled ? "" : " (disabled)"));
            if (items.Count == 0)
            {
                if (iv.EmptyView is string es)
                {
                    lines.Add(indent + "  \"" + es + "\"");
                }
                else if (iv.EmptyView is View ev)
                {
                    Visit(ev, lines, indent + "  ");
                }
                return;
            }
            object selected = (iv as SelectableItemsView)?.SelectedItem;
            for (int i = 0; i < items.Count; i++)
            {
                if (i >= MaxRows)
                {
                    // As for lists, only the first MaxRows items are written. A CollectionView or
                    // CarouselView on a phone scrolls through all of them.
                    lines.Add(indent + "    ... " + (items.Count - i) + " more");
                    break;
                }
                var view = ItemView(iv, items[i]);
                string text = view != null ? RowText(view) : Value(items[i]);
                string mark = (position == i ? " >" : "") + (selected != null && Equals(selected, items[i]) ? " *" : "");
                lines.Add(indent + "    [" + i + "]" + mark + " " + text);
            }
        }
    }
}
