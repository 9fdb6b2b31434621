using System;
using System.Globalization;
using Microsoft.Win32;

namespace VideoDownloader.Model.Serialization
{
    /// <summary>
    /// One registry key of the settings: opened, read or written value by value, then closed.
    /// Reading a key that does not exist gives every default.
    /// </summary>
    public class Regedit
    {
        private readonly string _subKey;
        private readonly RegistryHive _hive;
        private RegistryKey _key;

        public Regedit(string subKey, RegistryHive hive)
        {
            _subKey = subKey;
            _hive = hive;
        }

        /// <summary>Opening for writing creates the key when it is missing.</summary>
        public void Open(bool writable)
        {
            // Closed first, so opening again does not leave the earlier handle open.
            Close();
            // Only the root handle is disposed. The subkey returned is its own handle and stays
            // open until Close.
            using (var root = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
            {
                // OpenSubKey gives null for a missing key, so reads then return defaults. Every
                // SetValue needs a prior Open(true).
                _key = writable ? root.CreateSubKey(_subKey) : root.OpenSubKey(_subKey, false);
            }
        }

        public void Close()
        {
            if (_key != null)
            {
                _key.Close();
                _key = null;
            }
        }

        public string GetValue(string name, string defaultValue)
        {
            object value = Read(name);
            // Binary data gives the default rather than the array's type name.
            return value == null || value is byte[] ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int GetValue(string name, int defaultValue)
        {
            object value = Read(name);
            int result;
            // A DWORD comes back as int. A string value such as "42" is parsed with the invariant
            // culture.
            if (value is int)
                return (int)value;
            return value != null && int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>Flags are stored as DWORD 0 or 1; a stored "True"/"False" text is read too.</summary>
        public bool GetValue(string name, bool defaultValue)
        {
            object value = Read(name);
            bool result;
            if (value is int)
                return (int)value != 0;
            return value != null && bool.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        public byte[] GetValue(string name, byte[] defaultValue)
        {
            return Read(name) as byte[] ?? defaultValue;
        }

        public void SetValue(string name, string value)
        {
            // Null is stored as an empty string.
            _key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        public void SetValue(string name, int value)
        {
            _key.SetValue(name, value, RegistryValueKind.DWord);
        }

        public void SetValue(string name, bool value)
        {
            // Stored as DWORD 1 or 0, which GetValue(bool) reads back.
            _key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public void SetValue(string name, byte[] value)
        {
            _key.SetValue(name, value ?? new byte[0], RegistryValueKind.Binary);
        }

        private object Read(string name)
        {
            // Null when the key is not open or the value is missing, which makes every GetValue
            // return its default.
            return _key == null ? null : _key.GetValue(name);
        }
    }
}
