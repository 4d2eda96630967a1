// Stand-in for the Xamarin.Forms.Maps package: the map view and its geography types. There is no
// map renderer here: a Map is a View that holds its pins, its region and its type, and the head's
// screen loop clicks it through SendMapClicked. Geocoder finds addresses in the device stand-in's
// places table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    /// <summary>A point on the earth: latitude clamped to [-90, 90], longitude wrapped to [-180, 180].</summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Abs(longitude) <= 180.0 ? longitude : ((longitude % 360.0) + 540.0) % 360.0 - 180.0;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    /// <summary>A length on the ground.</summary>
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    /// <summary>A region of the map: its center and its extent in degrees.</summary>
    public sealed class MapSpan
    {
        // Length of one degree of latitude (and of longitude at the equator), in meters.
        private const double MetersPerDegree = 111_320.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Abs(latitudeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Abs(longitudeDegrees), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>The square region of side 2 x radius centered on center.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2.0 * radius.Meters / MetersPerDegree;
            double cos = Math.Cos(center.Latitude * Math.PI / 180.0);
            double lonDegrees = cos > 1e-9 ? latDegrees / cos : 180.0;
            return new MapSpan(center, latDegrees, lonDegrees);
        }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    /// <summary>A marker on the map.</summary>
    public class Pin : Element
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }

    /// <summary>
    /// The map view. Its pins are Pins, plus one pin per item of ItemsSource made from ItemTemplate
    /// (the item is the pin's BindingContext). MoveToRegion sets VisibleRegion at once.
    /// </summary>
    public class Map : View, IEnumerable<Pin>
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), default(IEnumerable),
                propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), default(DataTemplate),
                propertyChanged: (b, o, n) => ((Map)b).CreatePinsFromItems());

        private readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        private readonly List<Pin> itemPins = new List<Pin>();

        public Map()
        {
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
            pins.CollectionChanged += OnPinsChanged;
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public IList<Pin> Pins => pins;

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>The region last moved to; null until the map is moved.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }
            OnPropertyChanging(nameof(VisibleRegion));
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        /// <summary>Called by the head's screen loop: the user tapped the map at p.</summary>
        public void SendMapClicked(Position p)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(p));
        }

        public IEnumerator<Pin> GetEnumerator() => pins.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Pin pin in e.NewItems)
                {
                    pin.Parent = this;
                }
            }
            if (e.OldItems != null)
            {
                foreach (Pin pin in e.OldItems)
                {
                    pin.Parent = null;
                }
            }
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= OnItemsChanged;
            }
            if (newItems is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += OnItemsChanged;
            }
            CreatePinsFromItems();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreatePinsFromItems();
        }

        private void CreatePinsFromItems()
        {
            foreach (var pin in itemPins)
            {
                pins.Remove(pin);
            }
            itemPins.Clear();

            var template = ItemTemplate;
            var items = ItemsSource;
            if (template == null || items == null)
            {
                return;
            }

            foreach (var item in items.Cast<object>().ToList())
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
                if (chosen.CreateContent() is Pin pin)
                {
                    pin.BindingContext = item;
                    itemPins.Add(pin);
                    pins.Add(pin);
                }
            }
        }
    }

    /// <summary>Address lookups: the places the address names, the one named first first.</summary>
    public class Geocoder
    {
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            return Task.FromResult(Places.In(address).Select(p => new Position(p.Latitude, p.Longitude)));
        }
    }
}
