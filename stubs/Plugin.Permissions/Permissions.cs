// Stand-in for the Plugin.Permissions package (CrossPermissions): the runtime permission prompts
// of the phone. The device stand-in grants every permission the app asks for.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>The permissions the app asks about.</summary>
    public enum Permission
    {
        Unknown,
        Camera,
        Location,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    /// <summary>A permission the app can check or request, named by its type.</summary>
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera)
        {
        }
    }

    public class StoragePermission : BasePermission
    {
        public StoragePermission() : base(Permission.Storage)
        {
        }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();
    }

    /// <summary>The device grants: every check and request answers Granted, no rationale is needed.</summary>
    internal class DevicePermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }
    }
}
