// Stand-in for the instrument host framework: its configuration in the registry (on Mono, the
// registry is kept in files under ~/.mono/registry).
using System;
using Microsoft.Win32;

namespace Xsa.InstConfiguration
{
    public static class RegHelper
    {
        /// <summary>The key under HKEY_CURRENT_USER that holds the instrument's configuration.</summary>
        public const string Root = @"Software\InstrumentHost";

        /// <summary>
        /// The subkey that a RegistryKeys value names: each of its flags is one level, in flag
        /// order (RLBC is "RLBC", RLBC | Emulation is "RLBC\Emulation").
        /// </summary>
        public static string SubKey(RegistryKeys key)
        {
            string path = Root;
            foreach (RegistryKeys flag in Enum.GetValues(typeof(RegistryKeys)))
                if ((key & flag) == flag)
                    path += @"\" + flag;
            return path;
        }

        public static bool TryGetKeyValue<T>(RegistryKeys key, string valueName, out T value)
        {
            value = default(T);
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(SubKey(key)))
                {
                    object v = k == null ? null : k.GetValue(valueName);
                    if (v == null)
                        return false;
                    value = (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
