// Stand-in for Xamarin.Essentials 1.8.1 (device side): Launcher, Share and Map. What the app asks
// the phone to open or share is recorded on the device stand-in (Handset.Record) so the screen can
// show it.
using System;
using System.Globalization;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Only records the address; Xamarin.Essentials opens it on the phone.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Handset.Record("open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri?.OriginalString);
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            // The text is recorded trimmed and nothing is shared, where Xamarin.Essentials shows
            // the phone's share sheet.
            Handset.Record("share: " + request?.Text?.Trim());
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Handset.Record("share file: " + request?.File?.FullPath);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
    }

    public class ShareFileRequest
    {
        public ShareFile File { get; set; }
    }

    public class FileBase
    {
        internal FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }

        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            var what = string.Format(CultureInfo.InvariantCulture, "map: {0}, {1}", latitude, longitude);
            if (!string.IsNullOrEmpty(options?.Name))
            {
                what += " \"" + options.Name + "\"";
            }
            if (options != null && options.NavigationMode != NavigationMode.None)
            {
                what += " navigate " + options.NavigationMode;
            }
            Handset.Record(what);
            return Task.CompletedTask;
        }
    }
}
