// Stand-in for the AD Honores launcher web server, which is not to be had here. It serves the news,
// a patch manifest built from patches.txt, the patch files, and a plain sign-in from accounts.txt.
// Start: dotnet run --project stubs/LauncherServer -- [data folder] [url]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace BelviRex.Stubs
{
    public static class LauncherServer
    {
        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
            string url = args.Length > 1 ? args[1] : "http://127.0.0.1:5080";
            Start(data, url);
            Console.WriteLine("Launcher server stand-in on " + url + ", data in " + Path.GetFullPath(data));
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        // Listens on url and serves the data folder until the listener is stopped.
        public static HttpListener Start(string data, string url)
        {
            url = url.TrimEnd('/');
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    _ = Task.Run(() => Handle(ctx, data, url));
                }
            });
            return listener;
        }

        private static void Handle(HttpListenerContext ctx, string data, string url)
        {
            string path = ctx.Request.Url.AbsolutePath;
            byte[] body = new byte[0];
            try
            {
                if (path == "/patches/news.json") body = File.ReadAllBytes(Path.Combine(data, "news.json"));
                else if (path == "/patches/version.json") body = Encoding.UTF8.GetBytes(Manifest(data, url));
                else if (path.StartsWith("/patches/files/")) body = File.ReadAllBytes(Path.Combine(data, "files", Path.GetFileName(Uri.UnescapeDataString(path.Substring(15)))));
                else if (path == "/api/verify" && ctx.Request.HttpMethod == "POST") body = Encoding.UTF8.GetBytes(Verify(data, ctx.Request.InputStream));
                else ctx.Response.StatusCode = 404;
            }
            catch (FileNotFoundException) { ctx.Response.StatusCode = 404; }
            catch (Exception) { ctx.Response.StatusCode = 500; }
            ctx.Response.ContentType = path.StartsWith("/patches/files/") ? "application/octet-stream" : "application/json";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // patches.txt: name|version|target_folder a line, the file in files/<name> (no file: no sha256).
        private static string Manifest(string data, string url)
        {
            var patches = new List<object>();
            foreach (string line in File.ReadAllLines(Path.Combine(data, "patches.txt")))
            {
                string[] f = line.Trim().Split('|');
                if (f.Length < 3) continue;
                string file = Path.Combine(data, "files", f[0]);
                string sha = File.Exists(file) ? Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))) : "";
                patches.Add(new { name = f[0], version = int.Parse(f[1]), target_folder = f[2], sha256 = sha, url = url + "/patches/files/" + Uri.EscapeDataString(f[0]) });
            }
            return JsonSerializer.Serialize(new { patches });
        }

        // accounts.txt: user:password a line; the hwid is accepted as it comes.
        private static string Verify(string data, Stream input)
        {
            using (var doc = JsonDocument.Parse(input))
            {
                string account = doc.RootElement.GetProperty("username").GetString() + ":" + doc.RootElement.GetProperty("password").GetString();
                foreach (string line in File.ReadAllLines(Path.Combine(data, "accounts.txt")))
                    if (line.Trim() == account) return "{\"ok\":true}";
            }
            return "{\"ok\":false,\"reason\":\"Wrong account name or password.\"}";
        }
    }
}
