/*
 * Carries the settings for one browser window as plain mutable properties: size and its limits,
 * title and icon, WebView2 user data and privacy choices, and a set of feature switches. Size
 * defaults to 1024 by 768, and the minimum size stays 0 unless set. Most feature switches default
 * to on. Private mode, exclusive folder access, disabled web security, file access, disabled GPU,
 * the navigation bar and password autosave default to off.
 */
namespace Lantern;

public class BrowserWindowOptions
{
    public string? Title { get; set; }

    /// <summary>图标文件路径</summary>
    public string? Icon { get; set; }

    public double Width { get; set; } = 1024;

    public double Height { get; set; } = 768;

    public double MinWidth { get; set; }

    public double MinHeight { get; set; }

    public bool IsResizable { get; set; } = true;

    /// <summary>WebView2 用户数据目录，为空时用 WebView2 的默认目录</summary>
    public string? UserDataFolder { get; set; }

    public bool IsExclusiveUserDataFolderAccess { get; set; }

    public bool IsInPrivateMode { get; set; }

    public bool IsWebSecurityDisabled { get; set; }

    public bool IsFileAccessEnabled { get; set; }

    /// <summary>页面的 file:// 请求只读取此目录内的文件，为空时不读取本地文件（Lantern.Blazor 窗口）</summary>
    public string? LocalFileFolder { get; set; }

    public bool IsGpuDisabled { get; set; }

    /// <summary>窗口不画导航栏</summary>
    public bool IsNavBarEnabled { get; set; }

    public bool IsDefaultAcceleratorKeysEnabled { get; set; } = true;

    public bool IsDefaultContextMenusEnabled { get; set; } = true;

    public bool IsDevToolsEnabled { get; set; } = true;

    public bool IsStatusBarEnabled { get; set; } = true;

    public bool IsBuiltInErrorPageEnabled { get; set; } = true;

    public bool IsHostObjectsAllowed { get; set; } = true;

    public bool IsZoomControlEnabled { get; set; } = true;

    public bool IsPasswordAutosaveEnabled { get; set; }

    public bool IsGeneralAutofillEnabled { get; set; } = true;

    public bool IsWebMessageEnabled { get; set; } = true;

    public bool IsScriptEnabled { get; set; } = true;
}
