namespace Norvilio.OmniMarket;

/// <summary>
/// 应用配置，读自 appsettings.json。
/// </summary>
public class NorvilioUIOptions
{
    public string? Title { get; set; }

    public string Icon { get; set; } = string.Empty;

    public bool Debug { get; set; }

    public string? ConnectServer { get; set; }

    public string? FaceRecognionServer { get; set; }

    public Version Version { get; set; } = new(1, 0);

    public string? UserDataFolder { get; set; }
}
