using Lantern;

namespace Norvilio.OmniMarket.Components;

/// <summary>
/// <see cref="FilePicker"/> 可选的文件类型。
/// </summary>
public enum FilePickerFilter
{
    All,
    ImageAndVideo,
}

internal static class FilePickerFilterExtensions
{
    public static IList<FileDialogFileType> ToFileTypes(this FilePickerFilter filter) => filter switch
    {
        FilePickerFilter.ImageAndVideo =>
        [
            new FileDialogFileType("图片/视频", "*.jpg", "*.jpeg", "*.png", "*.gif", "*.webp", "*.mp4", "*.mov", "*.avi", "*.mkv", "*.webm"),
        ],
        _ => [],
    };
}
