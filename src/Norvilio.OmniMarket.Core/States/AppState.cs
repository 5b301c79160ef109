using Norvilio.Automation;

namespace Norvilio.OmniMarket.States;

/// <summary>
/// 应用状态（设置与代理列表），保存在 ILocalStorage 的 "app" 键下。
/// </summary>
public class AppState
{
    public AppSettings Settings { get; set; } = new();

    public List<AutomaProxyInfo> Proxies { get; set; } = [];
}

public class AppSettings
{
    /// <summary>
    /// 网页像素到窗口像素的缩放比例。
    /// </summary>
    public double ZoomFactor { get; set; } = 1;
}
