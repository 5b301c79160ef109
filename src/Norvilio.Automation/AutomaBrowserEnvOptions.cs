/*
 * Immutable, init-only settings for account browsers. The defaults are about:blank, en-US and a
 * 1280 by 800 window, and NewWindowHandling starts as ReuseWindow, its first member.
 */
using Lantern;

namespace Norvilio.Automation;

/// <summary>
/// 模块账号浏览器的环境：每个账号在 <see cref="UserDataPath"/> 下有自己的浏览器目录。
/// </summary>
public record AutomaBrowserEnvOptions
{
    public string UserDataPath { get; init; } = string.Empty;

    public string StartUrl { get; init; } = "about:blank";

    public string DefaultLanguage { get; init; } = "en-US";

    public int Width { get; init; } = 1280;

    public int Height { get; init; } = 800;

    public string? IconPath { get; init; }

    public NewWindowHandling NewWindowHandling { get; init; }
}
