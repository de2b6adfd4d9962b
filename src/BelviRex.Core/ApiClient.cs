/*
 * Talks to the launcher server through one shared HttpClient, with every address built on
 * Config.LauncherUrl. The version manifest comes back as raw text for the caller to parse. Sign-in
 * posts the account, password and machine id as JSON and turns the JSON reply into an AuthResult.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace BelviRex
{
    /// <summary>
    /// Fields the server leaves out keep their defaults: Ok false and Reason empty.
    /// </summary>
    public class AuthResult
    {
        public bool Ok;
        public string Reason = "";
    }

    // Calls to the launcher server.
    public static class ApiClient
    {
        /// <summary>
        /// A single static client serves every call, and each request is cut off after 30 seconds.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static Task<string> GetVersionManifestAsync()
        {
            return _http.GetStringAsync(Config.LauncherUrl + "/patches/version.json");
        }

        public static async Task<AuthResult> VerifyAsync(string user, string pass, string hwid)
        {
            // Sends {"username":…,"password":…,"hwid":…}.
            string body = JsonSerializer.Serialize(new Dictionary<string, string> { { "username", user }, { "password", pass }, { "hwid", hwid } });
            using (var resp = await _http.PostAsync(Config.LauncherUrl + "/api/verify", new StringContent(body, Encoding.UTF8, "application/json")))
            {
                // A non-success status throws HttpRequestException before the body is read, so
                // callers get an exception and not an AuthResult.
                resp.EnsureSuccessStatusCode();
                using (var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync()))
                {
                    var result = new AuthResult();
                    // Only a JSON true counts, so "true" as a string or 1 leaves Ok false.
                    if (doc.RootElement.TryGetProperty("ok", out var ok)) result.Ok = ok.ValueKind == JsonValueKind.True;
                    // A null or non-string reason leaves Reason empty.
                    if (doc.RootElement.TryGetProperty("reason", out var reason) && reason.ValueKind == JsonValueKind.String) result.Reason = reason.GetString() ?? "";
                    return result;
                }
            }
        }
    }
}
