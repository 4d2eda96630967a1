// Stand-in for Xamarin.Essentials 1.8.1 (device side): Geolocation and Geocoding. This device has
// no GPS fix and no geocoding service: every location asked for is null and every lookup is empty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = GeolocationAccuracy.Default;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            Timeout = timeout;
            DesiredAccuracy = accuracy;
        }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public bool RequestFullAccuracy { get; set; }

        public override string ToString() => $"{nameof(DesiredAccuracy)}: {DesiredAccuracy}, {nameof(Timeout)}: {Timeout}";
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public Location(double latitude, double longitude, double altitude) : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        public Location(Location point)
        {
            if (point == null)
            {
                throw new ArgumentNullException(nameof(point));
            }
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Timestamp = point.Timestamp;
            Altitude = point.Altitude;
            Accuracy = point.Accuracy;
            VerticalAccuracy = point.VerticalAccuracy;
            Speed = point.Speed;
            Course = point.Course;
            IsFromMockProvider = point.IsFromMockProvider;
        }

        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? Accuracy { get; set; }

        public double? VerticalAccuracy { get; set; }

        public double? Speed { get; set; }

        public double? Course { get; set; }

        public bool IsFromMockProvider { get; set; }

        public override string ToString() => $"{nameof(Latitude)}: {Latitude}, {nameof(Longitude)}: {Longitude}";
    }

    public class Placemark
    {
        public Placemark()
        {
        }

        public Placemark(Placemark placemark)
        {
            if (placemark == null)
            {
                throw new ArgumentNullException(nameof(placemark));
            }
            Location = placemark.Location == null ? null : new Location(placemark.Location);
            CountryCode = placemark.CountryCode;
            CountryName = placemark.CountryName;
            FeatureName = placemark.FeatureName;
            PostalCode = placemark.PostalCode;
            SubLocality = placemark.SubLocality;
            Thoroughfare = placemark.Thoroughfare;
            SubThoroughfare = placemark.SubThoroughfare;
            Locality = placemark.Locality;
            AdminArea = placemark.AdminArea;
            SubAdminArea = placemark.SubAdminArea;
        }

        public Location Location { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public string FeatureName { get; set; }

        public string PostalCode { get; set; }

        public string SubLocality { get; set; }

        public string Thoroughfare { get; set; }

        public string SubThoroughfare { get; set; }

        public string Locality { get; set; }

        public string AdminArea { get; set; }

        public string SubAdminArea { get; set; }

        public override string ToString() => $"{nameof(CountryCode)}: {CountryCode}, {nameof(Locality)}: {Locality}, {nameof(PostalCode)}: {PostalCode}";
    }

    /// <summary>No GPS fix on this device: there is no last known location and no current one.</summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);

        public static Task<Location> GetLocationAsync() => Task.FromResult<Location>(null);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult<Location>(null);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult<Location>(null);
    }

    /// <summary>No geocoding service reaches this device: every lookup finds nothing.</summary>
    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            return GetPlacemarksAsync(location.Latitude, location.Longitude);
        }

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            Task.FromResult(Enumerable.Empty<Placemark>());

        public static Task<IEnumerable<Location>> GetLocationsAsync(string address) =>
            Task.FromResult(Enumerable.Empty<Location>());
    }
}
