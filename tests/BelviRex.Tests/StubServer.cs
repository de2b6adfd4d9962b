using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BelviRex.Stubs;

namespace BelviRex.Tests
{
    // Starts the launcher server stand-in on a free loopback port, on a data folder the test fills,
    // and points ADH_LAUNCHER_URL at it.
    public sealed class StubServer : IDisposable
    {
        public readonly string Data = TestFolder.Create();
        public readonly string WowRoot = TestFolder.Create();
        private readonly HttpListener _listener;

        public StubServer()
        {
            Directory.CreateDirectory(Path.Combine(Data, "files"));
            File.WriteAllText(Path.Combine(Data, "patches.txt"), "");
            // Port 0 lets the OS pick a free loopback port. The probe is stopped so that
            // LauncherServer can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener = LauncherServer.Start(Data, url);
            Environment.SetEnvironmentVariable("ADH_LAUNCHER_URL", url);
            // The tests compare messages with Lang.T output, which needs English.
            Lang.Current = "en";
        }

        // One line of patches.txt, and the file itself when content is given.
        public void AddPatch(string name, int version, string targetFolder, string content)
        {
            // Each manifest line is name|version|targetFolder. An empty folder targets the WoW
            // root, as Wow.exe does.
            File.AppendAllText(Path.Combine(Data, "patches.txt"), name + "|" + version + "|" + targetFolder + "\n");
            if (content != null) File.WriteAllText(Path.Combine(Data, "files", name), content);
        }

        public string InWow(string relative) { return Path.Combine(WowRoot, relative); }

        public void Dispose()
        {
            _listener.Stop();
            // Cleared so that a later test does not reach this stopped listener.
            Environment.SetEnvironmentVariable("ADH_LAUNCHER_URL", null);
        }
    }
}
