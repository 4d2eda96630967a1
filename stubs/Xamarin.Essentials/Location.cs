// Stand-in for Xamarin.Essentials 1.8.1 (device side): Geolocation answers the phone's GPS fix
// (screen loop: gps <lat> <lon>; null when none) and Geocoding the nearest place of the places table.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceStandIn;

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

    /// <summary>The last known and the current location are both the phone's fix; null when it has none.</summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Fix());

        static Location Fix() =>
            Handset.Fix is var (latitude, longitude) ? new Location { Latitude = latitude, Longitude = longitude } : null;
    }

    /// <summary>A point's placemark is the nearest place within a few km; none when nothing is near.</summary>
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
            Task.FromResult<IEnumerable<Placemark>>(Places.Near(latitude, longitude) is Place p
                ? new[] { new Placemark { CountryCode = p.CountryCode, PostalCode = p.PostalCode } }
                : new Placemark[0]);
    }
}
