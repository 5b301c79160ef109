/*
 * Action handler that hands a URL to the operating system shell so the default browser opens it.
 */
using System.Diagnostics;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Actions;

/// <summary>
/// 用系统默认浏览器打开地址。
/// </summary>
/// <param name="Url">地址</param>
/// <param name="Referer">来源页面，系统浏览器不使用</param>
public sealed record ShellOpenCommand(string Url, string? Referer = null)
{
    [ActionHandler]
    public static void Handle(ShellOpenCommand command)
    {
        // Blank or whitespace URLs are ignored.
        if (string.IsNullOrWhiteSpace(command.Url)) return;
        // UseShellExecute lets the OS pick the handler; the returned process handle, if any, is
        // disposed at once and not waited on.
        Process.Start(new ProcessStartInfo(command.Url) { UseShellExecute = true })?.Dispose();
    }
}
