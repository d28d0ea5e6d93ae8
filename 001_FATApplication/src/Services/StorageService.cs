/*
 * In-memory IStorageService, safe to use from several threads.
 */
using System.Collections.Concurrent;

namespace FAT.Application.Services
{
    /// <summary>
    /// Keeps any object under a string key, and setting a key that is already present replaces its
    /// value.
    /// </summary>
    public class StorageService : IStorageService
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public void SetValue(string key, object value)
        {
            _values[key] = value;
        }

        public T GetValue<T>(string key)
        {
            object value;
            // A missing key or a stored null gives default(T), e.g. 0 for int; a stored value of
            // another type throws InvalidCastException at the cast.
            if (!_values.TryGetValue(key, out value) || value == null)
                return default(T);
            return (T)value;
        }
    }
}
