/*
 * Renders a dialog for setting avatar and cover images on a chosen set of LinkedIn accounts and
 * turns the choice into a command. The account picker reports the selection through SelectChanged
 * into Selects, while the two file-pick handlers validate a picked image and store both its path
 * and a data URL for the preview. Rendering reads the same fields, so the preview and the
 * selected-count label follow every change. Submit reads the selection, the paths and the Random
 * switch, dispatches one StartSetAvatarCommand and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.Google.Components;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Lantern;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SourceGeneration.Blazor;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

public class SetAvatarDialog : StateComponentBase
{
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private ILanternApp App { get; set; }
    [Inject] private LinkedInState State { get; set; }
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// The accounts chosen in the picker. SelectChanged replaces it as a whole, the footer shows
    /// its Count, and Submit copies its members into the command.
    /// </summary>
    private HashSet<LinkedInAccount> Selects = new();

    /// <summary>
    /// The callback is created with this as receiver, so the dialog rerenders after each change and
    /// the "selected" count stays current.
    /// </summary>
    private void SelectChanged(HashSet<LinkedInAccount> selects)
    {
        Selects = selects;
    }

    /// <summary>
    /// The URL fields are data URLs used only for the previews. The path fields are what Submit
    /// sends. A pick that fails a check clears its path and leaves the URL null.
    /// </summary>
    public string AvatarUrl;
    public string CoverUrl;
    public string AvatarFilePath;
    public string CoverFilePath;
    /// <summary>
    /// Bound to the switch. When true, the avatar link is disabled, its preview is replaced by the
    /// placeholder, and Submit sends an empty avatar path with RandomAvatar set.
    /// </summary>
    public bool Random;

    /// <summary>
    /// Equals 20,971,520 bytes. The size checks use a strict greater-than, so a file of exactly
    /// this size is accepted.
    /// </summary>
    const int MaxLength = 20 * 1024 * 1024;

    /// <summary>
    /// SVG path markup that BuildPlaceholder hands to MudIcon as the upload icon.
    /// </summary>
    private const string UploadIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM14 13v4h-4v-4H7l5-5 5 5h-3z\"/>";

    /// <summary>
    /// Layout: an 8-column grid item with the account picker, and a 4-column item holding the
    /// avatar block above the cover block. The action bar shows the selected count on the left and
    /// the Cancel and OK buttons on the right.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(2);
            content.AddComponentParameter(3, "Spacing", 8);
            content.AddComponentParameter(4, "Class", "pt-1");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddComponentParameter(7, "md", 8);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<AutomaBrowserSelectView<LinkedInAccount>>(9);
                    item.AddComponentParameter(10, "HiddenCookieColumn", true);
                    item.AddComponentParameter(11, "Value", Selects);
                    // Value and ValueChanged together form a two-way binding, so the picker always
                    // starts from the current Selects.
                    item.AddComponentParameter(12, "ValueChanged",
                        EventCallback.Factory.Create<HashSet<LinkedInAccount>>(this, SelectChanged));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(13);
                grid.AddComponentParameter(14, "md", 4);
                grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(16);
                    item.AddComponentParameter(17, "AlignItems", AlignItems.Center);
                    item.AddComponentParameter(18, "Justify", Justify.Center);
                    item.AddComponentParameter(19, "Spacing", 3);
                    item.AddAttribute(20, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenElement(21, "div");
                        stack.AddAttribute(22, "class", "d-flex justify-center mt-4");
                        stack.OpenComponent<MudSwitch<bool>>(23);
                        stack.AddComponentParameter(24, "Label", "随机头像（从服务器库中随机选择）");
                        stack.AddComponentParameter(25, "Size", Size.Medium);
                        stack.AddComponentParameter(26, "Color", Color.Primary);
                        // The switch is bound to Random through Value and ValueChanged. The lambda
                        // only assigns the new value, and the rerender that follows updates the
                        // link's Disabled state and its content.
                        stack.AddComponentParameter(27, "Value", Random);
                        stack.AddComponentParameter(28, "ValueChanged",
                            EventCallback.Factory.Create<bool>(this, value => Random = value));
                        stack.CloseComponent();
                        stack.CloseElement();

                        stack.OpenComponent<MudLink>(29);
                        stack.AddComponentParameter(30, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, OpenAvatarFile));
                        stack.AddComponentParameter(31, "Underline", Underline.None);
                        stack.AddComponentParameter(32, "Color", Color.Dark);
                        stack.AddComponentParameter(33, "Disabled", Random);
                        stack.AddAttribute(34, "ChildContent", (RenderFragment)(link =>
                        {
                            // Picking an avatar and then turning Random on shows the placeholder
                            // while AvatarUrl is kept. Turning Random off again brings back the
                            // same preview without a new pick.
                            if (AvatarUrl == null || Random)
                            {
                                BuildPlaceholder(link, "选择头像文件", "width:200px;height:200px;",
                                    "mt-2 rounded-lg border-dashed border-2 mud-border-default px-6");
                            }
                            else
                            {
                                BuildPreview(link, AvatarUrl, 200, 200);
                            }
                        }));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();

                    item.OpenComponent<MudStack>(35);
                    item.AddComponentParameter(36, "AlignItems", AlignItems.Center);
                    item.AddComponentParameter(37, "Justify", Justify.Center);
                    item.AddComponentParameter(38, "Class", "mt-8");
                    item.AddAttribute(39, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudLink>(40);
                        stack.AddComponentParameter(41, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, OpenCoverFile));
                        stack.AddComponentParameter(42, "Underline", Underline.None);
                        stack.AddComponentParameter(43, "Color", Color.Dark);
                        stack.AddAttribute(44, "ChildContent", (RenderFragment)(link =>
                        {
                            // The cover area depends only on CoverUrl. Random has no effect on it,
                            // so a cover can be sent together with a random avatar.
                            if (CoverUrl == null)
                            {
                                BuildPlaceholder(link, "选择封面文件", "width:340px;height:200px;",
                                    "mt-2 rounded-lg border-dashed border-2 mud-border-default px-12");
                            }
                            else
                            {
                                BuildPreview(link, CoverUrl, 340, 200);
                            }
                        }));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(45, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudStack>(46);
            actions.AddComponentParameter(47, "Style", "width:100%");
            actions.AddComponentParameter(48, "Row", true);
            actions.AddComponentParameter(49, "AlignItems", AlignItems.Center);
            actions.AddComponentParameter(50, "Justify", Justify.SpaceBetween);
            actions.AddAttribute(51, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenElement(52, "div");
                stack.AddAttribute(53, "class", "d-flex ml-4");
                stack.OpenComponent<MudText>(54);
                stack.AddComponentParameter(55, "Typo", Typo.body2);
                stack.AddComponentParameter(56, "Color", Color.Primary);
                stack.AddAttribute(57, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(58, "已选择：");
                    // Selects.Count is written as plain content, for example "已选择：3" after three
                    // accounts are picked.
                    text.AddContent(59, Selects.Count);
                }));
                stack.CloseComponent();
                stack.CloseElement();

                stack.OpenComponent<MudStack>(60);
                stack.AddComponentParameter(61, "Row", true);
                stack.AddAttribute(62, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(63);
                    buttons.AddComponentParameter(64, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
                    buttons.AddAttribute(65, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(66, "取消")));
                    buttons.CloseComponent();

                    buttons.OpenComponent<MudButton>(67);
                    buttons.AddComponentParameter(68, "Color", Color.Primary);
                    buttons.AddComponentParameter(69, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    buttons.AddAttribute(70, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(71, "确定")));
                    buttons.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the dashed drop-box look used for both empty slots. The style sets the box size
    /// (200×200 for the avatar, 340×200 for the cover) and the class sets the padding. Each link
    /// fragment calls only one of this helper or BuildPreview, so their sequence numbers can start
    /// at 0 inside that fragment.
    /// </summary>
    private static void BuildPlaceholder(RenderTreeBuilder builder, string title, string style, string cssClass)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Justify", Justify.Center);
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddComponentParameter(4, "Style", style);
        builder.AddComponentParameter(5, "Class", cssClass);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudIcon>(7);
            stack.AddComponentParameter(8, "Icon", UploadIcon);
            stack.AddComponentParameter(9, "Size", Size.Large);
            stack.CloseComponent();

            stack.OpenComponent<MudText>(10);
            stack.AddComponentParameter(11, "Typo", Typo.h6);
            stack.AddAttribute(12, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(13, title)));
            stack.CloseComponent();

            stack.OpenComponent<MudText>(14);
            stack.AddComponentParameter(15, "Typo", Typo.body2);
            stack.AddAttribute(16, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(17, "jpg、png、webp等")));
            stack.CloseComponent();

            stack.OpenComponent<MudText>(18);
            stack.AddComponentParameter(19, "Typo", Typo.body2);
            stack.AddAttribute(20, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(21, "宽度不小于 180 像素")));
            stack.CloseComponent();

            stack.OpenComponent<MudText>(22);
            stack.AddComponentParameter(23, "Typo", Typo.body2);
            stack.AddAttribute(24, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(25, "小于 20 MB")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows an accepted image at the slot's size. ObjectFit.Contain scales the image to fit inside
    /// width × height without cropping. The sizes are cast to int? so the values match the nullable
    /// Width and Height parameters.
    /// </summary>
    private static void BuildPreview(RenderTreeBuilder builder, string src, int width, int height)
    {
        builder.OpenComponent<MudImage>(0);
        builder.AddComponentParameter(1, "ObjectFit", ObjectFit.Contain);
        builder.AddComponentParameter(2, "Width", (int?)width);
        builder.AddComponentParameter(3, "Height", (int?)height);
        builder.AddComponentParameter(4, "Src", src);
        builder.AddComponentParameter(5, "Class", "border-dashed border-1 mud-border-default");
        builder.AddComponentParameter(6, "Elevation", 0);
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens the native file dialog filtered to image extensions, then validates the first chosen
    /// file in order: file size, then decoding, width and height. Only after all checks pass does
    /// it build the preview.
    /// </summary>
    private async Task OpenCoverFile()
    {
        var selectedFiles = await App.MainWindow.OpenFileDialogAsync(new OpenFileOptions()
        {
            FileTypeFilter =
            [
                new FileDialogFileType("图片", "*.jpg", "*.jpeg", "*.png", "*.gif", "*.tiff", "*.heic", "*.webp")
            ]
        });
        // A null result leaves the earlier cover path and preview as they were. Only index 0 is
        // used, even if more than one file comes back.
        if (selectedFiles != null)
        {
            CoverFilePath = selectedFiles[0];
            // A new pick clears the preview, so only a file that passes the checks is shown.
            CoverUrl = null;

            var fi = new FileInfo(CoverFilePath);
            // The size check reads only the file's length, so a file that is too large is rejected
            // before any decoding.
            if (fi.Length > MaxLength)
            {
                CoverFilePath = null;
                Snackbar.Add("图片不能超过 20M", Severity.Warning);
                return;
            }

            // Any exception, including an unknown or corrupt format, goes to the format warning.
            // In every rejected case the path and CoverUrl stay cleared.
            try
            {
                using var image = SixLabors.ImageSharp.Image.Load(CoverFilePath);
                // The minimums are 180 pixels of width and 60 of height. For example, a 200×50
                // image passes the width check and is rejected by the height check.
                if (image.Width < 180)
                {
                    CoverFilePath = null;
                    Snackbar.Add("图片太小，宽度不能小于 180 像素", Severity.Warning);
                    return;
                }

                if (image.Height < 60)
                {
                    CoverFilePath = null;
                    Snackbar.Add("图片太小，高度不能小于 60 像素", Severity.Warning);
                    return;
                }
            }
            catch
            {
                CoverFilePath = null;
                Snackbar.Add("图片格式不满足要求", Severity.Warning);
                return;
            }

            // The picked file may lie outside the folder the window serves file:// URLs from, so
            // the preview is a data URL.
            CoverUrl = "data:image;base64," + Convert.ToBase64String(File.ReadAllBytes(CoverFilePath));
        }
    }

    /// <summary>
    /// Same flow and the same limits as OpenCoverFile, applied to the avatar fields. The Random
    /// switch does not stop this method from storing a picked avatar.
    /// </summary>
    private async Task OpenAvatarFile()
    {
        var selectedFiles = await App.MainWindow.OpenFileDialogAsync(new OpenFileOptions()
        {
            FileTypeFilter =
            [
                new FileDialogFileType("图片", "*.jpg", "*.jpeg", "*.png", "*.gif", "*.tiff", "*.heic", "*.webp")
            ]
        });
        if (selectedFiles != null)
        {
            AvatarFilePath = selectedFiles[0];
            // Cleared right away so a rejected pick cannot leave the previous avatar's preview on
            // screen.
            AvatarUrl = null;

            var fi = new FileInfo(AvatarFilePath);
            if (fi.Length > MaxLength)
            {
                AvatarFilePath = null;
                Snackbar.Add("图片不能超过 20M", Severity.Warning);
                return;
            }

            try
            {
                using var image = SixLabors.ImageSharp.Image.Load(AvatarFilePath);
                if (image.Width < 180)
                {
                    AvatarFilePath = null;
                    Snackbar.Add("图片太小，宽度不能小于 180 像素", Severity.Warning);
                    return;
                }

                if (image.Height < 60)
                {
                    AvatarFilePath = null;
                    Snackbar.Add("图片太小，高度不能小于 60 像素", Severity.Warning);
                    return;
                }
            }
            catch
            {
                AvatarFilePath = null;
                Snackbar.Add("图片格式不满足要求", Severity.Warning);
                return;
            }

            // Reads the whole file a second time after decoding to build the preview. Files this
            // large are already ruled out by the MaxLength check.
            AvatarUrl = "data:image;base64," + Convert.ToBase64String(File.ReadAllBytes(AvatarFilePath));
        }
    }

    /// <summary>
    /// Returns without closing the dialog when no account is selected, or when there is neither a
    /// cover nor any avatar source, so the user can fix the choice.
    /// </summary>
    private void Submit()
    {
        if (Selects.Count == 0) return;
        // Random counts as an avatar source without a file. So Random alone, with no cover picked,
        // is enough to dispatch.
        var hasAvatar = Random || AvatarFilePath != null;
        if (CoverFilePath == null && !hasAvatar) return;
        DispatchAction(new StartSetAvatarCommand([.. Selects])
        {
            AvatarFilePath = Random ? string.Empty : AvatarFilePath,
            CoverFilePath = this.CoverFilePath,
            RandomAvatar = Random
        });
        // Closing comes after DispatchAction, so the command is handed off before the dialog
        // returns its result.
        MudDialog.Close();
    }
}
