/*
 * Keeps settings as a string-to-string dictionary in a single instance that all callers share,
 * created on first GetInstance and loaded then from the JSON file. Typed getters parse the stored
 * text with the invariant culture and return the caller's default when the key is absent or the
 * text does not parse. Typed putters format invariant text and go through Put, which rewrites the
 * whole file. One static lock guards creation, reads and writes. File errors are swallowed, so a
 * missing or corrupt file starts empty, and a failed write changes only the values in memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace USModels
{
    /// <summary>
    /// The program's settings store: string keys to values, kept in USPreferences.json in the
    /// program folder. It is read once and written again after every Put.
    /// </summary>
    public class USPreferences
    {
        private static USPreferences instance;
        private static readonly object locker = new object();

        private readonly string filePath;
        private readonly Dictionary<string, string> values;

        private USPreferences(string filePath)
        {
            this.filePath = filePath;
            values = new Dictionary<string, string>();
            try
            {
                if (File.Exists(filePath))
                {
                    // A file holding the JSON literal null deserializes to null, so the ?? keeps
                    // the empty dictionary and values is never null. A read or parse error leaves
                    // it empty through the catch.
                    values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? values;
                }
            }
            catch (Exception)
            {
            }
        }

        public static USPreferences GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new USPreferences(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USPreferences.json"));
                }
                return instance;
            }
        }

        private string Get(string key)
        {
            lock (locker)
            {
                string value;
                // A null key gives null here instead of the ArgumentNullException that TryGetValue
                // would throw, so every typed getter falls back to its default.
                return key != null && values.TryGetValue(key, out value) ? value : null;
            }
        }

        private void Put(string key, string value)
        {
            lock (locker)
            {
                // The key must not be null: the indexer throws before the try, and that exception
                // reaches the caller.
                values[key] = value;
                try
                {
                    File.WriteAllText(filePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Writes the settings file again (every Put already writes it).</summary>
        public void Save()
        {
            lock (locker)
            {
                try
                {
                    File.WriteAllText(filePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                }
                catch (Exception)
                {
                }
            }
        }

        public int GetInt(string key, int defaultValue)
        {
            int value;
            // A stored "42" gives 42, while "4.2", "abc" or a missing key give defaultValue.
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public void PutInt(string key, int value)
        {
            Put(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public double GetDouble(string key, double defaultValue)
        {
            double value;
            return double.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public void PutDouble(string key, double value)
        {
            // "R" writes text that parses back to the same double, so PutDouble followed by
            // GetDouble returns the stored value unchanged.
            Put(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            bool value;
            // bool.TryParse ignores case, so "True" from PutBoolean and a hand-edited "true" both
            // read back as true.
            return bool.TryParse(Get(key), out value) ? value : defaultValue;
        }

        public void PutBoolean(string key, bool value)
        {
            Put(key, value.ToString());
        }

        public string GetString(string key, string defaultValue)
        {
            // A key stored with a null value also gives defaultValue.
            return Get(key) ?? defaultValue;
        }

        public void PutString(string key, string value)
        {
            Put(key, value);
        }
    }
}
