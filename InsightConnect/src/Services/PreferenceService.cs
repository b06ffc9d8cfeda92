/*
 * Exposes the static MAUI Preferences store as an instance implementing IPreferenceService, with
 * every member passing its arguments straight through. A null sharedName targets the default
 * store, and any other value targets a separate named store.
 */
using InsightConnect.Interfaces.Services;

namespace InsightConnect.Services
{
    internal class PreferenceService : IPreferenceService
    {
        /// <summary>
        /// Removes every key in the chosen store, not just the keys this service wrote.
        /// </summary>
        public void Clear(string sharedName = null)
            => Preferences.Clear(sharedName);

        public bool ContainsKey(string key, string sharedName = null)
            => Preferences.ContainsKey(key, sharedName);

        /// <summary>
        /// The compiler picks the Get overload from the type of defaultValue, so Get("x", 0) reads
        /// an int while Get("x", 0L) reads a long. The default is returned when the key is absent.
        /// </summary>
        public bool Get(string key, bool defaultValue, string sharedName = null)
            => Preferences.Get(key, defaultValue, sharedName);

        public string Get(string key, string defaultValue, string sharedName = null)
            => Preferences.Get(key, defaultValue, sharedName);

        public int Get(string key, int defaultValue, string sharedName = null)
            => Preferences.Get(key, defaultValue, sharedName);

        public long Get(string key, long defaultValue, string sharedName = null) 
            => Preferences.Get(key, defaultValue, sharedName);

        public float Get(string key, float defaultValue, string sharedName = null) 
            => Preferences.Get(key, defaultValue, sharedName);

        public double Get(string key, double defaultValue, string sharedName = null)
            => Preferences.Get(key, defaultValue, sharedName);

        /// <summary>
        /// Deletes only this key from the chosen store, and other keys stay untouched.
        /// </summary>
        public void Remove(string key, string sharedName = null)
            => Preferences.Remove(key, sharedName);

        /// <summary>
        /// The Set overload also follows the value's type, so a value written with one overload
        /// should be read back with the Get of the same type.
        /// </summary>
        public void Set(string key, bool value, string sharedName = null)
            => Preferences.Set(key, value, sharedName);

        public void Set(string key, string value, string sharedName = null)
            => Preferences.Set(key, value, sharedName);

        public void Set(string key, int value, string sharedName = null)
            => Preferences.Set(key, value, sharedName);

        public void Set(string key, long value, string sharedName = null)
            => Preferences.Set(key, value, sharedName);

        public void Set(string key, float value, string sharedName = null)
            => Preferences.Set(key, value, sharedName);

        public void Set(string key, double value, string sharedName = null)
            => Preferences.Set(key, value, sharedName);
    }
}
