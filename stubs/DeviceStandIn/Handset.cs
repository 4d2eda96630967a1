// Stand-in for the phone itself: what the device holds (its folder, the next photo the camera
// or gallery gives) and what the app asked of it (dialled, shared, opened), so the screen can show it.
using System.Collections.Generic;

namespace DeviceStandIn
{
    public static class Handset
    {
        /// <summary>The device's folder: saved properties, files the app writes.</summary>
        public static string DataDir { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "community-device");

        /// <summary>The image file the camera or gallery gives next (screen loop: photo &lt;path&gt;); null when none.</summary>
        public static string PhotoPath { get; set; }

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
