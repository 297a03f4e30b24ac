/*
 * Reads and writes one ini file through the Windows profile API, always at the path given to the
 * constructor. GetString returns text, and GetInt64 parses it, falling back on its default. The
 * section readers first list key names from one null-separated buffer, then fetch each value with
 * its own GetString call. Passing a null value to the write call removes a key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace IosSoftwareManager.model
{
    /// <summary>
    /// One ini file, read and written through the Windows profile API. Writing creates the file.
    /// </summary>
    public class IniFile
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// This char[] overload serves the key list, whose names are separated by null characters
        /// that a StringBuilder result would stop at.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, char[] lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        // The largest value or key list the profile API returns.
        private const int MaxSize = 32767;

        private readonly string mPath;

        public IniFile(string path)
        {
            mPath = path;
        }

        public string GetString(string section, string key, string defaultValue)
        {
            StringBuilder buffer = new StringBuilder(MaxSize);
            // The returned count is ignored. The builder holds the value or defaultValue, and a
            // value longer than MaxSize - 1 characters comes back cut short.
            GetPrivateProfileString(section, key, defaultValue, buffer, (uint)buffer.Capacity, mPath);
            return buffer.ToString();
        }

        /// <summary>A missing or non-numeric value gives defaultValue.</summary>
        public long GetInt64(string section, string key, long defaultValue)
        {
            long value;
            // Example: "42" gives 42. "4x", or a missing key that reads as the "" default, gives
            // defaultValue.
            return long.TryParse(GetString(section, key, ""), out value) ? value : defaultValue;
        }

        public void WriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, mPath);
        }

        public void WriteValue(string section, string key, int value)
        {
            WriteValue(section, key, value.ToString());
        }

        public void WriteValue(string section, string key, long value)
        {
            WriteValue(section, key, value.ToString());
        }

        /// <summary>The section's key names in file order; none for a missing section.</summary>
        public string[] GetKeyNames(string section)
        {
            char[] buffer = new char[MaxSize];
            // With a null key, the API fills the buffer with every key name, each ending in a null
            // character. It returns the count of characters copied.
            uint length = GetPrivateProfileString(section, null, "", buffer, (uint)buffer.Length, mPath);
            // new char[1] is a single '\0' separator, and RemoveEmptyEntries drops empty pieces.
            // For example, "a\0b\0" gives ["a", "b"].
            return new string(buffer, 0, (int)length).Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
        }

        public void DeleteKey(string section, string key)
        {
            WritePrivateProfileString(section, key, null, mPath);
        }

        public Dictionary<string, string> GetSectionValues(string section)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in GetSectionValuesAsList(section))
            {
                // Assigning through the indexer instead of Add means a repeated key name cannot
                // throw.
                values[pair.Key] = pair.Value;
            }
            return values;
        }

        public List<KeyValuePair<string, string>> GetSectionValuesAsList(string section)
        {
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            foreach (string key in GetKeyNames(section))
            {
                // Each value costs another profile call, so a section of n keys takes n + 1 calls.
                values.Add(new KeyValuePair<string, string>(key, GetString(section, key, "")));
            }
            return values;
        }
    }
}
