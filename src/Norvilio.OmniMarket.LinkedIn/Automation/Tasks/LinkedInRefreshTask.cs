/*
 * Refreshes the stored profile of the logged-in account. It opens the profile edit page and reads
 * the own avatar image source and display name. It saves the avatar when one exists and writes
 * both values to the account record. It finishes with a screenshot.
 */
using Norvilio.Automation;
using Microsoft.EntityFrameworkCore;

namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

internal partial class LinkedInRefreshTask(AutomaBrowser browser) : LinkedInAutomaBrowserTask(browser)
{
    public override string Name => "刷新";

    protected override async Task ExecuteAsync()
    {
        await EnsureLoggedInAsync();
        await Simulator.GotoAsync("https://www.linkedin.com/profile/edit", Cancellation);

        // The photo must be present before its source and the name are read.
        await Simulator.WaitForSelectorAsync(MePhotoSelector);
        var avatar = await Simulator.GetImageSrcAsync(MePhotoSelector);
        var name = await Simulator.GetInnerTextAsync(MyNameSelector);
        if (!string.IsNullOrWhiteSpace(avatar)) await SaveAvatarAsync(avatar);
        await UpdateAccountAsync(account =>
        {
            // The avatar value is written even when blank, replacing whatever was stored before.
            account.AvatarUrl = avatar;
            account.NickName = name;
        });
        Screenshot(true);
    }
}
