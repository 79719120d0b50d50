using Microsoft.Win32;

namespace Agilent.SA.Utils
{
    /// <summary>
    /// Registry keys read by the IACUI tools.
    /// </summary>
    public static class RegistryKeys
    {
        public const string IACUIPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Agilent\IACUI";
    }

    public static class RegHelper
    {
        /// <summary>
        /// Reads a registry value; false when the key or the value is missing or of another type.
        /// </summary>
        public static bool TryGetKeyValue<T>(string key, string valueName, out T value)
        {
            object found = Registry.GetValue(key, valueName, null);
            if (found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
