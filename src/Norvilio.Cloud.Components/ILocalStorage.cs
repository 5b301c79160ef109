/*
 * Async key-value storage for typed values.
 */
namespace Norvilio.Cloud.Components;

public interface ILocalStorage
{
    ValueTask<T?> GetAsync<T>(string key);

    ValueTask SetAsync<T>(string key, T? value);

    ValueTask DeleteAsync(string key);
}
