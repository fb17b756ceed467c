// Stand-in for Plugin.Permissions: the app's permissions. A permission is Unknown until the app
// requests it; the rider then grants it.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();

        /// <summary>Opens the app's page of the phone's settings; true when it was opened.</summary>
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class LocationPermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();

        private class PermissionsImplementation : IPermissions
        {
            private readonly ConcurrentDictionary<Type, PermissionStatus> statuses = new ConcurrentDictionary<Type, PermissionStatus>();

            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
                => Task.FromResult(statuses.TryGetValue(typeof(T), out var status) ? status : PermissionStatus.Unknown);

            /// <summary>
            /// Every request is granted at once and remembered, with no prompt and no way to deny
            /// it, unlike the real plugin.
            /// </summary>
            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
                => Task.FromResult(statuses[typeof(T)] = PermissionStatus.Granted);

            public bool OpenAppSettings()
            {
                Console.WriteLine("[Settings] The app's settings page is open.");
                return true;
            }
        }
    }
}
