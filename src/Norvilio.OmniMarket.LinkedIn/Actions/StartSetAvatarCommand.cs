/*
 * Builds one avatar-and-cover task per given account and hands it to the task manager, passing the
 * avatar path, cover path and random-avatar flag through unchanged.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

class StartSetAvatarCommand(params IReadOnlyList<LinkedInAccount> accounts)
{
    public IReadOnlyList<LinkedInAccount> Accounts { get; } = accounts;

    /// <summary>
    /// 头像文件路径，为空则不修改。
    /// </summary>
    public string? AvatarFilePath { get; set; }

    /// <summary>
    /// 背景文件路径，为空则不修改。
    /// </summary>
    public string? CoverFilePath { get; set; }

    /// <summary>
    /// Copied to each task alongside AvatarFilePath; how the two interact is decided by the task,
    /// not here.
    /// </summary>
    public bool RandomAvatar { get; set; }

    [ActionHandler]
    public static void Handle(StartSetAvatarCommand action, LinkedInAutomaBrowserService browserService, LinkedInAutomaTaskManager taskManager)
    {
        foreach (var account in action.Accounts)
        {
            // Each account is resolved to its browser by id before its task is built.
            var browser = browserService.FindBrowser(account.Id);
            taskManager.Execute(new LinkedInSetAvatarTask(browser)
            {
                AvatarPath = action.AvatarFilePath,
                RandomAvatar = action.RandomAvatar,
                CoverPath = action.CoverFilePath
            });
        }
    }
}
