/*
 * A key-value settings store shaped like Android's SharedPreferences, with one shared instance,
 * typed getters that take defaults, and an editor whose Put and Remove calls chain.
 */
namespace GaldaLin.TouchApp.Viewer.Android;

// Kept in memory; edits are written at once, so Commit has nothing to do.
public class PersistentLayer : ConcurrentDictionary<string, object>
{
    public static PersistentLayer Instance { get; } = new();

    /// <summary>
    /// A key holding another type throws InvalidCastException instead of giving the default, for
    /// example GetDateTime on a key set by PutString. A string stored as null gives null, not the
    /// default.
    /// </summary>
    private T Get<T>(string key, T defValue) => TryGetValue(key, out var v) ? (T)v : defValue;
    public bool GetBool(string key, bool defValue) => Get(key, defValue);
    public string GetString(string key, string defValue) => Get(key, defValue);
    public DateTime GetDateTime(string key, DateTime defValue) => Get(key, defValue);
    public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get(key, defValues);
    public PersistentLayer Edit() => this;
    public PersistentLayer RemoveKey(string key) => With(TryRemove(key, out _));
    public PersistentLayer PutString(string key, string value) => With(this[key] = value);
    public PersistentLayer PutStringSet(string key, ICollection<string> values) => With(this[key] = values);
    public PersistentLayer PutDateTime(string key, DateTime value) => With(this[key] = value);
    public bool Commit() => true;
    /// <summary>
    /// Discards its argument, so each Put can assign inside an expression and still return this for
    /// chaining.
    /// </summary>
    private PersistentLayer With(object _) => this;
}
