/*
 * Thin HTTP client for the program's web API: fetches the DNS server list and the latest Windows
 * app version as JSON and maps them onto model types. Both calls turn any network, timeout or
 * parse failure into an empty result instead of throwing, so callers cannot tell an outage from an
 * empty answer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using SmartDNS.Models;

namespace SmartDNS.Services
{
    public static class ApiService
    {
        // SMARTDNS_API_URL points the program at another server, such as the stand-in in stubs/;
        // it is read on each call.
        private static string BASE_URL   => Environment.GetEnvironmentVariable("SMARTDNS_API_URL")
                                            ?? "https://dns.jordansample.example";
        private const string SERVER_LIST  = "/api/server-list.php";
        private const string VERSION_CHECK= "/api/app-version.php?platform=windows";

        /// <summary>
        /// One HttpClient serves the whole process. Each request is limited to 10 seconds and at
        /// most three redirects, and carries a User-Agent that includes the build number.
        /// </summary>
        private static readonly HttpClient _http = new(new HttpClientHandler
        {
            AllowAutoRedirect          = true,
            MaxAutomaticRedirections   = 3,
        })
        {
            Timeout = TimeSpan.FromSeconds(10),
            DefaultRequestHeaders = { { "User-Agent", $"SmartDNS-App/{App.BUILD_NUMBER} (Windows; x64)" } }
        };

        /// <summary>
        /// Case-insensitive matching lets lower-case JSON keys bind to the PascalCase model
        /// properties.
        /// </summary>
        private static readonly JsonSerializerOptions _json = new()
        {
            PropertyNameCaseInsensitive = true
        };

        public static async Task<List<DnsServer>> GetServersAsync()
        {
            try
            {
                var json = await _http.GetStringAsync(BASE_URL + SERVER_LIST);
                var r    = JsonSerializer.Deserialize<ServerListResponse>(json, _json);
                // A JSON null or a response without a Servers list also yields an empty list.
                return r?.Servers ?? new List<DnsServer>();
            }
            catch { return new List<DnsServer>(); }
        }

        public static async Task<AppVersionResponse?> CheckUpdateAsync()
        {
            try
            {
                var json = await _http.GetStringAsync(BASE_URL + VERSION_CHECK);
                return JsonSerializer.Deserialize<AppVersionResponse>(json, _json);
            }
            catch { return null; }
        }
    }
}
