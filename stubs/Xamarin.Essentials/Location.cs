// Stand-in for Xamarin.Essentials 1.8.1 (device side): Geolocation and Geocoding. This device has
// no GPS fix and no geocoding service: every location asked for is null and every lookup is empty.
using System;
using System.Collections.Generic;
using System.Linq;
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
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public string CountryCode { get; set; }

        public string PostalCode { get; set; }
    }

    /// <summary>No GPS fix on this device: there is no last known location and no current one.</summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult<Location>(null);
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
    }
}
