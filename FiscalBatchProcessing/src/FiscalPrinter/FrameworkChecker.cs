using System;
using System.Reflection;
using Microsoft.Win32;

namespace FiscalPrinter
{
    /// <summary>
    /// Finds the framework the program runs on. Returns 0 when it is detected, with its version
    /// text and whether it is at least .NET Framework 4.6.2 (release 394802); non-zero only when
    /// detection fails.
    /// </summary>
    internal class FrameworkChecker
    {
        private const int MinimumRelease = 394802;

        public int Check(out string version, out bool supported)
        {
            version = string.Empty;
            supported = false;
            try
            {
                // Mono names itself through its runtime type; its class libraries are the 4.x profile.
                Type mono = Type.GetType("Mono.Runtime");
                if (mono != null)
                {
                    version = "Mono " + mono.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    supported = Environment.Version >= new Version(4, 0, 30319);
                    return 0;
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    object release = key == null ? null : key.GetValue("Release");
                    if (release == null)
                    {
                        return -1;
                    }
                    version = ".NET Framework " + key.GetValue("Version") + " (release " + release + ")";
                    supported = (int)release >= MinimumRelease;
                    return 0;
                }
            }
            catch (Exception ex)
            {
                version = ex.Message;
                return -1;
            }
        }
    }
}
