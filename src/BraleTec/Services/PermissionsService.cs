/*
 * Wraps MAUI permission checks and requests for storage, photos, camera, location and
 * notifications. Each method returns true only when the final status is PermissionStatus.Granted.
 * Every other status, such as Denied or Unknown, gives false. The Request methods check first and
 * prompt only when the permission is not yet granted. The Granted methods check without prompting.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace BraleTec.Services
{
    public static class PermissionsService
    {
        public static async Task<bool> RequestStorageReadPermission()
        {
            if (await StorageReadGranted())
                return true;

            var status = await Permissions.RequestAsync<Permissions.StorageRead>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> StorageReadGranted()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> RequestStorageWritePermission()
        {
            if (await StorageWriteGranted())
                return true;

            var status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> StorageWriteGranted()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Returns true without prompting when storage read is already granted. Otherwise it
        /// requests the Photos permission and reports whether that was granted.
        /// </summary>
        public static async Task<bool> RequestPhotosPermission()
        {
            if (await StorageReadGranted())
                return true;

            var status = await Permissions.RequestAsync<Permissions.Photos>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> RequestCameraPermission()
        {
            if (await CameraGranted())
                return true;

            var status = await Permissions.RequestAsync<Permissions.Camera>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> CameraGranted()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> RequestLocationPermission()
        {
            if (await LocationGranted())
                return true;

            var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> LocationGranted()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Performs the check and the request inline rather than through a separate Granted method.
        /// It prompts only when the checked status is not Granted.
        /// </summary>
        public static async Task<bool> RequestPostNotifications()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.PostNotifications>();
            }

            return status == PermissionStatus.Granted;
        }
    }
}
