/*
 * Creates a new LinkedIn account from pasted cookies and gives its browser those cookies, and
 * parses the pasted text into cookies. Handle builds an Idle account with a fresh Guid id and
 * equal created and updated times in Unix milliseconds. It asks the browser service to create that
 * account's browser, then looks the browser up by the same id to set the cookies, so creation must
 * come first. ParseCookies reads either a JSON array or a header-style string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

/// <summary>
/// 以粘贴的 Cookie 新建一个账号，其浏览器带上这些 Cookie。
/// </summary>
class AccountImportCookieCommand
{
    public int GroupId { get; set; }

    public int ProxyId { get; set; }

    public string? Alias { get; set; }

    public required IReadOnlyList<AutomaCookie> Cookies { get; set; }

    [ActionHandler]
    public static async Task Handle(AccountImportCookieCommand action, LinkedInAutomaBrowserService browserService)
    {
        // One timestamp is used for both WhenCreated and WhenUpdated, so the two fields match
        // exactly.
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var account = new LinkedInAccount
        {
            Id = Guid.NewGuid().ToString(),
            Alias = action.Alias,
            GroupId = action.GroupId,
            ProxyId = action.ProxyId,
            Status = AutomaAccountStatus.Idle,
            WhenCreated = now,
            WhenUpdated = now
        };
        await browserService.CreateBrowserAsync([account]);
        // FindBrowser looks up by the new id, so it relies on CreateBrowserAsync having finished.
        await browserService.FindBrowser(account.Id).SetCookiesAsync(action.Cookies);
    }

    /// <summary>
    /// 读取浏览器扩展导出的 JSON 数组（name、value、domain、path、expirationDate、httpOnly、secure），
    /// 或请求头形式的“name=value; name2=value2”（领英域名）；不是 Cookie 时返回空列表。
    /// </summary>
    public static List<AutomaCookie> ParseCookies(string? text)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text)) return [];
        // A leading '[' selects JSON parsing; any other text is treated as a header string.
        if (text.StartsWith('['))
        {
            try
            {
                return JsonSerializer.Deserialize<List<ExportedCookie>>(text, new JsonSerializerOptions(JsonSerializerDefaults.Web))!
                    .Where(x => !string.IsNullOrEmpty(x.Name))
                    .Select(x => new AutomaCookie { Name = x.Name!, Value = x.Value ?? "", Domain = x.Domain ?? ".www.linkedin.com", Path = x.Path ?? "/", Expires = x.ExpirationDate ?? -1, HttpOnly = x.HttpOnly, Secure = x.Secure })
                    .ToList();
            }
            catch (JsonException)
            {
                // Malformed JSON yields an empty list rather than falling back to header parsing.
                return [];
            }
        }
        // Each part is split at its first '=' only, so "a=b=c" gives name "a" and value "b=c";
        // parts without '=' or with a blank name are dropped.
        return text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.Split('=', 2))
            .Where(x => x.Length == 2 && x[0].Trim().Length > 0)
            .Select(x => new AutomaCookie { Name = x[0].Trim(), Value = x[1].Trim(), Domain = ".www.linkedin.com", Path = "/", Secure = true })
            .ToList();
    }

    private sealed class ExportedCookie
    {
        public string? Name { get; set; }

        public string? Value { get; set; }

        public string? Domain { get; set; }

        public string? Path { get; set; }

        /// <summary>
        /// Lets an expiry that was exported as a quoted number still parse.
        /// </summary>
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
        public double? ExpirationDate { get; set; }

        public bool HttpOnly { get; set; }

        public bool Secure { get; set; }
    }
}
