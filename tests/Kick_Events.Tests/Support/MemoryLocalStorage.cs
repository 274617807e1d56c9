/*
 * Implements both local storage interfaces over one dictionary, so tests can read and write what
 * components store without a browser. Typed writes are serialized with System.Text.Json and typed
 * reads parse that text back, while the string methods store and return text unchanged. Every
 * method finishes before it returns, so the sync interface can read .Result or drop the returned
 * ValueTask without waiting.
 */
using System.Text.Json;
using Blazored.LocalStorage;

namespace Kick_Events.Tests.Support;

/// <summary>
/// The browser's local storage, kept in memory for one test; values are stored as JSON text the
/// way the browser holds them. One instance serves both the async and the sync interface.
/// </summary>
public class MemoryLocalStorage : ILocalStorageService, ISyncLocalStorageService
{
    private readonly Dictionary<string, string> items = new();

    /// <summary>
    /// Handlers are accepted and thrown away, so no Changing or Changed event is ever raised.
    /// </summary>
    public event EventHandler<ChangingEventArgs> Changing { add { } remove { } }
    public event EventHandler<ChangedEventArgs> Changed { add { } remove { } }

    public ValueTask ClearAsync(CancellationToken cancellationToken = default) { items.Clear(); return default; }
    /// <summary>
    /// A missing key gives default(T), such as null for a class or 0 for an int, rather than an
    /// error.
    /// </summary>
    public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default) =>
        new(items.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : default);
    public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) =>
        new(items.TryGetValue(key, out var text) ? text : null);
    /// <summary>
    /// Indexes follow the dictionary's enumeration order, and an index out of range gives null.
    /// </summary>
    public ValueTask<string> KeyAsync(int index, CancellationToken cancellationToken = default) => new(items.Keys.ElementAtOrDefault(index));
    /// <summary>
    /// ToList hands back a snapshot, so later writes don't change a list a caller is already
    /// enumerating.
    /// </summary>
    public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default) => new(items.Keys.ToList());
    public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default) => new(items.ContainsKey(key));
    public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default) => new(items.Count);
    public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default) { items.Remove(key); return default; }
    public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default)
    {
        foreach (var key in keys) items.Remove(key);
        return default;
    }
    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
    {
        items[key] = JsonSerializer.Serialize(data);
        return default;
    }
    /// <summary>
    /// The text is stored as given, not JSON-encoded, so GetItemAsync will later try to parse it as
    /// JSON and fails on a plain word such as abc.
    /// </summary>
    public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default)
    {
        items[key] = data;
        return default;
    }

    public void Clear() => items.Clear();
    /// <summary>
    /// The async call has already completed, so .Result returns at once.
    /// </summary>
    public T GetItem<T>(string key) => GetItemAsync<T>(key).Result;
    public string GetItemAsString(string key) => GetItemAsStringAsync(key).Result;
    public string Key(int index) => items.Keys.ElementAtOrDefault(index);
    public IEnumerable<string> Keys() => items.Keys.ToList();
    public bool ContainKey(string key) => items.ContainsKey(key);
    public int Length() => items.Count;
    public void RemoveItem(string key) => items.Remove(key);
    /// <summary>
    /// RemoveItemsAsync has already removed every key by the time it returns, so dropping its
    /// ValueTask loses nothing.
    /// </summary>
    public void RemoveItems(IEnumerable<string> keys) => RemoveItemsAsync(keys);
    public void SetItem<T>(string key, T data) => SetItemAsync(key, data);
    public void SetItemAsString(string key, string data) => items[key] = data;
}
