// Stand-in for the phone (Xamarin.Forms platform side): what Forms.Init would give on Android.
// IPlatformServices (main thread = the UI queue, timers = the virtual clock, a ticker that is off),
// the device info, the system resources and the store behind Application.Properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>Device.PlatformServices of the phone.</summary>
    public sealed class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiQueue.IsUiThread;

        /// <summary>
        /// Always Light, whatever the system theme; Forms on Android takes the theme from the
        /// device's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => UiQueue.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas Forms on Android can resolve named platform
        /// colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
            {
                return File.OpenRead(uri.LocalPath);
            }
            using (var client = new HttpClient())
            {
                var bytes = await client.GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false);
                return new MemoryStream(bytes);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage();

        /// <summary>
        /// Only recorded; nothing is opened, unlike Forms on Android, which starts an activity for
        /// the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Handset.Record("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Clock.StartTimer(interval, callback);

        /// <summary>
        /// Only recorded; the app keeps running, unlike Forms on Android, which finishes the
        /// activity.
        /// </summary>
        public void QuitApplication() => Handset.Record("quit application");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double w = double.IsInfinity(widthConstraint) ? Handset.ScreenWidth : Math.Min(widthConstraint, Handset.ScreenWidth);
            // Every view measures 40 high and as wide as the constraint and screen allow, with no
            // native measuring as on Android.
            double h = 40;
            return new SizeRequest(new Size(w, h), new Size(Math.Min(w, 40), h));
        }
    }

    /// <summary>The ticker is off: animations finish at once.</summary>
    public sealed class PhoneTicker : Ticker
    {
        public override bool SystemEnabled => false;

        /// <summary>
        /// Empty, so no frames are ever scheduled; the Android ticker drives frames from a system
        /// animator.
        /// </summary>
        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>Device.Info: the screen of the device stand-in, at density 2.</summary>
    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Handset.ScreenWidth * ScalingFactor, Handset.ScreenHeight * ScalingFactor);

        public override Size ScaledScreenSize => new Size(Handset.ScreenWidth, Handset.ScreenHeight);

        /// <summary>
        /// Fixed; on Android the factor comes from the display's density.
        /// </summary>
        public override double ScalingFactor => 2;
    }

    /// <summary>The system resources (Device.Styles keys are left to their defaults).</summary>
    public sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, so the Device.Styles keys find no styles here, while Forms on Android fills them
        /// with text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in properties.json in the device folder, with their types.</summary>
    public sealed class PhonePropertiesStore : IDeserializer
    {
        public static string FilePath => Path.Combine(Handset.DataDir, "properties.json");

        sealed class Entry
        {
            public string t { get; set; }
            public string v { get; set; }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            try
            {
                if (File.Exists(FilePath))
                {
                    var entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                    foreach (var pair in entries ?? new Dictionary<string, Entry>())
                    {
                        result[pair.Key] = FromEntry(pair.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Handset.Record("properties unreadable: " + e.Message);
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var entries = new Dictionary<string, Entry>();
            foreach (var pair in properties.ToList())
            {
                entries[pair.Key] = ToEntry(pair.Value);
            }
            Directory.CreateDirectory(Handset.DataDir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true }));
            return Task.CompletedTask;
        }

        static Entry ToEntry(object value)
        {
            if (value == null)
            {
                return new Entry { t = "null", v = null };
            }
            switch (value)
            {
                case DateTime d: return new Entry { t = "DateTime", v = d.ToString("o", CultureInfo.InvariantCulture) };
                case IConvertible c: return new Entry { t = value.GetType().Name, v = c.ToString(CultureInfo.InvariantCulture) };
                default: return new Entry { t = "json", v = JsonSerializer.Serialize(value) };
            }
        }

        static object FromEntry(Entry e)
        {
            if (e == null || e.t == "null")
            {
                return null;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (e.t)
            {
                case "String": return e.v;
                case "Int32": return int.Parse(e.v, inv);
                case "Int64": return long.Parse(e.v, inv);
                case "Int16": return short.Parse(e.v, inv);
                case "Byte": return byte.Parse(e.v, inv);
                case "Double": return double.Parse(e.v, inv);
                case "Single": return float.Parse(e.v, inv);
                case "Decimal": return decimal.Parse(e.v, inv);
                case "Boolean": return bool.Parse(e.v);
                case "Char": return e.v[0];
                case "DateTime": return DateTime.Parse(e.v, inv, DateTimeStyles.RoundtripKind);
                default: return e.v;
            }
        }
    }

    /// <summary>The application's isolated store: a folder in the device folder.</summary>
    public sealed class PhoneIsolatedStorage : IIsolatedStorageFile
    {
        static string Root => Path.Combine(Handset.DataDir, "isolated");

        static string Full(string path) => Path.Combine(Root, path ?? "");

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            var full = Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return Task.FromResult<Stream>(new FileStream(full, mode, access, share));
        }
    }
}
