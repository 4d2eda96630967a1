// Stand-in for the phone (Xamarin.Forms platform side): the user's fingers. Input helpers used by
// the screen loop and by tests: each finds its element on the visible page, acts as a renderer
// would on a touch, then drains the UI queue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static partial class Screen
    {
        // ---------------------------------------------------------------- names

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The app's own instance fields of a page (x:Name fields and code-made controls).</summary>
        static FieldInfo[] PageFields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var fields))
                {
                    return fields;
                }
                var list = new List<FieldInfo>();
                for (var x = t; x != null && x.Assembly != typeof(Page).Assembly && x != typeof(object); x = x.BaseType)
                {
                    list.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.Name.Contains("<")));
                }
                fields = list.ToArray();
                fieldCache[t] = fields;
                return fields;
            }
        }

        static readonly MethodInfo nameOf = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>An element's x:Name (its name scope), else the name of the page field holding it; null when it has none.</summary>
        public static string NameOf(object element)
        {
            if (element == null)
            {
                return null;
            }
            if (element is Element el)
            {
                for (var x = el; x != null; x = x.Parent)
                {
                    if (NameScope.GetNameScope(x) is NameScope scope && nameOf != null)
                    {
                        try
                        {
                            if (nameOf.Invoke(scope, new[] { element }) is string n && n.Length > 0)
                            {
                                return n;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            foreach (var page in VisibleChain.Reverse())
            {
                foreach (var f in PageFields(page.GetType()))
                {
                    if (!f.FieldType.IsValueType && f.FieldType != typeof(string))
                    {
                        object v;
                        try
                        {
                            v = f.GetValue(page);
                        }
                        catch
                        {
                            continue;
                        }
                        if (ReferenceEquals(v, element))
                        {
                            return f.Name;
                        }
                    }
                }
            }
            return null;
        }

        // ---------------------------------------------------------------- finding

        /// <summary>The toolbar items shown: those of the visible page and of the pages holding it.</summary>
        public static IReadOnlyList<ToolbarItem> ToolbarItems
        {
            get
            {
                var list = new List<ToolbarItem>();
                foreach (var page in VisibleChain.Reverse())
                {
                    list.AddRange(page.ToolbarItems);
                }
                return list;
            }
        }

        /// <summary>The text an element shows (label, button, entry, toolbar item, image file ...), null when none.</summary>
        public static string TextOf(object e)
        {
            switch (e)
            {
                case Label l:
                    return l.Text ?? (l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : null);
                case Button b:
                    return string.IsNullOrEmpty(b.Text) ? SourceName(b.ImageSource) : b.Text;
                case MenuItem m:
                    return string.IsNullOrEmpty(m.Text) ? SourceName(m.IconImageSource) : m.Text;
                case Entry en:
                    return string.IsNullOrEmpty(en.Text) ? en.Placeholder : en.Text;
                case Editor ed:
                    return string.IsNullOrEmpty(ed.Text) ? ed.Placeholder : ed.Text;
                case SearchBar sb:
                    return string.IsNullOrEmpty(sb.Text) ? sb.Placeholder : sb.Text;
                case Span s:
                    return s.Text;
                case TextCell tc:
                    return tc.Text;
                case SwitchCell sc:
                    return sc.Text;
                case EntryCell ec:
                    return ec.Label;
                case RadioButton rb:
                    return rb.Content as string;
                case ImageButton ib:
                    return SourceName(ib.Source);
                case Image im:
                    return SourceName(im.Source);
                case Picker p:
                    return p.Title;
                default:
                    return null;
            }
        }

        /// <summary>Finds an element on the visible page: by x:Name (FindByName), else a page field of that name, else the first visible element showing that text.</summary>
        public static object Find(string nameOrText)
        {
            var found = TryFind(nameOrText);
            if (found == null)
            {
                throw new PhoneException($"no \"{nameOrText}\" on {PageLabel(Visible)}");
            }
            return found;
        }

        public static object TryFind(string nameOrText)
        {
            if (string.IsNullOrEmpty(nameOrText))
            {
                return null;
            }
            var chain = VisibleChain.Reverse().ToList();
            if (chain.Count == 0)
            {
                return null;
            }
            foreach (var page in chain)
            {
                object byName = null;
                try
                {
                    byName = page.FindByName(nameOrText);
                }
                catch
                {
                }
                if (byName != null)
                {
                    return byName;
                }
            }
            foreach (var page in chain)
            {
                var f = PageFields(page.GetType()).FirstOrDefault(x => x.Name == nameOrText);
                if (f != null)
                {
                    var v = f.GetValue(page);
                    if (v != null)
                    {
                        return v;
                    }
                }
            }
            var visible = ToolbarItems.Cast<object>().Concat(TreeWithRows(Visible)).ToList();
            var named = visible.FirstOrDefault(e => NameOf(e) == nameOrText);
            if (named != null)
            {
                return named;
            }
            var exact = visible.FirstOrDefault(e => TextOf(e) == nameOrText);
            if (exact != null)
            {
                return exact;
            }
            string wanted = nameOrText.Trim();
            return visible.FirstOrDefault(e => string.Equals(TextOf(e)?.Trim(), wanted, StringComparison.OrdinalIgnoreCase));
        }

        public static T Find<T>(string nameOrText) where T : class
        {
            var found = Find(nameOrText);
            return found as T ?? throw new PhoneException($"\"{nameOrText}\" is a {found.GetType().Name}, not a {typeof(T).Name}");
        }

        // ---------------------------------------------------------------- acting

        static void RequireNoDialog()
        {
            var d = Dialogs.Current;
            if (d != null)
            {
                throw new PhoneException($"a dialog is open ({d}): answer it first");
            }
        }

        /// <summary>Taps an element found by name or text (a button of the open dialog answers it).</summary>
        public static void Tap(string nameOrText)
        {
            var d = Dialogs.Current;
            if (d != null)
            {
                if (d.Buttons.Any(b => string.Equals(b?.Trim(), nameOrText?.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    Answer(nameOrText);
                    return;
                }
                RequireNoDialog();
            }
            var target = Find(nameOrText);
            Run(() => TapElement(target));
        }

        /// <summary>Taps an element.</summary>
        public static void Tap(object element)
        {
            RequireNoDialog();
            Run(() => TapElement(element));
        }

        /// <summary>Is the element on screen (it and every layout holding it visible, up to its page)?</summary>
        public static bool IsShown(object e)
        {
            for (var x = e as Element; x != null && !(x is Page); x = x.Parent)
            {
                if (x is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        static void RequireEnabled(object e)
        {
            if (!IsShown(e))
            {
                throw new PhoneException($"{Describe(e)} is not shown");
            }
            for (var x = e as Element; x != null; x = x.Parent)
            {
                if (x is VisualElement ve && !ve.IsEnabled)
                {
                    throw new PhoneException($"{Describe(e)} is disabled");
                }
                if (x is Page)
                {
                    break;
                }
            }
            if (e is MenuItem m && !m.IsEnabled)
            {
                throw new PhoneException($"{Describe(e)} is disabled");
            }
        }

        internal static string Describe(object e)
        {
            if (e == null)
            {
                return "nothing";
            }
            var name = NameOf(e);
            var text = TextOf(e);
            return e.GetType().Name + (name != null ? " " + name : "") + (text != null ? $" \"{text}\"" : "");
        }

        static void TapElement(object target)
        {
            RequireEnabled(target);
            switch (target)
            {
                case MenuItem m:
                    ((IMenuItemController)m).Activate();
                    return;
                case Button b:
                    b.SendClicked();
                    return;
                case ImageButton ib:
                    ib.SendClicked();
                    return;
                case CheckBox cb:
                    cb.IsChecked = !cb.IsChecked;
                    return;
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return;
                case RadioButton rb:
                    rb.IsChecked = true;
                    return;
                case SwitchCell sc:
                    sc.On = !sc.On;
                    return;
                case Cell cell when cell.Parent is ListView lv:
                    TapRow(lv, cell);
                    return;
            }
            if (target is Element el)
            {
                for (var x = el; x != null && !(x is Page); x = x.Parent)
                {
                    if (x is View v)
                    {
                        // When a view has only recognizers that need two or more taps, one of them
                        // is still fired by this single tap; on a device a recognizer with
                        // NumberOfTapsRequired of two fires only on a double tap.
                        var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().OrderBy(g => g.NumberOfTapsRequired == 1 ? 0 : 1).FirstOrDefault();
                        if (tap != null)
                        {
                            tap.SendTapped(v);
                            return;
                        }
                        var click = v.GestureRecognizers.OfType<ClickGestureRecognizer>().FirstOrDefault();
                        if (click != null)
                        {
                            click.SendClicked(v, ButtonsMask.Primary);
                            return;
                        }
                    }
                    if (x != el && (x is Button || x is ImageButton))
                    {
                        TapElement(x);
                        return;
                    }
                    if (x is Cell c && c.Parent is ListView lv)
                    {
                        TapRow(lv, c);
                        return;
                    }
                    if (x.Parent is ItemsView && TryGetItemOf(x, out var owner, out var item))
                    {
                        SelectItem(owner, item, false);
                        return;
                    }
                }
                if (el is VisualElement ve && (ve is InputView || ve is Picker || ve is DatePicker || ve is TimePicker || ve is SearchBar))
                {
                    FocusElement(ve);
                    return;
                }
            }
            throw new PhoneException($"nothing happens on tapping {Describe(target)}");
        }

        static readonly FieldInfo isFocusedKey = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>Gives an element the focus (raises Focused), as a touch on a field does.</summary>
        public static void FocusElement(VisualElement ve)
        {
            if (isFocusedKey?.GetValue(null) is BindablePropertyKey key)
            {
                // If the element already has the focus, it is cleared and set again so that
                // Focused is raised once more; touching a field that already has the focus on a
                // device does not raise Focused again.
                if (ve.IsFocused)
                {
                    ve.SetValueFromRenderer(key, false);
                }
                ve.SetValueFromRenderer(key, true);
            }
        }

        static void UnfocusElement(VisualElement ve)
        {
            if (ve.IsFocused && isFocusedKey?.GetValue(null) is BindablePropertyKey key)
            {
                ve.SetValueFromRenderer(key, false);
            }
        }

        static bool HasListeners(object target, string eventName)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null && typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    return f.GetValue(target) != null;
                }
            }
            return false;
        }

        static bool RaiseEvent(object target, string eventName, object args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null && typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    if (f.GetValue(target) is Delegate d)
                    {
                        d.DynamicInvoke(target, args);
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>Types text into an entry, editor or search bar (raising Completed and Unfocused where the app listens);
        /// also sets a date/time picker, slider, stepper, a picker by item text, or the open prompt ("prompt").</summary>
        public static void Type(string name, string text)
        {
            var d = Dialogs.Current;
            if (d != null)
            {
                if (d.Kind == DialogKind.Prompt && (name == "prompt" || name == "dialog" || TryFind(name) == null))
                {
                    d.Text = text;
                    return;
                }
                RequireNoDialog();
            }
            var target = Find(name);
            Run(() => TypeInto(target, text ?? ""));
        }

        static void TypeInto(object target, string text)
        {
            RequireEnabled(target);
            var inv = CultureInfo.InvariantCulture;
            switch (target)
            {
                case SearchBar sb:
                    sb.Text = text;
                    // In this stub the search is always submitted right after the text is set,
                    // which raises SearchButtonPressed; on a device a search bar raises it only
                    // when the user presses the keyboard's search key.
                    sb.OnSearchButtonPressed();
                    return;
                case InputView iv:
                    if (iv.IsReadOnly)
                    {
                        throw new PhoneException($"{Describe(target)} is read-only");
                    }
                    if (iv is Entry entry && entry.MaxLength >= 0 && text.Length > entry.MaxLength)
                    {
                        text = text.Substring(0, entry.MaxLength);
                    }
                    // Text is set in one step, so TextChanged fires once with the whole text; on a
                    // device keyboard the text changes one character at a time, and TextChanged
                    // fires for each character.
                    iv.Text = text;
                    // Completed is sent after every typing call when a handler is attached; on a
                    // device an entry or editor raises Completed only when the user presses the
                    // return or done key.
                    if (iv is Entry e1 && HasListeners(e1, "Completed"))
                    {
                        e1.SendCompleted();
                    }
                    else if (iv is Editor e2 && HasListeners(e2, "Completed"))
                    {
                        e2.SendCompleted();
                    }
                    // Focused is never raised before the text is set, so an app hears Unfocused,
                    // or nothing, without a matching Focused; on a device a field gets the focus
                    // before any typing.
                    if (iv.IsFocused)
                    {
                        UnfocusElement(iv);
                    }
                    else if (HasListeners(iv, "Unfocused"))
                    {
                        RaiseEvent(iv, "Unfocused", new FocusEventArgs(iv, false));
                    }
                    return;
                case EntryCell ec:
                    ec.Text = text;
                    // An entry cell here always raises Completed after its text is set, whereas a
                    // device raises it only on the keyboard's return key.
                    ec.SendCompleted();
                    return;
                case DatePicker dp:
                    if (!DateTime.TryParse(text, inv, DateTimeStyles.None, out var date) && !DateTime.TryParse(text, out date))
                    {
                        throw new PhoneException($"\"{text}\" is no date");
                    }
                    dp.Date = date.Date;
                    return;
                case TimePicker tp:
                    if (!TimeSpan.TryParse(text, inv, out var time))
                    {
                        throw new PhoneException($"\"{text}\" is no time");
                    }
                    tp.Time = time;
                    return;
                case Slider sl:
                    sl.Value = double.Parse(text, inv);
                    return;
                case Stepper st:
                    st.Value = double.Parse(text, inv);
                    return;
                case Picker p:
                    PickIn(p, text);
                    return;
            }
            throw new PhoneException($"cannot type into {Describe(target)}");
        }

        /// <summary>The texts a picker shows for its items.</summary>
        public static IReadOnlyList<string> PickerItems(Picker p)
        {
            if (p.ItemsSource == null)
            {
                return p.Items.ToList();
            }
            var list = new List<string>();
            foreach (var item in p.ItemsSource)
            {
                list.Add(PickerText(p, item));
            }
            return list;
        }

        static string PickerText(Picker p, object item)
        {
            if (item == null)
            {
                return "";
            }
            if (p.ItemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path))
            {
                object v = item;
                foreach (var part in b.Path.Split('.'))
                {
                    var prop = v?.GetType().GetProperty(part);
                    v = prop?.GetValue(v);
                }
                return v?.ToString() ?? "";
            }
            return item.ToString();
        }

        static void PickIn(Picker p, string text)
        {
            var items = PickerItems(p);
            int index;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                index = items.ToList().FindIndex(x => x == text);
                if (index < 0)
                {
                    index = items.ToList().FindIndex(x => string.Equals(x?.Trim(), text?.Trim(), StringComparison.OrdinalIgnoreCase));
                }
                if (index < 0)
                {
                    throw new PhoneException($"{Describe(p)} has no item \"{text}\"");
                }
            }
            if (index < -1 || index >= items.Count)
            {
                throw new PhoneException($"{Describe(p)} has {items.Count} items: no index {index}");
            }
            p.SelectedIndex = index;
        }

        /// <summary>Picks the item at an index (or with that text) in a picker; on another control, its Toggle(int)/Pick(int)/SelectIndex(int) method or SelectedIndex property.</summary>
        public static void Pick(string name, string indexOrText)
        {
            RequireNoDialog();
            var target = Find(name);
            Run(() =>
            {
                RequireEnabled(target);
                if (target is Picker p)
                {
                    PickIn(p, indexOrText);
                    return;
                }
                if (!int.TryParse(indexOrText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
                {
                    throw new PhoneException($"pick on {Describe(target)} needs an index");
                }
                foreach (var method in new[] { "Toggle", "Pick", "SelectIndex" })
                {
                    var m = target.GetType().GetMethod(method, new[] { typeof(int) });
                    if (m != null)
                    {
                        m.Invoke(target, new object[] { index });
                        return;
                    }
                }
                var prop = target.GetType().GetProperty("SelectedIndex");
                if (prop != null && prop.CanWrite && prop.PropertyType == typeof(int))
                {
                    prop.SetValue(target, index);
                    return;
                }
                throw new PhoneException($"cannot pick in {Describe(target)}");
            });
        }

        public static void Pick(string name, int index) => Pick(name, index.ToString(CultureInfo.InvariantCulture));

        /// <summary>Checks (toggles) a check box, switch or switch cell; a radio button is checked.</summary>
        public static void Check(string name)
        {
            RequireNoDialog();
            var target = Find(name);
            if (!(target is CheckBox || target is Switch || target is SwitchCell || target is RadioButton))
            {
                throw new PhoneException($"{Describe(target)} has nothing to check");
            }
            Run(() => TapElement(target));
        }

        // ---------------------------------------------------------------- lists

        /// <summary>The first visible ListView or CollectionView/CarouselView of the visible page.</summary>
        static Element FirstList()
        {
            return Tree(Visible).FirstOrDefault(e => e is ListView || e is ItemsView)
                ?? throw new PhoneException($"no list on {PageLabel(Visible)}");
        }

        static Element FindList(string list)
        {
            if (string.IsNullOrEmpty(list))
            {
                return FirstList();
            }
            var target = Find(list);
            if (target is ListView || target is ItemsView)
            {
                return (Element)target;
            }
            throw new PhoneException($"{Describe(target)} is not a list");
        }

        static void TapRow(ListView lv, Cell cell)
        {
            var row = Rows(lv, int.MaxValue).FirstOrDefault(r => r.Cell == cell && !r.IsHeader);
            if (row == null)
            {
                throw new PhoneException("that row is not in the list");
            }
            TapRow(lv, row);
        }

        static void TapRow(ListView lv, ListRow row)
        {
            if (!lv.IsEnabled)
            {
                throw new PhoneException($"{Describe(lv)} is disabled");
            }
            if (row.Cell != null && !row.Cell.IsEnabled)
            {
                throw new PhoneException($"row {row.Global} is disabled");
            }
            if (lv.IsGroupingEnabled)
            {
                lv.NotifyRowTapped(row.Group, row.Index, row.Cell);
            }
            else
            {
                lv.NotifyRowTapped(row.Index, row.Cell);
            }
        }

        static void SelectItem(ItemsView iv, object item, bool viaRow)
        {
            if (!iv.IsEnabled)
            {
                throw new PhoneException($"{Describe(iv)} is disabled");
            }
            switch (iv)
            {
                case CarouselView carousel:
                    carousel.CurrentItem = item;
                    return;
                case SelectableItemsView sel:
                    if (sel.SelectionMode == SelectionMode.Multiple)
                    {
                        var list = sel.SelectedItems;
                        if (list.Contains(item))
                        {
                            list.Remove(item);
                        }
                        else
                        {
                            list.Add(item);
                        }
                        return;
                    }
                    if (sel.SelectionMode == SelectionMode.None && viaRow)
                    {
                        var view = ItemView(iv, item);
                        var tap = view == null ? null : Tree(view).OfType<View>().Select(v => new { v, g = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() }).FirstOrDefault(x => x.g != null);
                        if (tap != null)
                        {
                            tap.g.SendTapped(tap.v);
                            return;
                        }
                    }
                    sel.SelectedItem = item;
                    return;
            }
            throw new PhoneException($"cannot select in {Describe(iv)}");
        }

        /// <summary>Taps the row at an index (items counted across groups, from 0): ListView row tap with its cell; CollectionView selection; CarouselView current item.</summary>
        public static void Row(string list, int index)
        {
            RequireNoDialog();
            var target = FindList(list);
            Run(() =>
            {
                if (target is ListView lv)
                {
                    var row = Rows(lv, index + 1).FirstOrDefault(r => !r.IsHeader && r.Global == index);
                    if (row == null)
                    {
                        throw new PhoneException($"{Describe(lv)} has {RowCount(lv)} rows: no row {index}");
                    }
                    TapRow(lv, row);
                    return;
                }
                var iv = (ItemsView)target;
                var items = Items(iv).ToList();
                if (index < 0 || index >= items.Count)
                {
                    throw new PhoneException($"{Describe(iv)} has {items.Count} items: no item {index}");
                }
                SelectItem(iv, items[index], true);
            });
        }

        /// <summary>The root view of a row (ListView ViewCell view, or the item view of a CollectionView), with its cell.</summary>
        static void RowParts(Element list, int index, out Cell cell, out View view)
        {
            cell = null;
            view = null;
            if (list is ListView lv)
            {
                var row = Rows(lv, index + 1).FirstOrDefault(r => !r.IsHeader && r.Global == index)
                    ?? throw new PhoneException($"{Describe(lv)} has {RowCount(lv)} rows: no row {index}");
                cell = row.Cell;
                view = (cell as ViewCell)?.View;
                return;
            }
            if (list is ItemsView iv)
            {
                var items = Items(iv).ToList();
                if (index < 0 || index >= items.Count)
                {
                    throw new PhoneException($"{Describe(iv)} has {items.Count} items: no item {index}");
                }
                view = ItemView(iv, items[index]);
                return;
            }
            throw new PhoneException($"{Describe(list)} is not a list");
        }

        /// <summary>The swipe items (and context actions) a row offers.</summary>
        public static IReadOnlyList<object> SwipeItems(Element rowRoot, Cell cell = null)
        {
            var list = new List<object>();
            if (rowRoot != null)
            {
                foreach (var sv in TreeAll(rowRoot).OfType<SwipeView>())
                {
                    foreach (var items in new[] { sv.LeftItems, sv.RightItems, sv.TopItems, sv.BottomItems })
                    {
                        if (items == null)
                        {
                            continue;
                        }
                        foreach (var item in items)
                        {
                            if (!(item is SwipeItem si) || si.IsVisible)
                            {
                                list.Add(item);
                            }
                        }
                    }
                }
            }
            if (cell != null)
            {
                list.AddRange(cell.ContextActions);
            }
            return list;
        }

        static IEnumerable<Element> TreeAll(Element root)
        {
            if (root == null)
            {
                yield break;
            }
            yield return root;
            foreach (var c in Children(root))
            {
                foreach (var e in TreeAll(c))
                {
                    yield return e;
                }
            }
        }

        internal static string SwipeText(object item)
        {
            switch (item)
            {
                case MenuItem m:
                    return string.IsNullOrEmpty(m.Text) ? SourceName(m.IconImageSource) ?? "" : m.Text;
                case SwipeItemView v:
                    return string.Join(" ", TreeAll(v.Content).Select(TextOf).Where(t => !string.IsNullOrEmpty(t)));
                default:
                    return item?.ToString();
            }
        }

        /// <summary>Swipes a row and presses the swipe item (or context action) with that text. The list may also name a SwipeView itself (the index is then ignored).</summary>
        public static void Swipe(string list, int index, string itemText)
        {
            RequireNoDialog();
            Element root;
            Cell cell = null;
            var target = string.IsNullOrEmpty(list) ? FirstList() : Find(list);
            if (target is SwipeView sv)
            {
                root = sv;
            }
            else
            {
                RowParts((Element)target, index, out cell, out var view);
                root = view;
            }
            var items = SwipeItems(root, cell);
            var chosen = items.FirstOrDefault(i => SwipeText(i) == itemText)
                ?? items.FirstOrDefault(i => string.Equals(SwipeText(i)?.Trim(), itemText?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (chosen == null)
            {
                throw new PhoneException($"row {index} has no swipe item \"{itemText}\" (it has: {string.Join(", ", items.Select(SwipeText))})");
            }
            Run(() =>
            {
                switch (chosen)
                {
                    case SwipeItem si:
                        si.OnInvoked();
                        break;
                    case SwipeItemView siv:
                        siv.OnInvoked();
                        break;
                    case MenuItem mi:
                        ((IMenuItemController)mi).Activate();
                        break;
                }
            });
        }

        // ---------------------------------------------------------------- dialogs, keys, menu, time

        /// <summary>The dialog shown (the oldest open one), or null.</summary>
        public static Dialog Dialog => Dialogs.Current;

        /// <summary>Presses a button of the open dialog (a prompt also takes any text as typed and accepted).</summary>
        public static void Answer(string button)
        {
            var d = Dialogs.Current ?? throw new PhoneException("no dialog is open");
            Mark();
            d.Answer(button);
            UiQueue.Drain();
        }

        /// <summary>The back key: closes a dialog, the open flyout, asks the top modal or the pages (SendBackButtonPressed), else pops the modal; at the root the app would close (Status says so).</summary>
        public static void Back()
        {
            var d = Dialogs.Current;
            if (d != null)
            {
                Mark();
                d.Dismiss();
                UiQueue.Drain();
                return;
            }
            Run(() =>
            {
                var chain = VisibleChain;
                var flyout = chain.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
                if (flyout != null)
                {
                    flyout.IsPresented = false;
                    return;
                }
                var main = Application.Current?.MainPage ?? throw new PhoneException("no page is shown");
                var modals = main.Navigation.ModalStack;
                if (modals.Count > 0)
                {
                    var top = modals[modals.Count - 1];
                    if (!top.SendBackButtonPressed())
                    {
                        _ = main.Navigation.PopModalAsync();
                    }
                    return;
                }
                if (!main.SendBackButtonPressed())
                {
                    // On a device the back key at the root would leave the app; this stub only
                    // sets Status, and the app keeps running.
                    Status = "back at the root: the app would close";
                }
            });
        }

        /// <summary>Opens the flyout menu (no argument) or taps its row n (from 0) or the row showing that text.</summary>
        public static void Menu(string rowOrText = null)
        {
            RequireNoDialog();
            var flyout = VisibleChain.OfType<FlyoutPage>().FirstOrDefault() ?? throw new PhoneException($"no menu on {PageLabel(Visible)}");
            if (!flyout.IsPresented)
            {
                Run(() => flyout.IsPresented = true);
            }
            if (string.IsNullOrEmpty(rowOrText))
            {
                return;
            }
            var list = Tree(flyout.Flyout).FirstOrDefault(e => e is ListView || e is ItemsView);
            if (int.TryParse(rowOrText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            {
                if (list != null)
                {
                    Run(() =>
                    {
                        if (list is ListView lv)
                        {
                            var row = Rows(lv, n + 1).FirstOrDefault(r => !r.IsHeader && r.Global == n)
                                ?? throw new PhoneException($"the menu has {RowCount(lv)} rows: no row {n}");
                            TapRow(lv, row);
                        }
                        else
                        {
                            var items = Items((ItemsView)list).ToList();
                            if (n < 0 || n >= items.Count)
                            {
                                throw new PhoneException($"the menu has {items.Count} rows: no row {n}");
                            }
                            SelectItem((ItemsView)list, items[n], true);
                        }
                    });
                    return;
                }
                var tappable = TreeWithRows(flyout.Flyout).Where(e => e is Button || (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())).ToList();
                if (n < 0 || n >= tappable.Count)
                {
                    throw new PhoneException($"the menu has {tappable.Count} entries: no entry {n}");
                }
                Run(() => TapElement(tappable[n]));
                return;
            }
            var target = TreeWithRows(flyout.Flyout).FirstOrDefault(e => string.Equals(TextOf(e)?.Trim(), rowOrText.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneException($"the menu has no \"{rowOrText}\"");
            Run(() => TapElement(target));
        }

        public static void Menu(int row) => Menu(row.ToString(CultureInfo.InvariantCulture));

        /// <summary>Pulls a ListView down (pull to refresh), as a finger does when it is enabled.</summary>
        public static void Refresh(string list)
        {
            RequireNoDialog();
            var lv = FindList(list) as ListView ?? throw new PhoneException($"{list} is not a ListView");
            if (!lv.IsPullToRefreshEnabled || lv.IsRefreshing)
            {
                throw new PhoneException($"{Describe(lv)} cannot be pulled to refresh now");
            }
            Run(() => lv.SendRefreshing());
        }

        /// <summary>Lets virtual time pass: timers due fire, then the queue drains.</summary>
        public static void Wait(double seconds)
        {
            Mark();
            Clock.Advance(TimeSpan.FromSeconds(seconds));
        }
    }
}
