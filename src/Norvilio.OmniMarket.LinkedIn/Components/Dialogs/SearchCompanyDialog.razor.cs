/*
 * Collects a LinkedIn account, a delay in seconds and one or more company-search URLs, then saves
 * them as the collection parameters and returns them to whoever opened the dialog. OnInitialized
 * seeds the account and interval from State.Settings.CollectParameters, and the inputs write back
 * into private fields through ValueChanged callbacks. On confirm, Submit turns the pasted text
 * into a de-duplicated list of validated URLs, stores all three values in the shared settings
 * object, persists it through ILocalStorage and closes the dialog with CollectParameters as its
 * result. The example link dispatches a ShellOpenCommand instead of changing this dialog's own
 * route.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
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
using global::Norvilio.Cloud.Components;
using Norvilio.Automation;
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Services;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

public class SearchCompanyDialog : StateComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private LinkedInState State { get; set; } = null!;

    [Inject]
    private ILocalStorage LocalStorage { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Raw multi-line text as typed; it is only split into individual URLs inside Submit.
    /// </summary>
    private string? Urls;

    /// <summary>
    /// Seeded from the saved settings; the numeric field sets Min to 0 and the value is stored as
    /// entered.
    /// </summary>
    private int IntervalSeconds;

    private string? AccountId;

    /// <summary>
    /// Recomputed on each render: the confirm button stays disabled until an account id is chosen
    /// and the URL box holds some non-whitespace text. It does not check that any line is a valid
    /// URL; Submit does that.
    /// </summary>
    private  bool IsDisabled =>  AccountId == null || string.IsNullOrWhiteSpace(Urls);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 6);
            content.AddComponentParameter(4, "Class", "pt-1");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(outer =>
            {
                outer.OpenComponent<MudStack>(6);
                outer.AddComponentParameter(7, "Row", true);
                outer.AddComponentParameter(8, "AlignItems", (AlignItems?)AlignItems.Start);
                outer.AddAttribute(9, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<AutomaBrowserSelect<LinkedInAccount>>(10);
                    row.AddComponentParameter(11, "Label", "采集账号");
                    row.AddComponentParameter(12, "Placeholder", "请选择采集账号");
                    row.AddComponentParameter(13, "HelperText", "请选择用于采集的账号，并确保账号已刷新Cookie");
                    row.AddComponentParameter(14, "Variant", Variant.Outlined);
                    row.AddComponentParameter(15, "Margin", Margin.Dense);
                    row.AddComponentParameter(16, "Dense", true);
                    // The account is bound by its string id, which is what gets written back to
                    // CollectParameters.AccountId.
                    row.AddComponentParameter(17, "Value", AccountId);
                    row.AddComponentParameter(18, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => AccountId = value));
                    row.CloseComponent();

                    row.OpenElement(19, "div");
                    row.AddAttribute(20, "style", "width:120px");
                    row.OpenComponent<MudNumericField<int>>(21);
                    row.AddComponentParameter(22, "Variant", Variant.Outlined);
                    row.AddComponentParameter(23, "Margin", Margin.Dense);
                    row.AddComponentParameter(24, "Label", "采集间隔(秒)");
                    row.AddComponentParameter(25, "Min", 0);
                    row.AddComponentParameter(26, "Value", IntervalSeconds);
                    row.AddComponentParameter(27, "ValueChanged",
                        EventCallback.Factory.Create<int>(this, value => IntervalSeconds = value));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                outer.CloseComponent();

                outer.OpenComponent<MudStack>(28);
                outer.AddComponentParameter(29, "Spacing", 1);
                outer.AddAttribute(30, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudTextField<string>>(31);
                    stack.AddComponentParameter(32, "Variant", Variant.Outlined);
                    stack.AddComponentParameter(33, "Margin", Margin.Dense);
                    stack.AddComponentParameter(34, "Typo", Typo.body2);
                    // Immediate makes the field report every keystroke, so Urls and therefore
                    // IsDisabled follow the text without waiting for blur.
                    stack.AddComponentParameter(35, "Immediate", true);
                    stack.AddComponentParameter(36, "AutoGrow", true);
                    stack.AddComponentParameter(37, "Label", "输入搜索搜索链接，多个链接请换行分割");
                    stack.AddComponentParameter(38, "Placeholder", "输入搜索搜索链接，多个链接请换行分割");
                    stack.AddComponentParameter(39, "HelperText", "输入搜索搜索链接，多个链接请换行分割");
                    stack.AddComponentParameter(40, "Lines", 10);
                    stack.AddComponentParameter(41, "Value", Urls);
                    stack.AddComponentParameter(42, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Urls = value));
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(43);
                    stack.AddComponentParameter(44, "Typo", Typo.button);
                    stack.AddAttribute(45, "ChildContent", (RenderFragment)(text =>
                        text.AddMarkupContent(46, "请在浏览器中搜索主页，设置好搜索条件后，复制网页完整链接并粘贴在此处")));
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(47);
                    stack.AddComponentParameter(48, "Typo", Typo.button);
                    stack.AddAttribute(49, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(50, "示例：");
                        text.OpenComponent<MudLink>(51);
                        text.AddComponentParameter(52, "Typo", Typo.button);
                        text.AddComponentParameter(53, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate("https://www.linkedin.com/search/results/companies")));
                        text.AddAttribute(54, "ChildContent", (RenderFragment)(link =>
                            link.AddContent(55, "https://www.linkedin.com/search/results/companies")));
                        text.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                outer.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(56, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(57);
            actions.AddComponentParameter(58, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddAttribute(59, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(60, "取消")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(61);
            actions.AddComponentParameter(62, "Color", Color.Primary);
            actions.AddComponentParameter(63, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddComponentParameter(64, "Disabled", IsDisabled);
            actions.AddAttribute(65, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(66, "确定")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Reads CollectParameters without a null check, so the settings must already hold a
    /// CollectParameters object. The URL box always starts empty; saved SearchUrls are not loaded
    /// back into it.
    /// </summary>
    protected override void OnInitialized()
    {
        AccountId = State.Settings.CollectParameters.AccountId;
        IntervalSeconds = State.Settings.CollectParameters.IntervalSeconds;
    }

    private async Task Submit()
    {
        // Only null is rejected here; whitespace-only text passes and is reduced to an empty list
        // below.
        if(Urls == null || AccountId == null)
        {
            return;
        }

        // Splits on CR and LF, drops empty pieces, trims each line, validates it, discards null
        // results, then removes duplicates. Example: "a\r\n\r\n  a  \nb" gives "a","a","b"; if
        // both validate unchanged the result is ["a","b"]. Distinct compares validated values, so
        // two inputs that validate to the same string collapse into one.
        var urls = Urls.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.Trim())
            .Select(LinkedInValidator.ValidateCompanySearchUrl)
            .Where(x => x != null)
            .Distinct()
            .ToList();

        // When no line survives validation the dialog stays open and nothing is saved or returned.
        if(urls.Count == 0 )
        {
            return;
        }


        // The shared settings object is changed in memory before the save, so these values are
        // visible through State even if the storage call fails.
        State.Settings.CollectParameters.AccountId = AccountId;
        State.Settings.CollectParameters.IntervalSeconds = IntervalSeconds;
        State.Settings.CollectParameters.SearchUrls = urls;

        // Persists the whole settings object, not just the collection part, so any other pending
        // changes in State.Settings are written too.
        await LocalStorage.SetSettings(State.Settings);

        // Returns the same CollectParameters instance that now lives in the settings, not a copy.
        MudDialog.Close(State.Settings.CollectParameters);
    }

    /// <summary>
    /// Does not navigate within the app; it dispatches a ShellOpenCommand carrying the URL through
    /// the component's action dispatch.
    /// </summary>
    private void Navigate(string url)
    {
        DispatchAction(new ShellOpenCommand(url));
    }
}
