/*
 * Base class for LinkedIn tasks that run without a browser but borrow the cookies of an account's
 * browser. The browser is looked up by account id through LinkedInAutomaBrowserService. Both
 * helpers throw a general exception when no usable cookies are present.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.Automation;
using Microsoft.Extensions.DependencyInjection;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal abstract class LinkedInAutomaTask : AutomaTask<LinkedInAccount, LinkedInDbContext>
{
    /// <summary>
    /// 通过账号Id 获取 Linkedin Cookie
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    protected string GetCookieString(string accountId)
    {
        // A cookie string that is empty or only whitespace counts as invalid.
        var cookie = this.Services.GetRequiredService<LinkedInAutomaBrowserService>().FindBrowser(accountId).GetCookieString();
        if (string.IsNullOrWhiteSpace(cookie))
        {
            throw new("账号Cookie无效");
        }
        return cookie;
    }
    /// <summary>
    /// 通过账号Id 获取 Linkedin Cookie
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    protected IReadOnlyList<AutomaCookie> GetCookies(string accountId)
    {
        var cookies = this.Services.GetRequiredService<LinkedInAutomaBrowserService>()
            .FindBrowser(accountId).Cookies;
        // A null list and an empty list raise the same exception.
        if (cookies==null ||cookies.Count== 0)
        {
            throw new("账号Cookie无效");
        }
        return cookies;
    }
}
