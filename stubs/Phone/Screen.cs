// Stand-in for the phone (Xamarin.Forms platform side): the screen. Start sets up what Forms.Init
// would; the screen follows Application.Current.MainPage (modal top, flyout, navigation, tabs),
// enables the visible pages, and sends Appearing/Disappearing when they change, as a renderer does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DeviceStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static partial class Screen
    {
        static bool registered;
        static readonly List<Page> appeared = new List<Page>();
        static ConditionalWeakTable<Cell, object> appearedCells = new ConditionalWeakTable<Cell, object>();
        static readonly List<string> errors = new List<string>();
        static int logMark;
        static int errorMark;

        /// <summary>The most rows of a list the dump shows (and the phone realizes).</summary>
        public static int MaxRows { get; } = 50;

        /// <summary>The app's exceptions caught on the UI, as "Type: message" lines, oldest first.</summary>
        public static IReadOnlyList<string> Errors
        {
            get
            {
                lock (errors)
                {
                    return errors.ToList();
                }
            }
        }

        /// <summary>The last exceptions themselves.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>The phone's answer to the last input that did not reach the app (back at the root ...).</summary>
        public static string Status { get; set; }

        /// <summary>Sets the phone up as Forms.Init would (call before new App()); a second call starts afresh.</summary>
        public static void Start(string dataDir)
        {
            if (!string.IsNullOrEmpty(dataDir))
            {
                Handset.DataDir = Path.GetFullPath(dataDir);
            }
            Directory.CreateDirectory(Handset.DataDir);
            // The app's own folders (Environment.GetFolderPath) are on the phone, as on a device.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Handset.DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Handset.DataDir);
            UiQueue.Init();
            UiQueue.Clear();
            Clock.Reset();
            Dialogs.Clear();
            lock (appeared)
            {
                appeared.Clear();
            }
            appearedCells = new ConditionalWeakTable<Cell, object>();
            itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
            lock (errors)
            {
                errors.Clear();
                Exceptions.Clear();
            }
            errorMark = 0;
            lock (Handset.Log)
            {
                logMark = Handset.Log.Count;
            }
            Status = null;
            lock (shown)
            {
                shown.Clear();
            }

            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Application.Current = null;
            if (!registered)
            {
                registered = true;
                DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
                DependencyService.Register<IDeserializer, PhonePropertiesStore>();
                Dialogs.Subscribe();
                UiQueue.Error += e =>
                {
                    lock (errors)
                    {
                        errors.Add(e.GetType().Name + ": " + e.Message);
                        Exceptions.Add(e);
                    }
                };
                UiQueue.AfterAction = FollowPages;
                UiQueue.WhenIdle = RealizeRows;
            }
        }

        /// <summary>Loads the app as the activity does (create it on the UI, then OnStart) and drains.</summary>
        public static T Load<T>(Func<T> create) where T : Application
        {
            T app = null;
            var error = UiQueue.Invoke(() => app = create());
            if (error != null)
            {
                throw new InvalidOperationException("the app failed to load: " + error.Message, error);
            }
            UiQueue.Invoke(() => app.SendStart());
            UiQueue.Drain();
            return app;
        }

        /// <summary>Runs code as the UI (the app's exceptions are recorded in Errors) and drains.</summary>
        public static void Run(Action action)
        {
            Mark();
            var error = UiQueue.Invoke(action);
            UiQueue.Drain();
            if (error is PhoneException)
            {
                throw error;
            }
        }

        /// <summary>Runs the UI queue until the app is idle (see UiQueue).</summary>
        public static void Drain() => UiQueue.Drain();

        /// <summary>Starts a new input: the dump shows device lines and errors from here on.</summary>
        public static void Mark()
        {
            lock (shown)
            {
                shown.Clear();
                var v = Visible;
                if (v != null)
                {
                    shown.Add(v);
                }
            }
            lock (Handset.Log)
            {
                logMark = Handset.Log.Count;
            }
            lock (errors)
            {
                errorMark = errors.Count;
            }
            Status = null;
        }

        static readonly List<Page> shown = new List<Page>();

        /// <summary>The pages that were the visible page since the last input, in order (the one shown then first).</summary>
        public static IReadOnlyList<string> PagesShown
        {
            get
            {
                lock (shown)
                {
                    return shown.Select(PageLabel).ToList();
                }
            }
        }

        /// <summary>The device lines recorded since the last input.</summary>
        public static IReadOnlyList<string> RecentDeviceLines
        {
            get
            {
                lock (Handset.Log)
                {
                    return Handset.Log.Skip(Math.Min(logMark, Handset.Log.Count)).ToList();
                }
            }
        }

        /// <summary>The errors caught since the last input.</summary>
        public static IReadOnlyList<string> RecentErrors
        {
            get
            {
                lock (errors)
                {
                    return errors.Skip(Math.Min(errorMark, errors.Count)).ToList();
                }
            }
        }

        // ---------------------------------------------------------------- the visible page

        /// <summary>The page the user sees (null before MainPage is set).</summary>
        public static Page Visible => VisibleChain.LastOrDefault();

        /// <summary>The pages from the shown root (MainPage or the top modal) down to the visible one.</summary>
        public static IReadOnlyList<Page> VisibleChain
        {
            get
            {
                var list = new List<Page>();
                var root = ShownRoot();
                Descend(root, list, false);
                return list;
            }
        }

        static Page ShownRoot()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
            {
                return null;
            }
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        /// <summary>Follows a page down to its shown child; with both, a flyout page gives flyout and detail (both are on screen for the lifecycle).</summary>
        static void Descend(Page p, List<Page> list, bool both)
        {
            int guard = 0;
            while (p != null && guard++ < 50)
            {
                list.Add(p);
                switch (p)
                {
                    case FlyoutPage f:
                        if (both)
                        {
                            Descend(f.Flyout, list, true);
                            p = f.Detail;
                        }
                        else
                        {
                            p = f.IsPresented ? f.Flyout : f.Detail;
                        }
                        break;
                    case NavigationPage n:
                        p = n.CurrentPage;
                        break;
                    case TabbedPage t:
                        p = t.CurrentPage ?? t.Children.FirstOrDefault();
                        break;
                    case CarouselPage c:
                        p = c.CurrentPage ?? c.Children.FirstOrDefault();
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>Enables the pages on screen and sends Disappearing/Appearing where that set changed.</summary>
        static void FollowPages()
        {
            var visible = Visible;
            if (visible != null)
            {
                lock (shown)
                {
                    if (shown.Count == 0 || shown[shown.Count - 1] != visible)
                    {
                        shown.Add(visible);
                    }
                }
            }
            for (int round = 0; round < 20; round++)
            {
                var now = new List<Page>();
                Descend(ShownRoot(), now, true);
                foreach (var page in now)
                {
                    if (!page.IsPlatformEnabled)
                    {
                        page.IsPlatformEnabled = true;
                    }
                }
                List<Page> leaving;
                List<Page> entering;
                lock (appeared)
                {
                    leaving = appeared.Where(p => !now.Contains(p)).Reverse().ToList();
                    entering = now.Where(p => !appeared.Contains(p)).ToList();
                    if (leaving.Count == 0 && entering.Count == 0)
                    {
                        return;
                    }
                    appeared.Clear();
                    appeared.AddRange(now);
                }
                foreach (var page in leaving)
                {
                    Guarded(() => page.SendDisappearing());
                }
                foreach (var page in entering)
                {
                    Guarded(() => page.SendAppearing());
                }
            }
        }

        static void Guarded(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException t && t.InnerException != null)
                {
                    e = t.InnerException;
                }
                lock (errors)
                {
                    errors.Add(e.GetType().Name + ": " + e.Message);
                    Exceptions.Add(e);
                }
            }
        }

        /// <summary>Realizes the shown rows of the visible lists and sends their cells Appearing once.</summary>
        static void RealizeRows()
        {
            var page = Visible;
            if (page == null)
            {
                return;
            }
            foreach (var lv in Tree(page).OfType<ListView>())
            {
                foreach (var row in Rows(lv).Take(MaxRows))
                {
                    if (row.Cell != null && !appearedCells.TryGetValue(row.Cell, out _))
                    {
                        appearedCells.Add(row.Cell, null);
                        var cell = row.Cell;
                        Guarded(() => cell.SendAppearing());
                    }
                }
            }
        }

        // ---------------------------------------------------------------- the tree

        /// <summary>An element's children as the screen shows them (list rows not included).</summary>
        internal static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ListView _:
                case ItemsView _:
                    return Enumerable.Empty<Element>();
                case ContentPage cp:
                    return cp.Content == null ? Enumerable.Empty<Element>() : new Element[] { cp.Content };
                case ScrollView sv:
                    return sv.Content == null ? Enumerable.Empty<Element>() : new Element[] { sv.Content };
                default:
                    try
                    {
                        return e.LogicalChildren.ToList();
                    }
                    catch
                    {
                        return Enumerable.Empty<Element>();
                    }
            }
        }

        static bool Shown(Element e) => !(e is VisualElement ve) || ve.IsVisible;

        /// <summary>The visible elements under an element, in order (list rows and items not included).</summary>
        internal static IEnumerable<Element> Tree(Element root)
        {
            if (root == null || !Shown(root))
            {
                yield break;
            }
            yield return root;
            foreach (var child in Children(root))
            {
                foreach (var e in Tree(child))
                {
                    yield return e;
                }
            }
        }

        /// <summary>The visible elements, including those in realized list rows and items.</summary>
        internal static IEnumerable<Element> TreeWithRows(Element root)
        {
            if (root == null || !Shown(root))
            {
                yield break;
            }
            yield return root;
            if (root is ListView lv)
            {
                if (lv.HeaderElement != null)
                {
                    foreach (var e in TreeWithRows(lv.HeaderElement))
                    {
                        yield return e;
                    }
                }
                foreach (var row in Rows(lv).Take(MaxRows))
                {
                    if (row.IsHeader && row.Cell == null)
                    {
                        continue;
                    }
                    yield return row.Cell;
                    if (row.Cell is ViewCell vc && vc.View != null)
                    {
                        foreach (var e in TreeWithRows(vc.View))
                        {
                            yield return e;
                        }
                    }
                }
                if (lv.FooterElement != null)
                {
                    foreach (var e in TreeWithRows(lv.FooterElement))
                    {
                        yield return e;
                    }
                }
                yield break;
            }
            if (root is ItemsView iv)
            {
                foreach (var item in Items(iv).Take(MaxRows))
                {
                    var view = ItemView(iv, item);
                    if (view != null)
                    {
                        foreach (var e in TreeWithRows(view))
                        {
                            yield return e;
                        }
                    }
                }
                yield break;
            }
            foreach (var child in Children(root))
            {
                foreach (var e in TreeWithRows(child))
                {
                    yield return e;
                }
            }
        }

        // ---------------------------------------------------------------- list rows

        /// <summary>A row of a ListView: a group header or an item with its realized cell.</summary>
        public sealed class ListRow
        {
            public bool IsHeader;
            public int Group;
            public int Index;
            public int Global;
            public object Item;
            public Cell Cell;
        }

        /// <summary>The rows of a ListView through its TemplatedItems (headers of groups included, IsHeader true; Global counts items only).</summary>
        public static IEnumerable<ListRow> Rows(ListView lv) => Rows(lv, MaxRows + 1);

        /// <summary>The rows up to the given number of items (cells are made as they are reached).</summary>
        public static IEnumerable<ListRow> Rows(ListView lv, int items)
        {
            var templated = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            var rows = new List<ListRow>();
            int global = 0;
            try
            {
                if (lv.IsGroupingEnabled)
                {
                    for (int g = 0; g < templated.Count && global < items; g++)
                    {
                        var group = templated.GetGroup(g);
                        Cell header = null;
                        try
                        {
                            header = group.HeaderContent;
                        }
                        catch
                        {
                        }
                        rows.Add(new ListRow { IsHeader = true, Group = g, Index = -1, Global = -1, Item = group.ListProxy?.ProxiedEnumerable, Cell = header });
                        for (int i = 0; i < group.Count && global < items; i++)
                        {
                            rows.Add(new ListRow { Group = g, Index = i, Global = global++, Item = group.ListProxy[i], Cell = group[i] });
                        }
                    }
                }
                else
                {
                    int count = templated.Count;
                    for (int i = 0; i < count && i < items; i++)
                    {
                        rows.Add(new ListRow { Group = 0, Index = i, Global = global++, Item = templated.ListProxy[i], Cell = templated[i] });
                    }
                }
            }
            catch (Exception e)
            {
                lock (errors)
                {
                    errors.Add("list rows: " + e.GetType().Name + ": " + e.Message);
                }
            }
            return rows;
        }

        /// <summary>The total number of items of a ListView (without headers).</summary>
        public static int RowCount(ListView lv)
        {
            var templated = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (!lv.IsGroupingEnabled)
            {
                return templated.Count;
            }
            int n = 0;
            for (int g = 0; g < templated.Count; g++)
            {
                n += templated.GetGroup(g).Count;
            }
            return n;
        }

        // ---------------------------------------------------------------- items views

        static ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static readonly object nullItem = new object();

        /// <summary>The items of a CollectionView or CarouselView.</summary>
        public static IEnumerable<object> Items(ItemsView iv)
        {
            var source = iv.ItemsSource;
            if (source == null)
            {
                return Enumerable.Empty<object>();
            }
            try
            {
                return source.Cast<object>().ToList();
            }
            catch
            {
                return Enumerable.Empty<object>();
            }
        }

        /// <summary>The view the item template makes for an item (made once, BindingContext = item, Parent = the view).</summary>
        public static View ItemView(ItemsView iv, object item)
        {
            var views = itemViews.GetOrCreateValue(iv);
            var key = item ?? nullItem;
            if (views.TryGetValue(key, out var view))
            {
                if (iv.ItemTemplate == null || view.Parent == iv)
                {
                    return view;
                }
            }
            var template = iv.ItemTemplate;
            if (template == null)
            {
                return null;
            }
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, iv);
            }
            object content = template?.CreateContent();
            if (content is ViewCell vc)
            {
                content = vc.View;
            }
            view = content as View;
            if (view == null)
            {
                return null;
            }
            view.BindingContext = item;
            view.Parent = iv;
            views[key] = view;
            return view;
        }

        /// <summary>The item an element of an item view stands for (null when it is in none).</summary>
        internal static bool TryGetItemOf(Element e, out ItemsView owner, out object item)
        {
            for (var x = e; x != null; x = x.Parent)
            {
                if (x.Parent is ItemsView iv && x is View v && itemViews.TryGetValue(iv, out var views))
                {
                    foreach (var pair in views)
                    {
                        if (pair.Value == v)
                        {
                            owner = iv;
                            item = pair.Key == nullItem ? null : pair.Key;
                            return true;
                        }
                    }
                }
            }
            owner = null;
            item = null;
            return false;
        }
    }
}
