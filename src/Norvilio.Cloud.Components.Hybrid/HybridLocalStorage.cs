/*
 * Stores values in the browser localStorage of the main window's WebView by running scripts, with
 * an in-memory cache of decoded values. Keys and stored JSON text pass through
 * JsonSerializer.Serialize to become JavaScript string literals, and reads undo that in two
 * decoding steps.
 */
using Avalonia.Threading;
using Norvilio.Cloud.Components.Authorization;
using Lantern;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Norvilio.Cloud.Components;

class HybridLocalStorage(ILanternApp app) : ILocalStorage
{
    readonly ILanternApp _app = app;
    readonly ConcurrentDictionary<string, object?> _cache = [];

    public async ValueTask DeleteAsync(string key)
    {
        _cache.TryRemove(key, out _);
        try
        {
            await _app.MainWindow.WebView.ExecuteScriptAsync($"localStorage.removeItem({JsonSerializer.Serialize(key)})");
        }
        catch
        {
        }
    }

    public async ValueTask<T?> GetAsync<T>(string key)
    {
        if (_cache.TryGetValue(key, out var cached))
        {
            return cached is null ? default : (T?)cached;
        }

        try
        {
            string json = await _app.MainWindow.WebView.ExecuteScriptAsync($"localStorage.getItem({JsonSerializer.Serialize(key)})");
            // A missing item makes getItem return null, which either comes back blank or decodes
            // to a null string below; both cases cache null so the WebView is not asked again.
            if (string.IsNullOrWhiteSpace(json))
            {
                _cache.TryAdd(key, null);
                return default;
            }
            // The first decode yields the stored text and the second yields T; for the value 5,
            // setItem received "5", the script result is "\"5\"", and decoding gives "5" and then
            // 5.
            json = JsonSerializer.Deserialize<string>(json);
            if (string.IsNullOrWhiteSpace(json))
            {
                _cache.TryAdd(key, null);
                return default;
            }
            var value = JsonSerializer.Deserialize<T>(json);
            _cache.TryAdd(key, value);
            return value;
        }
        catch
        {
            // Failures are not cached, so the next call queries the WebView again.
            return default;
        }
    }

    public async ValueTask SetAsync<T>(string key, T value)
    {
        try
        {
            string json = JsonSerializer.Serialize(value);
            // The script runs directly on the UI thread, otherwise through the dispatcher,
            // awaiting its completion either way.
            if (Dispatcher.UIThread.CheckAccess())
            {
                await _app.MainWindow.WebView.ExecuteScriptAsync($"localStorage.setItem({JsonSerializer.Serialize(key)},{JsonSerializer.Serialize(json)})");
            }
            else
            {
                await Dispatcher.UIThread.InvokeAsync(() => _app.MainWindow.WebView.ExecuteScriptAsync($"localStorage.setItem({JsonSerializer.Serialize(key)},{JsonSerializer.Serialize(json)})"));
            }
            // The cache changes only after the script succeeded; on any failure the error is
            // swallowed and the cache keeps its previous entry.
            _cache.AddOrUpdate(key, value, (k, v) => value);
        }
        catch
        {
        }
    }
}
