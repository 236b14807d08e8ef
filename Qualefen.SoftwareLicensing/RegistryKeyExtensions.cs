/*
 * Extension methods that read and write typed values under a subkey path of a given registry key.
 * Writes create the subkey if it is missing. Bools and ints are stored as DWORDs, strings as
 * REG_SZ, and DateTimes as round-trip "o" text. Reads open the subkey read-only and fall back to
 * the supplied default when the subkey or value is absent. Each opened subkey is disposed before
 * the method returns.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Qualefen.SoftwareLicensing
{
    public static class RegistryKeyExtensions
    {
        public static bool ReadBool(this RegistryKey key, string subKeyPath, string valueName, bool defaultValue = false)
        {
            var value = defaultValue;

            using (var subKey = key.OpenSubKey(subKeyPath))
            {
                if (subKey != null)
                    value = ((int)subKey.GetValue(valueName, defaultValue ? 1 : 0)) != 0;
            }

            return value;
        }

        public static void SaveBool(this RegistryKey key, string subKeyPath, string valueName, bool value)
        {
            // CreateSubKey opens the path if it exists or creates every missing level, so the
            // write methods never need the subkey to exist beforehand.
            using (var softwareSubKey = key.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                softwareSubKey.SetValue(valueName, value ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static int ReadInt(this RegistryKey key, string subKeyPath, string valueName, int defaultValue = 0)
        {
            var value = defaultValue;

            using (var subKey = key.OpenSubKey(subKeyPath))
            {
                if (subKey != null)
                    value = ((int)subKey.GetValue(valueName, defaultValue));
            }

            return value;
        }

        public static void WriteInt(this RegistryKey key, string subKeyPath, string valueName, int value)
        {
            using (var softwareSubKey = key.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                softwareSubKey.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        public static string ReadString(this RegistryKey key, string subKeyPath, string valueName, string defaultValue = "")
        {           
            using (var subKey = key.OpenSubKey(subKeyPath))
            {
                if (subKey == null) return defaultValue;
                // A missing value yields the default. A non-string value such as a DWORD is turned
                // into text by ToString, so 5 becomes "5".
                return subKey.GetValue(valueName, defaultValue)?.ToString() ?? defaultValue;
            }
        }

        public static void WriteString(this RegistryKey key, string subKeyPath, string valueName, string value)
        {
            using (var softwareSubKey = key.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                softwareSubKey.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        public static void WriteDateTime(this RegistryKey key, string subKeyPath, string valueName, DateTime value)
        {
            using (var softwareSubKey = key.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // The "o" round-trip format keeps full tick precision and the offset or Z marker,
                // and ReadDateTime restores these through RoundtripKind.
                softwareSubKey.SetValue(valueName, value.ToString("o"), RegistryValueKind.String);
            }
        }

        public static DateTime ReadDateTime(
            this RegistryKey key,
            string subKeyPath,
            string valueName,
            DateTime defaultValue)
        {
            var value = defaultValue;

            using (var subKey = key.OpenSubKey(subKeyPath))
            {
                if (subKey == null) return value;

                var raw = subKey.GetValue(valueName, null)?.ToString();
                // A missing or unparseable value leaves the default in place, because TryParse on
                // a null string returns false.
                if (DateTime.TryParse(raw, null, DateTimeStyles.RoundtripKind, out var dt))
                    value = dt;
            }

            return value;
        }

        public static bool DeleteValue(this RegistryKey key, string subKeyPath, string valueName)
        {
            try
            {
                var success = false;

                using (var subKey = key.OpenSubKey(subKeyPath, true))
                {
                    if (subKey != null)
                    {
                        // Passing false makes a missing value no error, so the result is true
                        // whenever the writable subkey opened, whether or not the value existed.
                        // Any exception, such as lacking write access, gives false.
                        subKey.DeleteValue(valueName, false);
                        success = true;
                    }

                    return success;
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool ValueExists(this RegistryKey key, string subKeyPath, string valueName)
        {
            using (var subKey = key.OpenSubKey(subKeyPath))
            {
                // This is false when either the subkey or the value is absent.
                return subKey?.GetValue(valueName) != null;
            }
        }
    }
}
