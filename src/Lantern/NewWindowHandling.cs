namespace Lantern;

/// <summary>
/// 页面打开新窗口时的处理方式。
/// </summary>
public enum NewWindowHandling
{
    /// <summary>在当前窗口打开</summary>
    ReuseWindow,
    /// <summary>阻止打开</summary>
    Deny,
}
