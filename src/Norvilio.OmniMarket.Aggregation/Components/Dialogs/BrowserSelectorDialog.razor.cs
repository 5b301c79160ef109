/*
 * Shows a modal dialog where the user picks one or more aggregation accounts from a grid, with a
 * toolbar that narrows the rows by app, by proxy and by free text. The toolbar handlers only write
 * the private fields App, Proxy and SearchString. Each handler is bound to this component, so the
 * component re-renders afterwards and the grid reapplies _quickFilter. The grid's selection flows
 * through OnSelectedChanged into Value and out to the parent through ValueChanged. The footer
 * shows Value.Count, and Submit returns Value as the dialog result.
 */
using Norvilio.OmniMarket.Aggregation.Components.Shared;
using Norvilio.OmniMarket.Aggregation.Services;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.States;
using Norvilio.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Norvilio.OmniMarket.Aggregation.Components.Dialogs;

/// <summary>
/// The markup is built by hand in BuildRenderTree. Sequence numbers restart inside each
/// RenderFragment lambda, so each fragment is diffed on its own.
/// </summary>
public class BrowserSelectorDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by MudBlazor's dialog host. Submit and the cancel button need it to close the
    /// dialog, so this component only works when it is opened as a dialog.
    /// </summary>
    [CascadingParameter]
    IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter]
    public IEnumerable<AggregationAccount> Accounts { get; set; } = [];
    [Parameter]
    public bool MulitSelect { get; set; } = true;
    /// <summary>
    /// Holds the current selection. It is passed back to the grid as SelectedItems on each render
    /// and replaced as a whole by OnSelectedChanged.
    /// </summary>
    [Parameter]
    public HashSet<AggregationAccount> Value { get; set; } = [];
    [Parameter]
    public EventCallback<HashSet<AggregationAccount>> ValueChanged { get; set; }


    [Parameter]
    public string Height { get; set; } = "500px";

    [Inject]
    AggregationBrowserFactory Factory { get; set; } = null!;
    [Inject]
    AppState State { get; set; } = null!;

    /// <summary>
    /// Each entry pairs a value compared against AggregationAccount.App with its menu caption. The
    /// "x" key filters on exactly that string.
    /// </summary>
    static readonly (string App, string Title)[] AppOptions =
    [
        ("tiktok", "TikTok"),
        ("facebook", "Facebook"),
        ("instagram", "Instagram"),
        ("whatsapp", "WhatsApp"),
        ("telegram", "Telegram"),
        ("x", "Twitter"),
    ];

    protected override void OnInitialized()
    {
    }

    /// <summary>
    /// Null means no proxy filter. The proxy menu button sets it through ValueChanged.
    /// </summary>
    AutomaProxyInfo Proxy;
    /// <summary>
    /// Null means all apps. The first menu item resets it to null.
    /// </summary>
    string App;
    /// <summary>
    /// When App is null the concatenation leaves a trailing space, and Trim removes it, so the
    /// label is just the prefix.
    /// </summary>
    string AppLabel => ("应用 " + App).Trim();
    string SearchString = null!;
    /// <summary>
    /// Stores the grid's new selection set and forwards the same instance to the parent, so two-way
    /// binding on Value stays in step.
    /// </summary>
    async Task OnSelectedChanged(HashSet<AggregationAccount> selects)
    {
        Value = selects;
        await ValueChanged.InvokeAsync(Value);
    }

    /// <summary>
    /// Rebuilt on each access, but the lambda reads App, Proxy and SearchString when the grid calls
    /// it, so it always reflects the latest toolbar state. The app and proxy tests are ANDed, and
    /// the text test passes if any one of three fields matches.
    /// </summary>
    Func<AggregationAccount, bool> _quickFilter => x =>
    {
        if (App != null && x.App != App)
        {
            return false;
        }
        // Compares the account's own ProxyId. The proxy column may show a linked account's proxy
        // instead.
        if (Proxy != null && x.ProxyId != Proxy.Id)
        {
            return false;
        }
        // Whitespace-only or null text skips text filtering. For example, if SearchString is "ab",
        // Alias is null and UserName is "Abc", then the null-conditional on Alias yields null,
        // which is not == true, and UserName matches case-insensitively, so the row is kept.
        if (!string.IsNullOrWhiteSpace(SearchString))
        {
            if (x.Alias?.Contains(SearchString, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }
            if (x.UserName?.Contains(SearchString, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }
            if (x.NickName?.Contains(SearchString, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }
            return false;
        }
        return true;
    };
    /// <summary>
    /// Closes with Value as an Ok result, even if nothing is selected; an empty set is a valid
    /// result.
    /// </summary>
    void Submit()
    {
        MudDialog.Close(DialogResult.Ok(Value));
    }

    /// <summary>
    /// Wraps the content and action fragments in a MudDialog, so this component supplies only the
    /// two slots.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Class", "pb-2");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        builder.OpenComponent<MudDataGrid<AggregationAccount>>(4);
        // The order is newest first by WhenCreated, and it is recomputed on each render. Column
        // sorting is turned off below, so this is the only ordering.
        builder.AddComponentParameter(5, "Items", Accounts.OrderByDescending(x => x.WhenCreated));
        builder.AddComponentParameter(6, "MultiSelection", MulitSelect);
        builder.AddComponentParameter(7, "QuickFilter", _quickFilter);
        builder.AddComponentParameter(8, "Height", Height);
        // Virtualization needs the fixed Height to bound the scroll area.
        builder.AddComponentParameter(9, "Virtualize", true);
        builder.AddComponentParameter(10, "Hover", true);
        builder.AddComponentParameter(11, "FixedHeader", true);
        builder.AddComponentParameter(12, "SelectOnRowClick", true);
        builder.AddComponentParameter(13, "Elevation", 0);
        builder.AddComponentParameter(14, "Filterable", false);
        builder.AddComponentParameter(15, "ShowColumnOptions", false);
        // Routes selection changes through OnSelectedChanged rather than binding Value directly,
        // so the parent is notified too.
        builder.AddComponentParameter(16, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<AggregationAccount>>(this, OnSelectedChanged));
        builder.AddComponentParameter(17, "SortMode", SortMode.None);
        builder.AddComponentParameter(18, "Columns", (RenderFragment)RenderColumns);
        builder.AddComponentParameter(19, "SelectedItems", Value);
        builder.CloseComponent();
    }

    void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Label", AppLabel);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "EndIcon", Icons.Material.Filled.ArrowDropDown);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "AnchorOrigin", (Origin?)Origin.BottomLeft);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<MudMenuItem>(0);
            // The lambda assigns App, and the event callback makes the component re-render, which
            // reruns the filter and relabels the menu.
            menu.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => App = null));
            menu.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, "全部")));
            menu.CloseComponent();

            // Every item reuses sequence numbers 3–5, which the render tree diff accepts for loop
            // output. Each lambda captures its own option because the foreach variable is fresh on
            // each iteration.
            foreach (var option in AppOptions)
            {
                menu.OpenComponent<MudMenuItem>(3);
                menu.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => App = option.App));
                menu.AddComponentParameter(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, option.Title)));
                menu.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<AutomaBrowserProxyMenuButton<AutomaAccount>>(8);
        builder.AddComponentParameter(9, "Value", Proxy);
        // Writes Proxy directly, and the bound callback triggers the re-render that applies the
        // proxy filter.
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<AutomaProxyInfo>(this, value => Proxy = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(11);
        builder.AddComponentParameter(12, "Placeholder", "搜索账号、备注名、用户名、昵称");
        builder.AddComponentParameter(13, "Typo", Typo.body2);
        builder.AddComponentParameter(14, "Adornment", Adornment.Start);
        // Immediate pushes each keystroke into SearchString instead of waiting for blur, so the
        // grid filters as the user types.
        builder.AddComponentParameter(15, "Immediate", true);
        builder.AddComponentParameter(16, "Clearable", true);
        builder.AddComponentParameter(17, "AutoFocus", true);
        builder.AddComponentParameter(18, "Margin", Margin.Dense);
        builder.AddComponentParameter(19, "Variant", Variant.Outlined);
        builder.AddComponentParameter(20, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(21, "IconSize", Size.Medium);
        builder.AddComponentParameter(22, "Class", "flex-1");
        builder.AddComponentParameter(23, "Value", SearchString);
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchString = value));
        builder.CloseComponent();
    }

    void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SelectColumn<AggregationAccount>>(0);
        builder.AddComponentParameter(1, "ShowInFooter", false);
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<AggregationAccount, string>>(2);
        // The column is keyed on Id, but the cell shows an avatar for the whole account instead of
        // the raw value.
        builder.AddComponentParameter(3, "Property", (System.Linq.Expressions.Expression<Func<AggregationAccount, string>>)(x => x.Id));
        builder.AddComponentParameter(4, "Title", "用户名");
        builder.AddComponentParameter(5, "CellTemplate", (RenderFragment<CellContext<AggregationAccount>>)(context => b =>
        {
            b.OpenComponent<BrowserAccountAvatar>(0);
            b.AddComponentParameter(1, "Account", context.Item);
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<AggregationAccount, string>>(6);
        builder.AddComponentParameter(7, "Property", (System.Linq.Expressions.Expression<Func<AggregationAccount, string>>)(x => x.App));
        builder.AddComponentParameter(8, "Title", "平台");
        builder.AddComponentParameter(9, "CellTemplate", (RenderFragment<CellContext<AggregationAccount>>)(context => b =>
            RenderText(b, AggregationBrowserFactory.GetAppTitle(context.Item.App))));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<AggregationAccount, int>>(10);
        builder.AddComponentParameter(11, "Property", (System.Linq.Expressions.Expression<Func<AggregationAccount, int>>)(x => x.ProxyId));
        builder.AddComponentParameter(12, "Title", "代理");
        builder.AddComponentParameter(13, "CellTemplate", (RenderFragment<CellContext<AggregationAccount>>)(context => b =>
        {
            // Independent accounts skip the lookup. Other accounts are resolved through the
            // factory by app and BrowserId.
            AutomaAccount linked = context.Item.Independent ? null : Factory.FindAccount(context.Item.App, context.Item.BrowserId);
            // Prefers the linked account's proxy. If there is no link or the lookup finds nothing,
            // it falls back to the account's own ProxyId.
            int proxyId = linked?.ProxyId ?? context.Item.ProxyId;
            // If no proxy in AppState has that Id, a null name is passed to RenderText.
            RenderText(b, State.Proxies.FirstOrDefault(x => x.Id == proxyId)?.Name);
        }));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<AggregationAccount, long>>(14);
        builder.AddComponentParameter(15, "Property", (System.Linq.Expressions.Expression<Func<AggregationAccount, long>>)(x => x.WhenCreated));
        builder.AddComponentParameter(16, "Title", "添加时间");
        builder.AddComponentParameter(17, "CellTemplate", (RenderFragment<CellContext<AggregationAccount>>)(context => b =>
            RenderText(b, DateTimeOffset.FromUnixTimeSeconds(context.Item.WhenCreated).ToString("yyyy-MM-dd"))));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it only reads its arguments. The text is captured in the inner fragment and
    /// rendered as MudText body2.
    /// </summary>
    static void RenderText(RenderTreeBuilder builder, string text)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
    }

    void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Style", "width:100%");
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(4, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenElement(0, "div");
            stack.AddAttribute(1, "class", "d-flex ml-4");
            stack.OpenComponent<MudText>(2);
            stack.AddComponentParameter(3, "Typo", Typo.body2);
            stack.AddComponentParameter(4, "Color", Color.Primary);
            stack.AddComponentParameter(5, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(0, "已选择：");
                // Reads Value.Count when this fragment renders, so the count updates after each
                // selection change re-renders the dialog.
                b.AddContent(1, Value.Count);
            }));
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenComponent<MudStack>(6);
            stack.AddComponentParameter(7, "Row", true);
            stack.AddComponentParameter(8, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<MudButton>(0);
                // Cancel closes without an Ok result, so the caller gets no selection even though
                // ValueChanged may already have fired.
                buttons.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
                buttons.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, "取消")));
                buttons.CloseComponent();

                buttons.OpenComponent<MudButton>(3);
                buttons.AddComponentParameter(4, "Color", Color.Primary);
                // Submit returns whatever Value holds at click time.
                buttons.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                buttons.AddComponentParameter(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, "确定")));
                buttons.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
