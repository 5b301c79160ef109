/*
 * Persists each key as a JSON file named after the key plus ".settings" in one directory, with an
 * in-memory cache in front. The lock serializes file access and cache fills, while cache hits in
 * GetAsync skip both the lock and the disk.
 */
using Norvilio.Cloud.Components.Authorization;
using System.Collections.Concurrent;

namespace Norvilio.Cloud.Components;

class FileSystemLocalStorage(string directory) : ILocalStorage
{
    readonly Lock _lock = new();
    readonly ConcurrentDictionary<string, object?> _cache = [];
    private string _directory = directory;

    public ValueTask DeleteAsync(string key)
    {
        using (_lock.EnterScope())
        {
            // Dropping the cache entry means the next GetAsync reads the disk, finds no file and
            // caches default.
            _cache.TryRemove(key, out _);
            string path = Path.Combine(_directory, key + ".settings");
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                }
            }
        }
        return ValueTask.CompletedTask;
    }

    public ValueTask<T?> GetAsync<T>(string key)
    {
        if (_cache.TryGetValue(key, out var cached))
        {
            return ValueTask.FromResult((T?)cached);
        }

        T? value = default;
        using (_lock.EnterScope())
        {
            string path = Path.Combine(_directory, key + ".settings");
            if (File.Exists(path))
            {
                try
                {
                    string json = File.ReadAllText(path, System.Text.Encoding.UTF8);
                    value = System.Text.Json.JsonSerializer.Deserialize<T>(json);
                }
                catch
                {
                    // Content that cannot be read or deserialized as T is deleted, and default is
                    // then cached for the key.
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                    }
                }
            }
            // Default is cached even when no file exists, so later reads of that key skip the disk
            // until SetAsync or DeleteAsync changes it.
            _cache.TryAdd(key, value);
        }

        return ValueTask.FromResult(value);
    }

    public ValueTask SetAsync<T>(string key, T value)
    {
        using (_lock.EnterScope())
        {
            string path = Path.Combine(_directory, key + ".settings");
            // Null removes an existing file; null with no file falls through to the else branch
            // and writes the JSON text null.
            if (value is null && File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                try
                {
                    string json = System.Text.Json.JsonSerializer.Serialize(value);
                    File.WriteAllText(path, json, System.Text.Encoding.UTF8);
                }
                catch
                {
                }
            }
        }
        // The cache is updated even if the write above failed silently, so this process sees the
        // new value while the file may still hold the old one.
        _cache.AddOrUpdate(key, value, (k, v) => value);

        return ValueTask.CompletedTask;
    }
}
