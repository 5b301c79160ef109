/*
 * Base class for LinkedIn tasks that run in an account's browser. IsLoggedInAsync opens the home
 * or feed page and waits for either a profile element or the guest sign-in link. It then keeps the
 * account's Online or Offline status in step with what it found, saving only when the status
 * actually changes. EnsureLoggedInAsync turns a false result into an exception, and two helpers
 * click away the cookie banner and a message bubble.
 */
namespace Norvilio.OmniMarket.LinkedIn.Automation;

using System;
using System.Threading.Tasks;
using Norvilio.Automation;
using Microsoft.EntityFrameworkCore;
using Norvilio.OmniMarket.Automation;

internal abstract class LinkedInAutomaBrowserTask : AutomaBrowserTask<LinkedInAccount, LinkedInDbContext>
{
    /// <summary>
    /// Several alternative selectors are joined with commas, and a match on any of them counts as
    /// signed in.
    /// </summary>
    protected const string MePhotoSelector = "img.profile-photo-edit__preview, a[href*='/in/'] img.profile-card-profile-picture[src], #workspace a[href*='https://www.linkedin.com/in/'] svg+img[src]";
    protected const string MyNameSelector = "a[href*='/in/']>h1, #workspace a[href*='https://www.linkedin.com/in/'] p";
    protected LinkedInAutomaBrowserTask(AutomaBrowser browser) : base(browser)
    {
    }
    /// <summary>
    /// The sign-in link shown on the guest home page; finding it means the account is signed out.
    /// </summary>
    const string LoginButtonSelector = "a[data-tracking-control-name=guest_homepage-basic_nav-header-signin]";


#pragma warning disable VSTHRD200 // 使用 "Async" 后缀命名异步方法
    protected async Task EnsureLoggedInAsync()
#pragma warning restore VSTHRD200 // 使用 "Async" 后缀命名异步方法
    {
        if (!await this.IsLoggedInAsync())
        {
            throw new("账号未登录");
        }
    }

#pragma warning disable VSTHRD200 // 使用 "Async" 后缀命名异步方法
    protected Task TryCloseMessageDialogAsync()
#pragma warning restore VSTHRD200 // 使用 "Async" 后缀命名异步方法
    {
        return Simulator.ClickAsync("div[role=dialog][data-view-name=message-overlay-conversation-bubble-item] button:has(>svg[data-test-icon=close-small])", Cancellation);
    }

    protected async Task<bool> IsLoggedInAsync()
    {
        // 跳转到 首页 以便检查是否已登录
        await Simulator.EnsureUrlAsync(["https://www.linkedin.com", "https://www.linkedin.com/feed"], Cancellation);
        // MePhotoSelector 登录
        // a[data-tracking-control-name=guest_homepage-basic_nav-header-signin] 未登录
        var index = await Simulator.WaitForSelectorAsync([MePhotoSelector, LoginButtonSelector], Cancellation);

        // The cookie banner is clicked in both outcomes, before any status update.
        await TryAllowCookieAsync();
        if (index == 0)
        {
            // 确保标记为在线状态
            if (this.Account.Status != AutomaAccountStatus.Online)
            {
                _ = await UpdateAccountAsync(account => account.Status = AutomaAccountStatus.Online);
            }
            return true;
        }
        else
        {
            // Only an Online account is moved to Offline; any other status is left unchanged.
            if (this.Account.Status == AutomaAccountStatus.Online)
            {
                _ = await UpdateAccountAsync(account => account.Status = AutomaAccountStatus.Offline);
            }
            return false;
        }
    }
    protected async Task TryAllowCookieAsync()
    {

        // A default token is passed, so this click ignores the task's cancellation.
        await Simulator.ClickAsync("#artdeco-global-alert-container button[data-test-global-alert-action='0']", default);
    }
}
