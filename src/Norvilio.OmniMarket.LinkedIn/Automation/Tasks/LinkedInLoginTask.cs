/*
 * Signs the browser into LinkedIn through Google. If the session is already logged in, it stops
 * early. Otherwise it opens the login page and first tries the one-tap "continue as" prompt. If
 * that prompt does not appear, it clicks the Google sign-in button and enters the stored
 * credentials. Every path ends with a login check.
 */
using Norvilio.Automation;
using Lantern;
using Lantern.AsService;
namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

internal partial class LinkedInLoginTask(AutomaBrowser browser) : LinkedInAutomaBrowserTask(browser)
{
    public override string Name => "登录";
    protected override async Task ExecuteAsync()
    {
        // Both credentials are required even when the session turns out to be logged in already.
        if (string.IsNullOrWhiteSpace(Account.UserName) || string.IsNullOrWhiteSpace(Account.Password)) throw new Exception("缺少Google账号密码");
        if (await IsLoggedInAsync()) return;


        await Simulator.EnsureUrlAsync("https://www.linkedin.com/login");
        // Success here skips the Google form entirely.
        if (await TryAutoLoginAsync()) return;
        await EnsureSelectorAndSimulateClickAsync(".alternate-signin__btn--google");
        await LoginGoogleAccountAsync(Account.UserName, Account.Password);
        // 回到领英后确认已登录，并记下账号的登录状态
        await EnsureLoggedInAsync();
    }

    /// <summary>
    /// The prompt gets 5 seconds; a timeout means false, while cancellation is rethrown so it is
    /// not mistaken for a missing prompt.
    /// </summary>
    private async Task<bool> TryAutoLoginAsync()
    {
        try
        {
            await Simulator.WaitForFrameSelectorAsync("#credential_picker_container iframe", "#continue-as", new WaitForSelectorOptions { Timeout = TimeSpan.FromSeconds(5), CancellationToken = Cancellation });
        }
        catch (OperationCanceledException) { throw; }
        catch (TimeoutException) { return false; }
        await Simulator.SimulateFrameClickAsync("#credential_picker_container iframe", "#continue-as", Cancellation);
        // 选择账号后页面跳转，等到已登录的页面出现再确认并记下登录状态
        await Simulator.WaitForSelectorAsync(MePhotoSelector, Cancellation);
        return await IsLoggedInAsync();
    }
}
