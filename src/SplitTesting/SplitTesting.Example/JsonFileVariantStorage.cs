/*
 * Keeps every stored group in a dictionary that is loaded once from the JSON file in the
 * constructor. ValueExists and Load answer from memory, and each Save rewrites the whole file as
 * indented JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Toggling.Experiments;

namespace SplitTesting.Example
{
    /// <summary>Stores each test's group under its StorageKey in a JSON file; no file yet means nothing is stored.</summary>
    public class JsonFileVariantStorage : IVariantStorage
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public JsonFileVariantStorage(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public bool ValueExists(string key) => _values.ContainsKey(key);

        /// <summary>
        /// An absent key throws KeyNotFoundException, and ValueExists tells beforehand whether Load
        /// will succeed.
        /// </summary>
        public string Load(string key) => _values[key];

        public void Save(string key, string value)
        {
            _values[key] = value;
            File.WriteAllText(_path, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
