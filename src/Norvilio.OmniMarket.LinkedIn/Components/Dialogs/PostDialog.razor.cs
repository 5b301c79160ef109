/*
 * Lets the user pick one or more LinkedIn accounts and compose a post from text, image/video
 * attachments or both, then dispatches a single StartPostCommand for all chosen accounts. The
 * render tree binds three fields (Selects, Content, Attacments) two-way to child components, and
 * each child's ValueChanged callback replaces the field outright. OnInitialized must run before
 * the first render so the text and attachments are prefilled from the saved post parameters. The
 * confirm button's Disabled flag and the guards in Submit apply the same rule: at least one
 * account, plus non-blank text or at least one attachment.
 */
using System.Collections.Generic;
using System.Linq;
using SourceGeneration.Blazor;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Forms;
using global::Microsoft.AspNetCore.Components.Rendering;
using global::Microsoft.AspNetCore.Components.Routing;
using global::Microsoft.AspNetCore.Components.Web;
using global::Microsoft.AspNetCore.Components.Web.Virtualization;
using global::Microsoft.JSInterop;
using global::MudBlazor;
using global::MudBlazor.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Automation;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

public class PostDialog : StateComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private  LinkedInState State { get; set; } = null!;

    /// <summary>
    /// Selected accounts; the picker's ValueChanged swaps in a new set rather than editing this
    /// one, and its Count feeds both the "selected" counter and the confirm button's Disabled flag.
    /// </summary>
    private HashSet<LinkedInAccount> Selects = new();

    /// <summary>
    /// Null until OnInitialized copies saved text, and stays null when there are no saved post
    /// parameters; Submit trims it with ?. for that reason.
    /// </summary>
    private string Content;

    private List<string> Attacments = new();

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor uses to diff renders, so they must stay
    /// unique within this method and must not be computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(2);
            content.AddComponentParameter(3, "Spacing", 8);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(5);
                grid.AddComponentParameter(6, "md", 7);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<AutomaBrowserSelectView<LinkedInAccount>>(8);
                    item.AddComponentParameter(9, "HiddenCookieColumn", true);
                    // Passes the current set down and takes back whatever set the picker reports,
                    // keeping Selects the single source of truth for the counter and the Submit
                    // guard.
                    item.AddComponentParameter(10, "Value", Selects);
                    item.AddComponentParameter(11, "ValueChanged",
                        EventCallback.Factory.Create<HashSet<LinkedInAccount>>(this, value => Selects = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(12);
                grid.AddComponentParameter(13, "md", 5);
                grid.AddAttribute(14, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(15);
                    item.AddAttribute(16, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<AIInteractiveTextField>(17);
                        stack.AddComponentParameter(18, "Placeholder", "发布内容");
                        stack.AddComponentParameter(19, "Lines", 4);
                        // Limits the post text to 2000 characters in the input itself; Submit does
                        // no further length check.
                        stack.AddComponentParameter(20, "MaxLength", 2000);
                        stack.AddComponentParameter(21, "Value", Content);
                        stack.AddComponentParameter(22, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => Content = value));
                        stack.CloseComponent();

                        // Allows several image or video files of up to 1024 MB each; the picker
                        // reports a list of strings that is passed unchanged as the command's
                        // Attachments.
                        stack.OpenComponent<FilePicker>(23);
                        stack.AddComponentParameter(24, "Variant", Variant.Outlined);
                        stack.AddComponentParameter(25, "Label", "图片/视频");
                        stack.AddComponentParameter(26, "Multiple", true);
                        stack.AddComponentParameter(27, "MaxSizeMB", 1024L);
                        stack.AddComponentParameter(28, "Filter", FilePickerFilter.ImageAndVideo);
                        stack.AddComponentParameter(29, "Value", Attacments);
                        stack.AddComponentParameter(30, "ValueChanged",
                            EventCallback.Factory.Create<List<string>>(this, value => Attacments = value));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(31, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudStack>(32);
            actions.AddComponentParameter(33, "Style", "width:100%");
            actions.AddComponentParameter(34, "Row", true);
            actions.AddComponentParameter(35, "AlignItems", (AlignItems?)AlignItems.Center);
            actions.AddComponentParameter(36, "Justify", (Justify?)Justify.SpaceBetween);
            actions.AddAttribute(37, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenElement(38, "div");
                row.AddAttribute(39, "class", "d-flex ml-4");
                row.OpenComponent<MudText>(40);
                row.AddComponentParameter(41, "Typo", Typo.body2);
                row.AddComponentParameter(42, "Color", Color.Primary);
                row.AddAttribute(43, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(44, "已选择：");
                    // Callbacks made with EventCallback.Factory.Create(this, ...) re-render this
                    // component after they run, so this count updates as soon as the picker
                    // changes the selection.
                    text.AddContent(45, Selects.Count);
                }));
                row.CloseComponent();
                row.CloseElement();

                row.OpenComponent<MudStack>(46);
                row.AddComponentParameter(47, "Row", true);
                row.AddAttribute(48, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(49);
                    buttons.AddComponentParameter(50, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
                    buttons.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(52, "取消")));
                    buttons.CloseComponent();

                    buttons.OpenComponent<MudButton>(53);
                    buttons.AddComponentParameter(54, "Color", Color.Primary);
                    // && binds tighter than ||, so this means no accounts, or blank text together
                    // with no attachments. Example: 2 accounts, Content "  ", 0 attachments gives
                    // false || (true && true), so the button is disabled; adding one file makes it
                    // enabled.
                    buttons.AddComponentParameter(55, "Disabled", Selects.Count == 0 || string.IsNullOrWhiteSpace(Content) && Attacments.Count == 0);
                    buttons.AddComponentParameter(56, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    buttons.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(58, "确定")));
                    buttons.CloseComponent();
                }));
                row.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Prefills from State.Settings.PostParameters; when that is null, Content stays null and
    /// Attacments becomes a new empty list, so later Count checks never see null.
    /// </summary>
    protected override void OnInitialized()
    {
        Content = State.Settings.PostParameters?.Content;
        Attacments = State.Settings.PostParameters?.Attacments ?? new();
    }

    /// <summary>
    /// Repeats the button's enable rule so a click that arrives while the state is invalid does
    /// nothing and leaves the dialog open.
    /// </summary>
    private void Submit()
    {
        if(Selects.Count == 0)
        {
            return;
        }
        

        if(string.IsNullOrWhiteSpace(Content) && Attacments.Count ==0)
        {
            return;
        }

        // Copies the selection into a list for the command; Text is the trimmed content, or null
        // when the user only attached files.
        DispatchAction(new StartPostCommand(Selects.ToList()) {
            Text = Content?.Trim(),
            Attachments =  Attacments
        });

        // Closes with no result value because the work is handed off through DispatchAction rather
        // than returned to the caller.
        MudDialog.Close();
    }




}
