using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PrileLix.FatturazioneElettronica.Common.Classes
{
    /// <summary>
    /// Values under one key of the Windows registry; elsewhere reading gives the default and writing does nothing.
    /// </summary>
    public class RegistryHelper
    {
        public enum RootKeys
        {
            HKEY_CLASSES_ROOT,
            HKEY_CURRENT_USER,
            HKEY_LOCAL_MACHINE,
            HKEY_USERS
        }

        private readonly RootKeys root;
        private readonly string subKeyPath;

        public RegistryHelper(RootKeys root, string subKeyPath)
        {
            this.root = root;
            this.subKeyPath = subKeyPath;
        }

        public T ReadValue<T>(string subKey, string name, T defaultValue)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return defaultValue;
            using (var key = Root().OpenSubKey(Percorso(subKey)))
            {
                var value = key?.GetValue(name);
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public void Write<T>(string subKey, string name, T value)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return;
            using (var key = Root().CreateSubKey(Percorso(subKey)))
            {
                key.SetValue(name, value);
            }
        }

        private string Percorso(string subKey)
        {
            return string.IsNullOrEmpty(subKey) ? subKeyPath : subKeyPath + "\\" + subKey;
        }

        private RegistryKey Root()
        {
            switch (root)
            {
                case RootKeys.HKEY_CLASSES_ROOT:
                    return Registry.ClassesRoot;
                case RootKeys.HKEY_LOCAL_MACHINE:
                    return Registry.LocalMachine;
                case RootKeys.HKEY_USERS:
                    return Registry.Users;
                default:
                    return Registry.CurrentUser;
            }
        }
    }
}
