// Stand-in for the geocoding service that address and placemark lookups reach: the places table
// places.json (the seed's places), read by the Essentials and Maps stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace DeviceStandIn
{
    public sealed class Place
    {
        public string Name { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string CountryCode { get; set; }

        public string PostalCode { get; set; }
    }

    public static class Places
    {
        const double NearKm = 5;

        static readonly List<Place> Table = Load();

        static List<Place> Load()
        {
            using (var reader = new StreamReader(typeof(Places).Assembly.GetManifestResourceStream("DeviceStandIn.places.json")))
            {
                return JsonConvert.DeserializeObject<List<Place>>(reader.ReadToEnd());
            }
        }

        /// <summary>The place nearest to the point, if it lies within a few km; else null.</summary>
        public static Place Near(double latitude, double longitude)
        {
            return Table.OrderBy(p => Km(p, latitude, longitude)).FirstOrDefault(p => Km(p, latitude, longitude) <= NearKm);
        }

        /// <summary>The places whose name the address holds, the one named first in the address first.</summary>
        public static IEnumerable<Place> In(string address)
        {
            return Table.Select(p => (place: p, at: (address ?? "").IndexOf(p.Name, StringComparison.OrdinalIgnoreCase)))
                .Where(x => x.at >= 0).OrderBy(x => x.at).Select(x => x.place).ToList();
        }

        // Great-circle distance in km.
        static double Km(Place p, double latitude, double longitude)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            double a = Math.Pow(Math.Sin(Rad(latitude - p.Latitude) / 2), 2)
                + Math.Cos(Rad(p.Latitude)) * Math.Cos(Rad(latitude)) * Math.Pow(Math.Sin(Rad(longitude - p.Longitude) / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }
    }
}
