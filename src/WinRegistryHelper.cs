using Microsoft.Win32;

namespace VALNEVIK.Huxley.Utilities.WinRegistry
{
    public class WinRegistryHelper
    {
        private const string VersionKeyFormat = @"SOFTWARE\VALNEVIK\Huxley\{0}";

        /// <summary>
        /// The ServerPort value registered for the version, or null when the key or value is
        /// missing or not a number.
        /// </summary>
        public int? GetServerPortNumber(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(VersionKeyFormat, version)))
            {
                object value = key == null ? null : key.GetValue("ServerPort");
                int port;
                if (value == null || !int.TryParse(value.ToString(), out port))
                {
                    return null;
                }

                return port;
            }
        }
    }
}
