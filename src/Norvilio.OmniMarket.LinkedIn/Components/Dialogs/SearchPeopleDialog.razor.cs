/*
 * Builds a MudBlazor dialog by hand in BuildRenderTree that collects an account, an interval in
 * seconds and one or more people-search URLs. The fields Urls, IntervalSeconds and AccountId are
 * seeded from the injected state's collect parameters in OnInitialized. The inputs' ValueChanged
 * callbacks update them, and Submit reads them back. Submit validates and deduplicates the URLs,
 * writes all three values into the shared settings, saves those settings to local storage and
 * closes the dialog with the collect parameters as its result.
 */
#pragma warning disable CS1591 // disable xmldoc warnings

using System;
using System.Linq;
using System.Threading.Tasks;
using Norvilio.Cloud.Components;
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SourceGeneration.Blazor;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

public class SearchPeopleDialog : StateComponentBase
{
    private const string PeopleSearchUrl = "https://www.linkedin.com/search/results/people";
    private const string UrlsText = "输入搜索搜索链接，多个链接请换行分割";

    /// <summary>
    /// Evaluated on every render, so the confirm button turns on once an account is chosen and the
    /// URL box holds any non-whitespace text. Whether the URLs are valid is checked only in Submit.
    /// </summary>
    private bool IsDisabled => AccountId == null || string.IsNullOrWhiteSpace(Urls);

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Raw multi-line text from the URL box. It is split into separate URLs only in Submit.
    /// </summary>
    private string? Urls;
    private int IntervalSeconds;
    /// <summary>
    /// Null until an account is selected or a saved one is loaded, and a null value keeps the
    /// confirm button disabled.
    /// </summary>
    private string? AccountId;

