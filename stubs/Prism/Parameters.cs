// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    /// <summary>Ordered key/value list shared by NavigationParameters and DialogParameters (a key may repeat).</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public int Count => _entries.Count;

        /// <summary>
        /// A repeated key is listed once here, but Prism's Keys yields it once per entry.
        /// </summary>
        public IEnumerable<string> Keys => _entries.Select(e => e.Key).Distinct().ToList();

        public void Add(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <summary>The first value under <paramref name="key"/>, converted to T; default(T) when the key is missing.</summary>
        public T GetValue<T>(string key)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key) continue;
                if (TryConvert(entry.Value, out T value)) return value;
                throw new InvalidCastException($"Parameter '{key}' holds a {entry.Value?.GetType().Name ?? "null"} that cannot be converted to {typeof(T).Name}.");
            }
            return default;
        }

        public IEnumerable<T> GetValues<T>(string key)
        {
            var values = new List<T>();
            foreach (var entry in _entries)
                if (entry.Key == key && TryConvert(entry.Value, out T value)) values.Add(value);
            return values;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static bool TryConvert<T>(object stored, out T value)
        {
            value = default;
            if (stored is T typed)
            {
                value = typed;
                return true;
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // A null stored under a non-nullable value type fails here, so GetValue throws,
            // whereas Prism's GetValue returns default(T) for it.
            if (stored == null) return !typeof(T).IsValueType || target != typeof(T);
            try
            {
                object converted;
                if (target.IsEnum)
                    converted = stored is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, stored);
                else if (stored is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    converted = Convert.ChangeType(stored, target, CultureInfo.InvariantCulture);
                else
                {
                    var converter = TypeDescriptor.GetConverter(target);
                    if (!converter.CanConvertFrom(stored.GetType())) return false;
                    converted = converter.ConvertFrom(null, CultureInfo.InvariantCulture, stored);
                }
                value = (T)converted;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
