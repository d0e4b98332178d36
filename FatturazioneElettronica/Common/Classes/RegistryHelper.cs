/*
 * Reads and writes typed values under a fixed path in the current user's registry hive, and each
 * call may add one more subkey below that path. Every call opens its key, uses it and disposes it,
 * so no handle is held between calls.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PrileLix.FatturazioneElettronica.Common.Classes
{
    /// <summary>
    /// Values under one key of HKEY_CURRENT_USER in the Windows registry; elsewhere reading gives the default and writing does nothing.
    /// </summary>
    public class RegistryHelper
    {
        public enum RootKeys
        {
            HKEY_CURRENT_USER
        }

        private readonly string subKeyPath;

        public RegistryHelper(RootKeys root, string subKeyPath)
        {
            this.subKeyPath = subKeyPath;
        }

        public T ReadValue<T>(string subKey, string name, T defaultValue)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return defaultValue;
            // OpenSubKey returns null for a missing key, and the null-conditional below then turns
            // that into the default value.
            using (var key = Registry.CurrentUser.OpenSubKey(Percorso(subKey)))
            {
                var value = key?.GetValue(name);
                // The stored object is converted with Convert.ChangeType, so a DWORD 1 read as
                // bool gives true. A value that cannot be converted throws instead of returning
                // the default.
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public void Write<T>(string subKey, string name, T value)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return;
            // CreateSubKey creates any missing part of the path, so the first write works on a
            // clean profile.
            using (var key = Registry.CurrentUser.CreateSubKey(Percorso(subKey)))
            {
                key.SetValue(name, value);
            }
        }

        private string Percorso(string subKey)
        {
            // With a base path "Software\\App" and subKey "Sdi" this gives "Software\\App\\Sdi"; a
            // null or empty subKey gives the base path itself.
            return string.IsNullOrEmpty(subKey) ? subKeyPath : subKeyPath + "\\" + subKey;
        }
    }
}
