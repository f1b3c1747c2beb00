using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Torritix.Obviria.FrameworkCore.Storage
{
    /// <summary>
    /// Reads and writes registry values by a composite path: the hive, the key path and the value name joined by
    /// backslashes, e.g. <c>HKLM\SOFTWARE\TORRITIX\UpdateService\Service\InstallPath</c>. The hive may be written
    /// short (<c>HKLM</c>) or long (<c>HKEY_LOCAL_MACHINE</c>).
    /// </summary>
    public static class Registry
    {
        private static readonly Dictionary<string, RegistryKey> _Hives =
            new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase)
            {
                { "HKLM", Microsoft.Win32.Registry.LocalMachine },
                { "HKEY_LOCAL_MACHINE", Microsoft.Win32.Registry.LocalMachine },
                { "HKCU", Microsoft.Win32.Registry.CurrentUser },
                { "HKEY_CURRENT_USER", Microsoft.Win32.Registry.CurrentUser },
                { "HKCR", Microsoft.Win32.Registry.ClassesRoot },
                { "HKEY_CLASSES_ROOT", Microsoft.Win32.Registry.ClassesRoot },
                { "HKU", Microsoft.Win32.Registry.Users },
                { "HKEY_USERS", Microsoft.Win32.Registry.Users },
                { "HKCC", Microsoft.Win32.Registry.CurrentConfig },
                { "HKEY_CURRENT_CONFIG", Microsoft.Win32.Registry.CurrentConfig },
            };

        /// <summary>
        /// Gets the value at <paramref name="compositePath"/>, or <paramref name="defaultValue"/> when the key or the
        /// value does not exist.
        /// </summary>
        /// <param name="compositePath">Hive, key path and value name.</param>
        /// <param name="defaultValue">The value returned when nothing is stored.</param>
        /// <returns>The stored value (int for REG_DWORD, long for REG_QWORD, string[] for REG_MULTI_SZ, ...).</returns>
        public static object GetValue(string compositePath, object defaultValue)
        {
            Split(compositePath, out var hive, out var keyPath, out var valueName);
            using (var key = keyPath.Length == 0 ? null : hive.OpenSubKey(keyPath, false))
            {
                if (keyPath.Length == 0) return hive.GetValue(valueName, defaultValue, RegistryValueOptions.DoNotExpandEnvironmentNames);
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue, RegistryValueOptions.DoNotExpandEnvironmentNames);
            }
        }

        /// <summary>
        /// Sets the value at <paramref name="compositePath"/>, creating the key when it does not exist.
        /// </summary>
        /// <param name="compositePath">Hive, key path and value name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">The registry type of the value.</param>
        public static void SetValue(string compositePath, object value, RegistryValueKind valueKind)
        {
            Split(compositePath, out var hive, out var keyPath, out var valueName);
            using (var key = hive.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue(valueName, value, valueKind);
            }
        }

        /// <summary>
        /// Deletes the value at <paramref name="compositePath"/>; nothing happens when it does not exist.
        /// </summary>
        /// <param name="compositePath">Hive, key path and value name.</param>
        public static void DeleteValue(string compositePath)
        {
            Split(compositePath, out var hive, out var keyPath, out var valueName);
            using (var key = hive.OpenSubKey(keyPath, true))
            {
                key?.DeleteValue(valueName, false);
            }
        }

        private static void Split(string compositePath, out RegistryKey hive, out string keyPath, out string valueName)
        {
            if (string.IsNullOrEmpty(compositePath)) throw new ArgumentException("The registry path must not be empty", nameof(compositePath));
            var parts = compositePath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !_Hives.TryGetValue(parts[0], out hive))
            {
                throw new ArgumentException("'" + compositePath + "' does not start with a registry hive", nameof(compositePath));
            }
            keyPath = string.Join("\\", parts, 1, parts.Length - 2);
            valueName = parts[parts.Length - 1];
        }
    }
}
