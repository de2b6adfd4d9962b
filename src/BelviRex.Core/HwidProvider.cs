using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace BelviRex
{
    // Machine id sent with the sign-in.
    public static class HwidProvider
    {
        // SHA-256 hex of the Windows MachineGuid, else of the machine name.
        public static string GetHwid()
        {
            string id = null;
            try
            {
                if (OperatingSystem.IsWindows())
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                        id = key?.GetValue("MachineGuid") as string;
            }
            catch { }
            if (string.IsNullOrEmpty(id)) id = Environment.MachineName;
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(id)));
        }
    }
}
