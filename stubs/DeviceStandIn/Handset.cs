// Stand-in for the phone itself: what the device holds (its folder, the next photo the camera
// or gallery gives, its GPS fix) and what the app asked of it (dialled, shared, opened), so the screen
// can show it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DeviceStandIn
{
    public static class Handset
    {
        /// <summary>The device's folder: saved properties, files the app writes.</summary>
        public static string DataDir { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "community-device");

        /// <summary>The image file the camera or gallery gives next (screen loop: photo &lt;path&gt;); null when none.</summary>
        public static string PhotoPath { get; set; }

        static string FixFile => Path.Combine(DataDir, "gps-fix.txt");

        /// <summary>The GPS fix (screen loop: gps &lt;lat&gt; &lt;lon&gt;), kept in the device's folder; null when none.</summary>
        public static (double Latitude, double Longitude)? Fix
        {
            get
            {
                if (!File.Exists(FixFile))
                {
                    return null;
                }
                var parts = File.ReadAllText(FixFile).Split(' ');
                return (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            }
            set => File.WriteAllText(FixFile, string.Format(CultureInfo.InvariantCulture, "{0} {1}", value.Value.Latitude, value.Value.Longitude));
        }

        public static int ScreenWidth { get; } = 360;
        public static int ScreenHeight { get; } = 640;

        /// <summary>What the app asked of the device, in order.</summary>
        public static readonly List<string> Log = new List<string>();

        public static void Record(string what)
        {
            lock (Log)
            {
                Log.Add(what);
            }
        }
    }
}
