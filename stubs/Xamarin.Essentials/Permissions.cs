// Stand-in for Xamarin.Essentials: the app's permissions. A permission is Unknown until the app
// requests it; the rider then grants it.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        private static readonly ConcurrentDictionary<Type, PermissionStatus> statuses = new ConcurrentDictionary<Type, PermissionStatus>();

        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(statuses.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Unknown);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(statuses[typeof(TPermission)] = PermissionStatus.Granted);

        /// <summary>False: the rider was never asked, so no rationale is due.</summary>
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => false;
    }
}
