/*
 * Provides a static helper that splits the query part of a URL into a key-value map with
 * case-insensitive keys.
 */
namespace Norvilio.Automation;

public static class WebUtils
{
    /// <summary>
    /// 解析地址的查询参数，值保持转义（由调用者解码）；重复的参数取第一个。
    /// </summary>
    public static IDictionary<string, string> ParseQueryString(string url)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var start = url.IndexOf('?');
        if (start < 0)
        {
            return result;
        }
        var end = url.IndexOf('#', start);
        // The query runs from after the first '?' to the first '#' after it; for "a?x=1&y=2#top"
        // the query is "x=1&y=2".
        var query = end < 0 ? url[(start + 1)..] : url[(start + 1)..end];
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var index = pair.IndexOf('=');
            var key = Uri.UnescapeDataString(index < 0 ? pair : pair[..index]);
            // A pair without '=' such as "flag" maps to an empty value. Keys go through
            // Uri.UnescapeDataString, while in values only '+' is turned into a space.
            result.TryAdd(key, index < 0 ? string.Empty : pair[(index + 1)..].Replace('+', ' '));
        }
        return result;
    }
}
