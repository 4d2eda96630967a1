// Stand-in for the Xam.Plugin.Media package (CrossMedia): the phone's camera and gallery.
// Both give the image file the device stand-in holds (Handset.PhotoPath, set by the screen loop's
// `photo <path>`), or null when it holds none, as when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using DeviceStandIn;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; } = true;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>Folder, under the app's pictures folder, the taken photo is saved in.</summary>
        public string Directory { get; set; }

        /// <summary>File name the taken photo is saved as.</summary>
        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int CompressionQuality { get; set; } = 100;
        public CameraDevice DefaultCamera { get; set; }
        public bool AllowCropping { get; set; }
    }

    /// <summary>A photo the camera took or the gallery gave.</summary>
    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public string Path { get; }

        public string AlbumPath { get; }

        public Stream GetStream()
        {
            return new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    /// <summary>The device's camera and gallery: both hand over Handset.PhotoPath.</summary>
    internal class DeviceMedia : IMedia
    {
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// The camera gives the device's photo. Like the real camera it stores the photo the app's
        /// way: under DataDir/Pictures/Directory/Name when Directory or Name are given (and
        /// SaveToAlbum also copies it to DataDir/DCIM); otherwise the photo file itself is given.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            Handset.Record("camera");
            var photo = Handset.PhotoPath;
            if (photo == null)
            {
                return Task.FromResult<MediaFile>(null);
            }

            var path = photo;
            if (options != null && (!string.IsNullOrEmpty(options.Directory) || !string.IsNullOrEmpty(options.Name)))
            {
                var folder = Path.Combine(Handset.DataDir, "Pictures", options.Directory ?? "");
                var name = string.IsNullOrEmpty(options.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(photo) : options.Name;
                path = CopyInto(photo, folder, name);
            }

            string albumPath = null;
            if (options != null && options.SaveToAlbum)
            {
                albumPath = CopyInto(photo, Path.Combine(Handset.DataDir, "DCIM"), Path.GetFileName(path));
            }

            return Task.FromResult(new MediaFile(path, albumPath));
        }

        /// <summary>The gallery gives the device's photo file as it is.</summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            Handset.Record("gallery");
            var photo = Handset.PhotoPath;
            return Task.FromResult(photo == null ? null : new MediaFile(photo));
        }

        private static string CopyInto(string source, string folder, string name)
        {
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, name);
            if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.Ordinal))
            {
                File.Copy(source, target, true);
            }
            return target;
        }
    }
}
