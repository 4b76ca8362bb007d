// Replacement for Cheesebaron.MvxPlugins.Settings: the app's settings, kept as a JSON file of texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Cheesebaron.MvxPlugins.Settings
{
    public interface ISettings
    {
        T GetValue<T>(string key, T defaultValue = default, bool roaming = false);
        bool AddOrUpdateValue<T>(string key, T value = default, bool roaming = false);
        bool DeleteValue(string key, bool roaming = false);
    }

    /// <summary>
    /// Each value is stored as invariant text and read back as the type asked for, enums by name.
    /// </summary>
    public class FileSettings : ISettings
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public FileSettings(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public T GetValue<T>(string key, T defaultValue = default, bool roaming = false)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var text))
                    return defaultValue;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)(type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value = default, bool roaming = false)
        {
            lock (_values)
            {
                _values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                Save();
            }
            return true;
        }

        public bool DeleteValue(string key, bool roaming = false)
        {
            lock (_values)
            {
                var removed = _values.Remove(key);
                Save();
                return removed;
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, JsonSerializer.Serialize(_values));
        }
    }
}