    /// <summary>
    /// The sequence numbers passed to each call must stay fixed for each source position so
    /// Blazor's diff can match frames between renders. Reusing or reordering them would make the
    /// renderer rebuild or mismatch parts of the dialog.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 6);
            content.AddComponentParameter(4, "Class", "pt-1");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudStack>(6);
                stack.AddComponentParameter(7, "Row", true);
                stack.AddComponentParameter(8, "AlignItems", (AlignItems?)AlignItems.Start);
                stack.AddAttribute(9, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<AutomaBrowserSelect<LinkedInAccount>>(10);
                    row.AddComponentParameter(11, "Label", "采集账号");
                    row.AddComponentParameter(12, "Placeholder", "请选择采集账号");
                    row.AddComponentParameter(13, "HelperText", "请选择用于采集的账号，并确保账号已刷新Cookie");
                    row.AddComponentParameter(14, "Variant", Variant.Outlined);
                    row.AddComponentParameter(15, "Margin", Margin.Dense);
                    row.AddComponentParameter(16, "Dense", true);
                    row.AddComponentParameter(17, "Value", AccountId);
                    // Callbacks created with this as the receiver make the component re-render
                    // after the field is set, which is what refreshes IsDisabled.
                    row.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => AccountId = value));
                    row.CloseComponent();

                    row.OpenElement(19, "div");
                    row.AddAttribute(20, "style", "width:120px");
                    row.OpenComponent<MudNumericField<int>>(21);
                    row.AddComponentParameter(22, "Variant", Variant.Outlined);
                    row.AddComponentParameter(23, "Margin", Margin.Dense);
                    row.AddComponentParameter(24, "Label", "采集间隔(秒)");
                    // Lets the interval go down to zero. No upper bound is set here.
                    row.AddComponentParameter(25, "Min", 0);
                    row.AddComponentParameter(26, "Value", IntervalSeconds);
                    row.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<int>(this, value => IntervalSeconds = value));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudStack>(28);
                stack.AddComponentParameter(29, "Spacing", 1);
                stack.AddAttribute(30, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<MudTextField<string>>(31);
                    column.AddComponentParameter(32, "Variant", Variant.Outlined);
                    column.AddComponentParameter(33, "Margin", Margin.Dense);
                    column.AddComponentParameter(34, "Typo", Typo.body2);
                    column.AddComponentParameter(35, "AutoGrow", true);
                    // Immediate pushes each keystroke into Urls rather than waiting for blur, so
                    // the confirm button's state follows typing.
                    column.AddComponentParameter(36, "Immediate", true);
                    column.AddComponentParameter(37, "Label", UrlsText);
                    column.AddComponentParameter(38, "Placeholder", UrlsText);
                    column.AddComponentParameter(39, "HelperText", UrlsText);
                    column.AddComponentParameter(40, "MaxLines", 10);
                    column.AddComponentParameter(41, "Value", Urls);
                    column.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Urls = value));
                    column.CloseComponent();

                    column.OpenComponent<MudText>(43);
                    column.AddComponentParameter(44, "Typo", Typo.caption);
                    column.AddAttribute(45, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(46, "请在浏览器中搜索主页，设置好搜索条件后，复制网页完整链接并粘贴在此处");
                    }));
                    column.CloseComponent();

                    column.OpenComponent<MudText>(47);
                    column.AddComponentParameter(48, "Typo", Typo.caption);
                    column.AddAttribute(49, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(50, "示例：");
                        text.OpenComponent<MudLink>(51);
                        text.AddComponentParameter(52, "Typo", Typo.caption);
                        // Clicking the sample link does not navigate the page itself; it goes
                        // through Navigate and the action dispatcher instead.
                        text.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(PeopleSearchUrl)));
                        text.AddAttribute(54, "ChildContent", (RenderFragment)(link =>
                        {
                            link.AddContent(55, PeopleSearchUrl);
                        }));
                        text.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(56, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(57);
            // Closing without a value ends the dialog with no collect parameters and leaves the
            // stored settings untouched.
            actions.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddAttribute(59, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(60, "取消");
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(61);
            actions.AddComponentParameter(62, "Color", Color.Primary);
            actions.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddComponentParameter(64, "Disabled", IsDisabled);
            actions.AddAttribute(65, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(66, "确定");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Starts the dialog from the last saved account and interval. The URL box always starts
        // empty.
        AccountId = State.Settings.CollectParameters.AccountId;
        IntervalSeconds = State.Settings.CollectParameters.IntervalSeconds;
    }

    private async Task Submit()
    {
        // Guards the same null cases as IsDisabled, in case the handler runs while the button's
        // state is stale.
        if (Urls == null || AccountId == null) return;
        // Splitting on both CR and LF with RemoveEmptyEntries drops the empty pieces a CRLF line
        // break leaves, and TrimEntries drops whitespace-only lines. For example, "a\r\n\r\n  b
        // \na" yields "a", "b", "a". Each entry goes to ValidatePeopleSearchUrl, null results are
        // filtered out, and Distinct then collapses entries that come back as the same string.
        var urls = Urls.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => LinkedInValidator.ValidatePeopleSearchUrl(x.Trim()))
            .Where(x => x != null)
            .Distinct()
            .ToList();
        // When no line survives validation, the method returns quietly and the dialog stays open
        // with nothing saved.
        if (urls.Count == 0) return;
        // The shared settings object is changed in place before it is saved. If SetSettings
        // throws, the in-memory state already holds the new values but the dialog stays open.
        State.Settings.CollectParameters.AccountId = AccountId;
        State.Settings.CollectParameters.IntervalSeconds = IntervalSeconds;
        // The null-forgiving operator is needed because the Where filter does not narrow the
        // element type from string? to string.
        State.Settings.CollectParameters.SearchUrls = urls!;
        await LocalStorage.SetSettings(State.Settings);
        // The dialog closes only after the save completes, so the caller receives the same
        // CollectParameters object that was just stored.
        MudDialog.Close(State.Settings.CollectParameters);
    }

    private void Navigate(string? url)
    {
        // Passes the URL to the action pipeline as a ShellOpenCommand with a null second argument
        // and a default token.
        DispatchAction(new ShellOpenCommand(url, null), default);
    }

    #region DI

    [Inject] private LinkedInState State { get; set; } = null!;
    [Inject] private ILocalStorage LocalStorage { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;

    #endregion
}
