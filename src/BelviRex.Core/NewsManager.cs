/*
 * Downloads a news feed as JSON from the launcher URL, turns each entry into a NewsItem with
 * per-language title and text, and keeps the result in a static cache. GetAsync returns the cached
 * list unless forced, and on any error it falls back to the previous cache or to whatever was
 * parsed. NewsItem then picks text for a language, falling back to English.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace BelviRex
{
    public class NewsItem
    {
        public string Id = "";
        public Dictionary<string,string> Title = new Dictionary<string,string>();
        public Dictionary<string,string> Text = new Dictionary<string,string>();
        public string Date = "";
        public string Tag = "";
        public string Image = "";
        public string Effect = "";
        public string Author = "";

        // Texts keyed by language code, English as fallback.
        public string TitleFor(string lang) { return Pick(Title, lang); }
        public string TextFor(string lang) { return Pick(Text, lang); }

        private static string Pick(Dictionary<string, string> map, string lang)
        {
            string s;
            // The requested language wins only if present and not blank; for example, "de" mapped
            // to an empty string falls through to "en", and with no "en" entry the result is "".
            if (map.TryGetValue(lang, out s) && !string.IsNullOrWhiteSpace(s)) return s;
            return map.TryGetValue("en", out s) ? s : "";
        }
    }

    public static class NewsManager
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private static List<NewsItem> _cache;

        public static async Task<List<NewsItem>> GetAsync(bool force = false)
        {
            // Without force, the first successfully parsed list is reused on every later call.
            if (_cache != null && !force) return _cache;
            var list = new List<NewsItem>();
            try
            {
                using (var doc = JsonDocument.Parse(await _http.GetStringAsync(Config.LauncherUrl + "/patches/news.json")))
                {
                    if (doc.RootElement.TryGetProperty("news", out var arr) && arr.ValueKind == JsonValueKind.Array)
                        foreach (var n in arr.EnumerateArray())
                            list.Add(new NewsItem
                            {
                                Id = Str(n, "id"),
                                Date = Str(n, "date"),
                                Tag = Str(n, "tag"),
                                Image = Str(n, "image"),
                                Effect = Str(n, "effect"),
                                Author = Str(n, "author_name"),
                                Title = LangMap(n, "title"),
                                Text = LangMap(n, "text")
                            });
                }
                // The cache is replaced only once the whole feed has parsed, so a failure partway
                // through leaves the old cache intact.
                _cache = list;
            }
            catch { return _cache ?? list; }
            return list;
        }

        /// <summary>
        /// Missing, non-string or null values all become "".
        /// </summary>
        private static string Str(JsonElement el, string prop) { return el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : ""; }

        // Multilingual: object {code: text}; plain string accepted as English.
        private static Dictionary<string, string> LangMap(JsonElement el, string prop)
        {
            var d = new Dictionary<string, string>();
            if (!el.TryGetProperty(prop, out var v)) return d;
            if (v.ValueKind == JsonValueKind.String) { d["en"] = v.GetString() ?? ""; return d; }
            // Only codes listed in Lang.Codes are read, so other keys are ignored; values that are
            // neither string nor object give an empty map.
            if (v.ValueKind == JsonValueKind.Object)
                foreach (var code in Lang.Codes)
                    if (v.TryGetProperty(code, out var e) && e.ValueKind == JsonValueKind.String) d[code] = e.GetString() ?? "";
            return d;
        }
    }
}
