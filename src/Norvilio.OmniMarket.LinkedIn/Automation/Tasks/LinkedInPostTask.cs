/*
 * Publishes a feed post with optional attachments and text. It opens the share box and, if there
 * are files, adds them one at a time through the media editor and confirms them. Any text is
 * inserted into the editor, then the post button is clicked. Afterwards it polls until the dialog
 * closes or shows its success icon.
 */
using Norvilio.Automation;

namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

internal partial class LinkedInPostTask(AutomaBrowser browser) : LinkedInAutomaBrowserTask(browser)
{
    public override string Name => "发布动态";

    [TaskArgument("文本", false)]
    public required string Text { get; set; }

    [TaskArgument("附件", false)]
    public required IReadOnlyList<string> Attachments { get; set; }

    protected override async Task ExecuteAsync()
    {
        await EnsureLoggedInAsync();
        await Simulator.EnsureUrlAsync("https://www.linkedin.com/feed", Cancellation);
        // A short pause before clicking the share box entry.
        await Task.Delay(500, Cancellation);
        await Simulator.WaitForSelectorAndClickAsync("div.share-box-feed-entry__top-bar button", Cancellation);
        await TryAllowCookieAsync();

        // A null or empty attachment list skips the whole media step.
        if (Attachments != null && Attachments.Count > 0)
        {
            // From here on, clicks on this page have their default action cancelled and stop
            // propagating at the document; the files are then supplied through
            // SimulateSetInputFileAsync on the input.
            await BlockClickEventAsync();

            await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] div.artdeco-carousel__content button:has(svg[data-test-icon=image-medium])", Cancellation);
            await Simulator.WaitForSelectorAsync("#media-editor-file-selector__file-input", Cancellation);

            // After each file except the last, the add button is clicked and the file input
            // awaited again; for example, 3 files lead to two add clicks.
            for(int i = 0; i < Attachments.Count; i++)
            {
                var attchment = Attachments[i];
                await Task.Delay(500, Cancellation);
                await Simulator.SimulateSetInputFileAsync("#media-editor-file-selector__file-input", attchment, Cancellation);
                await Task.Delay(500, Cancellation);
                if (i < Attachments.Count - 1)
                {
                    await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] button:has(svg[data-test-icon=add-medium])", Cancellation);
                    await Simulator.WaitForSelectorAsync("#media-editor-file-selector__file-input", Cancellation);
                }
            }

            // Confirms the media editor so the dialog returns to the post composer.
            await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] .share-box-footer__main-actions button.artdeco-button--primary", Cancellation);
            await Task.Delay(500, Cancellation);
        }

        // Blank text is skipped, so a post with only attachments is allowed.
        if (!string.IsNullOrWhiteSpace(Text))
        {
            await Simulator.WaitForSelectorAsync("div[role=dialog] div.editor-content", Cancellation);
            await Task.Delay(500, Cancellation);
            await Simulator.SimulateInsertTextAsync("div[role=dialog] div.editor-content", Text, Cancellation);
            await Task.Delay(500, Cancellation);
        }
        await Simulator.WaitForSelectorAndClickAsync("div[role=dialog] .share-creation-state__footer button.artdeco-button--primary", Cancellation);

        // Up to 100 checks 400 ms apart, roughly 40 seconds of waiting, before giving up.
        for (int i = 0; i < 100; i++)
        {
            // A closed dialog or a visible success icon both count as a finished post.
            if (!await Simulator.IsVisibleAsync("div[role=dialog]")) return;
            if (await Simulator.IsVisibleAsync("div[role=dialog] .sharing-nba-framework__success-icon")) return;
            await Task.Delay(400, Cancellation);
        }
        throw new TimeoutException("发布动态超时");
    }

    /// <summary>
    /// The listener is added in the bubbling phase on the document and lasts until the page is
    /// reloaded or left.
    /// </summary>
    private async Task BlockClickEventAsync()
    {
        await Simulator.EvaluateAsync(
@"document.addEventListener('click', function(event) {
    event.stopPropagation();
    event.preventDefault();
}, false);");
    }
}
