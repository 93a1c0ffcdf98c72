// Stands in for Plugin.Permissions 3.x: a request goes to the host as Android permission names
// (RequestHandler, e.g. the Android stand-in's Activity.RequestPermissions) and completes when the
// answer comes back through OnRequestPermissionsResult; with no handler set, it is answered at
// once with DefaultAnswer. A permission never granted checks as Denied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Microphone }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Host hook: asks the user for these Android permissions with this request code.</summary>
        public static Action<string[], int> RequestHandler;
        public static PermissionStatus DefaultAnswer = PermissionStatus.Granted;

        const int RequestCode = 25;
        static readonly Dictionary<Permission, string> AndroidNames = new Dictionary<Permission, string> { [Permission.Microphone] = "android.permission.RECORD_AUDIO" };
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();
        TaskCompletionSource<bool> pending;

        PermissionStatus Status(Permission p) { lock (statuses) return statuses.TryGetValue(p, out var s) ? s : PermissionStatus.Denied; }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var ask = permissions.Where(p => Status(p) != PermissionStatus.Granted && AndroidNames.ContainsKey(p)).ToArray();
            if (ask.Length > 0 && RequestHandler == null)
                lock (statuses) foreach (var p in ask) statuses[p] = DefaultAnswer;
            else if (ask.Length > 0)
            {
                var done = pending = new TaskCompletionSource<bool>();
                RequestHandler(ask.Select(p => AndroidNames[p]).ToArray(), RequestCode);
                await done.Task;
            }
            return permissions.Distinct().ToDictionary(p => p, Status);
        }

        /// <summary>Android's answer (grantResults holds Android.Content.PM.Permission values, 0 = granted).</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
            lock (statuses)
                for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                    foreach (var name in AndroidNames.Where(n => n.Value == permissions[i]))
                        statuses[name.Key] = Convert.ToInt32(grantResults.GetValue(i)) == 0 ? PermissionStatus.Granted : PermissionStatus.Denied;
            if (requestCode == RequestCode)
                pending?.TrySetResult(true);
        }
    }
}
