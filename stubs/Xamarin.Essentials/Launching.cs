// Stand-in for Xamarin.Essentials 1.8.1 (device side): Launcher, Browser, PhoneDialer, Share, Map
// and Clipboard. What the app asks the phone to open, dial, share or copy is recorded on the
// device stand-in (Handset.Record) so the screen can show it.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(!string.IsNullOrWhiteSpace(uri));

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null);

        public static Task OpenAsync(string uri)
        {
            Handset.Record("open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri?.OriginalString);

        public static async Task<bool> TryOpenAsync(string uri)
        {
            if (!await CanOpenAsync(uri))
            {
                return false;
            }
            await OpenAsync(uri);
            return true;
        }

        public static Task<bool> TryOpenAsync(Uri uri) => TryOpenAsync(uri?.OriginalString);
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Handset.Record("browser " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri?.OriginalString);
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Handset.Record("dial " + number);
        }
    }

    public static class Share
    {
        public static Task RequestAsync(string text) => RequestAsync(new ShareTextRequest(text));

        public static Task RequestAsync(string text, string title) => RequestAsync(new ShareTextRequest(text, title));

        public static Task RequestAsync(ShareTextRequest request)
        {
            var what = string.Join(" ", new[] { request?.Text, request?.Uri }).Trim();
            Handset.Record("share: " + what);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Handset.Record("share file: " + request?.File?.FullPath);
            return Task.CompletedTask;
        }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public ShareTextRequest()
        {
        }

        public ShareTextRequest(string text)
        {
            Text = text;
        }

        public ShareTextRequest(string text, string title) : this(text)
        {
            Title = title;
        }

        public string Subject { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFileRequest()
        {
        }

        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public ShareFileRequest(string title, FileBase file) : this(title, new ShareFile(file))
        {
        }

        public ShareFileRequest(ShareFile file)
        {
            File = file;
        }

        public ShareFileRequest(FileBase file) : this(new ShareFile(file))
        {
        }

        public ShareFile File { get; set; }
    }

    public class FileBase
    {
        internal FileBase(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
            FileName = Path.GetFileName(fullPath);
        }

        public FileBase(FileBase file) : this(file.FullPath, file.ContentType)
        {
            FileName = file.FileName;
        }

        public string FullPath { get; }

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath, null)
        {
        }

        public ShareFile(string fullPath, string contentType) : base(fullPath, contentType)
        {
        }

        public ShareFile(FileBase file) : base(file)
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
        public static Task OpenAsync(Location location) => OpenAsync(location, new MapLaunchOptions());

        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            return OpenAsync(location.Latitude, location.Longitude, options);
        }

        public static Task OpenAsync(double latitude, double longitude) => OpenAsync(latitude, longitude, new MapLaunchOptions());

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

    public static class Clipboard
    {
        private static string text;

        public static event EventHandler<EventArgs> ClipboardContentChanged;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task SetTextAsync(string text)
        {
            Clipboard.text = text;
            Handset.Record("clipboard: " + text);
            ClipboardContentChanged?.Invoke(null, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }
}
