/*
 * Decides whether a published app version is newer than this build and opens its download link;
 * ApiService does the version lookup itself.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SmartDNS.Models;

namespace SmartDNS.Services
{
    public static class UpdateService
    {
        public static async Task<AppVersionResponse?> CheckAsync()
            => await ApiService.CheckUpdateAsync();

        /// <summary>
        /// Example: "v0.1.020" against "0.1.014" becomes 0.1.20 against 0.1.14 and returns true. If
        /// either side fails to parse, the result is false.
        /// </summary>
        public static bool IsNewer(string remote, string local)
        {
            return Version.TryParse(NormalizeVersion(remote), out var r)
                && Version.TryParse(NormalizeVersion(local),  out var l)
                && r > l;
        }

        public static void LaunchDownload(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
            }
            catch { }
        }

        /// <summary>
        /// Trims whitespace and any leading 'v' characters and drops leading zeros from numeric
        /// parts; non-numeric parts are kept, so Version.TryParse then fails.
        /// </summary>
        private static string NormalizeVersion(string v)
        {
            var parts = v.Trim().TrimStart('v').Split('.');
            return string.Join(".", parts.Select(p => int.TryParse(p, out var n) ? n.ToString() : p));
        }
    }
}
