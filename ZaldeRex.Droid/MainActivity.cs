// The Android head's activity. On a phone, MainActivity (a FormsAppCompatActivity) calls
// Forms.Init, registers the platform services the app asks DependencyService for, and loads
// new App(). Here the phone is the stand-in in stubs/Phone: Launch sets it up, registers the
// same services (QR code from an image, toast, location settings), points InitData.URL at the
// API setting, loads the app, and Main runs the screen loop on stdin/stdout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Community;
using DeviceStandIn;
using Phone;
using Plugin.FirebasePushNotification;
using StbImageSharp;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace ZaldeRex.Droid
{
    public static class MainActivity
    {
        static bool registered;

        /// <summary>
        /// Starts the phone in deviceDir (null: the device stand-in's default folder), points the
        /// app at apiUrl (null: keep InitData.URL as it is, so the App default applies when unset),
        /// loads new App() and drains the UI queue. The screen loop commands scan, photo, push, map
        /// and gps are added to Loop.Commands.
        /// </summary>
        public static App Launch(string apiUrl, string deviceDir)
        {
            Screen.Start(deviceDir);
            if (!registered)
            {
                registered = true;
                DependencyService.Register<CustomInterface, QRCodeFromImage>();
                DependencyService.Register<IMessage, Toast>();
                DependencyService.Register<ILocSettings, LocationSettings>();
            }
            if (!string.IsNullOrWhiteSpace(apiUrl))
            {
                string url = apiUrl.Trim();
                if (!url.EndsWith("/", StringComparison.Ordinal))
                {
                    url += "/";
                }
                InitData.URL = url;
                InitData.HelpURL = url + "help/";
            }
            Loop.Commands["scan"] = Scan;
            Loop.Commands["photo"] = Photo;
            Loop.Commands["push"] = Push;
            Loop.Commands["map"] = MapTap;
            Loop.Commands["gps"] = Gps;
            return Screen.Load(() => new App());
        }

        /// <summary>scan &lt;text or png path&gt;: the open scanner's camera sees it.</summary>
        public static void Scan(string textOrPng)
        {
            if (!(Screen.Visible is ZXingScannerPage scanner))
            {
                throw new PhoneException("no scanner is open");
            }
            scanner.Scan(textOrPng);
        }

        /// <summary>photo &lt;png path&gt;: the image the camera or gallery gives next ("none" for none).</summary>
        public static void Photo(string path)
        {
            path = (path ?? "").Trim();
            if (path.Length == 0 || path == "none")
            {
                Handset.PhotoPath = null;
                Screen.Status = "the camera and gallery give nothing";
                return;
            }
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
            {
                throw new PhoneException("no file " + path);
            }
            Handset.PhotoPath = path;
            Screen.Status = "the camera and gallery give " + path + " next";
        }

        /// <summary>push &lt;command&gt;: the user opens a notification whose data carries "command".</summary>
        public static void Push(string command)
        {
            CrossFirebasePushNotification.Current.OpenNotification(new Dictionary<string, object> { { "command", command ?? "" } });
        }

        /// <summary>map &lt;name&gt; &lt;latitude&gt; &lt;longitude&gt;: the user taps that map at that point.</summary>
        public static void MapTap(string args)
        {
            string name = Loop.First(args, out string rest);
            var (latitude, longitude) = Point(rest, "map needs a name, a latitude and a longitude");
            Screen.Find<Xamarin.Forms.Maps.Map>(name).SendMapClicked(new Xamarin.Forms.Maps.Position(latitude, longitude));
        }

        /// <summary>gps &lt;latitude&gt; &lt;longitude&gt;: the phone's GPS fix from now on, kept in its folder.</summary>
        public static void Gps(string args)
        {
            var (latitude, longitude) = Point(args, "gps needs a latitude and a longitude");
            Handset.Fix = (latitude, longitude);
            Screen.Status = string.Format(CultureInfo.InvariantCulture, "the phone is at {0}, {1}", latitude, longitude);
        }

        /// <summary>"&lt;latitude&gt; &lt;longitude&gt;" as numbers; else a PhoneException saying usage.</summary>
        static (double, double) Point(string text, string usage)
        {
            string lat = Loop.First(text, out string lon);
            if (!double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(lon, NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                throw new PhoneException(usage);
            }
            return (latitude, longitude);
        }

        static int Main(string[] args)
        {
            string api = Environment.GetEnvironmentVariable("COMMUNITY_API_URL");
            string device = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--api" && i + 1 < args.Length)
                {
                    api = args[++i];
                }
                else if (args[i] == "--device" && i + 1 < args.Length)
                {
                    device = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("unknown argument " + args[i]);
                    return 2;
                }
            }
            try
            {
                Launch(api, device);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
            Loop.Run(Console.In, Console.Out);
            return 0;
        }

        /// <summary>CustomInterface: the QR code in an image file, read with ZXing.Net ("" when none).</summary>
        public sealed class QRCodeFromImage : CustomInterface
        {
            public string GetQRCodeFromImage(string path)
            {
                try
                {
                    ImageResult image;
                    using (var stream = File.OpenRead(path))
                    {
                        image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                    }
                    var reader = new BarcodeReaderGeneric
                    {
                        AutoRotate = true,
                        Options = new DecodingOptions { TryHarder = true, PossibleFormats = new[] { BarcodeFormat.QR_CODE } },
                    };
                    var result = reader.Decode(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    if (result == null)
                    {
                        Handset.Record("qr: no code read from " + path);
                        return "";
                    }
                    return result.Text;
                }
                catch (Exception e)
                {
                    Handset.Record("qr: cannot read " + path + ": " + e.Message);
                    return "";
                }
            }
        }

        /// <summary>IMessage: a toast is recorded on the device ("toast: ...").</summary>
        public sealed class Toast : IMessage
        {
            public void ShortAlert(string message)
            {
                Handset.Record("toast: " + message);
            }
        }

        /// <summary>ILocSettings: opening the location settings is recorded on the device.</summary>
        public sealed class LocationSettings : ILocSettings
        {
            public void OpenSettings()
            {
                Handset.Record("open location settings");
            }
        }
    }
}
