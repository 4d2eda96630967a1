// Stand-in for Xamarin.Essentials 1.8.1 (device side): Preferences (a JSON file in the device's
// folder), FileSystem (folders under it), DeviceInfo and AppInfo (an Android phone), MainThread
// (Xamarin.Forms' main thread) and Permissions (the device grants).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DeviceStandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>Key/value settings kept in Handset.DataDir/preferences.json.</summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Handset.DataDir, "preferences.json");

        public static bool ContainsKey(string key)
        {
            lock (Gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void Remove(string key)
        {
            lock (Gate)
            {
                var all = Load();
                if (all.Remove(key))
                {
                    Save(all);
                }
            }
        }

        public static void Clear()
        {
            lock (Gate)
            {
                Save(new JObject());
            }
        }

        public static string Get(string key, string defaultValue) => GetValue(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => GetValue(key, defaultValue);

        public static int Get(string key, int defaultValue) => GetValue(key, defaultValue);

        public static double Get(string key, double defaultValue) => GetValue(key, defaultValue);

        public static float Get(string key, float defaultValue) => GetValue(key, defaultValue);

        public static long Get(string key, long defaultValue) => GetValue(key, defaultValue);

        public static DateTime Get(string key, DateTime defaultValue) => DateTime.FromBinary(GetValue(key, defaultValue.ToBinary()));

        public static void Set(string key, string value) => SetValue(key, value);

        public static void Set(string key, bool value) => SetValue(key, value);

        public static void Set(string key, int value) => SetValue(key, value);

        public static void Set(string key, double value) => SetValue(key, value);

        public static void Set(string key, float value) => SetValue(key, value);

        public static void Set(string key, long value) => SetValue(key, value);

        public static void Set(string key, DateTime value) => SetValue(key, value.ToBinary());

        private static T GetValue<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                var token = Load()[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>A null value removes the key, as on the phone.</summary>
        private static void SetValue<T>(string key, T value)
        {
            lock (Gate)
            {
                var all = Load();
                if (value == null)
                {
                    all.Remove(key);
                }
                else
                {
                    all[key] = JToken.FromObject(value);
                }
                Save(all);
            }
        }

        private static JObject Load()
        {
            if (!File.Exists(FilePath))
            {
                return new JObject();
            }
            var text = File.ReadAllText(FilePath);
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static void Save(JObject all)
        {
            Directory.CreateDirectory(Handset.DataDir);
            File.WriteAllText(FilePath, all.ToString(Formatting.Indented));
        }
    }

    /// <summary>The app's folders, under Handset.DataDir.</summary>
    public static class FileSystem
    {
        public static string CacheDirectory => Folder("cache");

        public static string AppDataDirectory => Folder("files");

        private static string Folder(string name)
        {
            var path = Path.Combine(Handset.DataDir, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string devicePlatform;

        private DevicePlatform(string devicePlatform)
        {
            if (devicePlatform == null)
            {
                throw new ArgumentNullException(nameof(devicePlatform));
            }
            if (devicePlatform.Length == 0)
            {
                throw new ArgumentException("Device platform must not be empty.", nameof(devicePlatform));
            }
            this.devicePlatform = devicePlatform;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();

        public override string ToString() => devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string deviceIdiom;

        private DeviceIdiom(string deviceIdiom)
        {
            if (deviceIdiom == null)
            {
                throw new ArgumentNullException(nameof(deviceIdiom));
            }
            if (deviceIdiom.Length == 0)
            {
                throw new ArgumentException("Device idiom must not be empty.", nameof(deviceIdiom));
            }
            this.deviceIdiom = deviceIdiom;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public static DeviceIdiom Create(string deviceIdiom) => new DeviceIdiom(deviceIdiom);

        public bool Equals(DeviceIdiom other) => string.Equals(deviceIdiom, other.deviceIdiom, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        public override int GetHashCode() => deviceIdiom == null ? 0 : deviceIdiom.GetHashCode();

        public override string ToString() => deviceIdiom ?? string.Empty;

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    /// <summary>The device: an Android phone (emulated, as this one is a stand-in).</summary>
    public static class DeviceInfo
    {
        public static string Model => "Pixel 7";

        public static string Manufacturer => "Google";

        public static string Name => "Pixel 7";

        public static string VersionString => "13";

        public static Version Version => new Version(13, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>The installed app as the phone knows it.</summary>
    public static class AppInfo
    {
        public static string PackageName => "com.zalderex.community";

        public static string Name => "Community";

        public static string VersionString => "1.0";

        public static Version Version => new Version(1, 0);

        public static string BuildString => "1";
    }

    /// <summary>The app's main thread is Xamarin.Forms' (Device.BeginInvokeOnMainThread).</summary>
    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return true;
            });
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return Task.FromResult(func());
            }
            var done = new TaskCompletionSource<T>();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    done.TrySetResult(func());
                }
                catch (Exception ex)
                {
                    done.TrySetException(ex);
                }
            });
            return done.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return InvokeOnMainThreadAsync(async () =>
            {
                await funcTask().ConfigureAwait(false);
                return true;
            });
        }

        public static async Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            var task = await InvokeOnMainThreadAsync<Task<T>>(funcTask).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }
    }

    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    /// <summary>The device grants every permission and never asks for a rationale.</summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();

            public abstract void EnsureDeclared();

            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

            public override void EnsureDeclared()
            {
            }

            public override bool ShouldShowRationale() => false;
        }

        public class Camera : BasePlatformPermission
        {
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }

        public class Maps : BasePlatformPermission
        {
        }

        public class Media : BasePlatformPermission
        {
        }

        public class Photos : BasePlatformPermission
        {
        }

        public class StorageRead : BasePlatformPermission
        {
        }

        public class StorageWrite : BasePlatformPermission
        {
        }
    }
}
