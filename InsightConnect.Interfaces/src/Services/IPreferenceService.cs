/*
 * Values are kept under string keys, with one Get and Set pair for each value type. The default
 * passed to Get is the fallback for a missing key. Every member also takes an optional sharedName
 * to pick the store.
 */
namespace InsightConnect.Interfaces.Services;

/// <summary>
/// Typed key-value preferences; a null sharedName targets the default store.
/// </summary>
public interface IPreferenceService
{
    void Clear(string sharedName = null);

    bool ContainsKey(string key, string sharedName = null);

    bool Get(string key, bool defaultValue, string sharedName = null);

    string Get(string key, string defaultValue, string sharedName = null);

    /// <summary>
    /// The type of the default argument chooses the overload. Get(key, 1) reads an int, but a long
    /// or float key needs 1L or 1f, and a double key needs 1.0.
    /// </summary>
    int Get(string key, int defaultValue, string sharedName = null);

    long Get(string key, long defaultValue, string sharedName = null);

    float Get(string key, float defaultValue, string sharedName = null);

    double Get(string key, double defaultValue, string sharedName = null);

    void Remove(string key, string sharedName = null);

    void Set(string key, bool value, string sharedName = null);

    void Set(string key, string value, string sharedName = null);

    void Set(string key, int value, string sharedName = null);

    void Set(string key, long value, string sharedName = null);

    void Set(string key, float value, string sharedName = null);

    void Set(string key, double value, string sharedName = null);
}
