/*
 * Updates the profile photo and background image on the edit page. The avatar step runs first,
 * then the cover step. Each step returns early when it has no source and otherwise clicks through
 * its upload dialog. Each waits for that dialog to detach, so the next step starts with no dialog
 * open.
 */
using Norvilio.Automation;
using Lantern.AsService;

namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

internal partial class LinkedInSetAvatarTask(AutomaBrowser browser) : LinkedInAutomaBrowserTask(browser)
{
    public override string Name => "设置头像";

    [TaskArgument("随机上传头像", false)]
    public required bool RandomAvatar { get; set; }

    [TaskArgument("指定头像", false)]
    public required string AvatarPath { get; set; }

    [TaskArgument("指定背景图", false)]
    public required string CoverPath { get; set; }


    protected override async Task ExecuteAsync()
    {
        await EnsureLoggedInAsync();
        await Simulator.GotoAsync("https://www.linkedin.com/profile/edit", Cancellation);
        await SetAvatarAsync();
        await SetCoverAsync();
    }

    private async Task SetAvatarAsync()
    {
        // Nothing happens when random upload is off and no path is given; random upload takes
        // precedence over AvatarPath.
        if (!RandomAvatar && string.IsNullOrWhiteSpace(AvatarPath)) return;

        string filename;
        // The download is given the default token, so task cancellation does not stop it.
        if (RandomAvatar) filename = await CloudService.DownloadRandomAvatarAsync(default);
        else filename = AvatarPath;

        await Simulator.WaitForSelectorAndClickAsync("button.profile-photo-edit__edit-btn", Cancellation);
        await Task.Delay(500, Cancellation);
        await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] button:has(>svg[data-test-icon=camera-medium])", Cancellation);
        await Task.Delay(500, Cancellation);
        await Simulator.WaitForSelectorAsync("div[role=dialog] input[type=file]", Cancellation);
        await Task.Delay(500, Cancellation);
        await Simulator.SimulateSetInputFileAsync("div[role=dialog] input[type=file]", filename, Cancellation);
        await Task.Delay(500, Cancellation);
        await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] button.profile-photo-cropper__apply-action", Cancellation);
        // Waits for the cropper dialog to be removed before the cover step looks for its own
        // dialog.
        await Simulator.WaitForSelectorAsync("div[role=dialog]", new WaitForSelectorOptions { CancellationToken = Cancellation ,Detach = true});
    }

    private async Task SetCoverAsync()
    {
        if (string.IsNullOrWhiteSpace(CoverPath)) return;

        // The background camera button is accepted with either the medium or the small icon as a
        // direct child.
        await Simulator.WaitForSelectorAndClickAsync("button:has(>svg[data-test-icon=camera-medium],>svg[data-test-icon=camera-small])", Cancellation);
        await Task.Delay(500, Cancellation);
        await Simulator.SimulateSetInputFileAsync("div[role=dialog] input[type=file]", CoverPath, Cancellation);
        await Task.Delay(500, Cancellation);
        // Waits for either the dialog's confirm button or an error toast; a result of 1 is taken
        // as the toast (the second selector), and its text becomes the exception message.
        if (await Simulator.WaitForSelectorAsync(["div[role=dialog] button.artdeco-button--primary", ".artdeco-toast-item__content:has(>li-icon[type=error-pebble-icon])>p"], Cancellation) == 1)
        {
            throw new Exception(await Simulator.GetInnerTextAsync(".artdeco-toast-item__content:has(>li-icon[type=error-pebble-icon])>p"));
        }
        await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] button.artdeco-button--primary", Cancellation);

        await Task.Delay(500, Cancellation);
        // The task ends only after the background dialog has detached.
        await Simulator.WaitForSelectorAsync("div[role=dialog]", new WaitForSelectorOptions { CancellationToken = Cancellation, Detach = true });
    }
}
