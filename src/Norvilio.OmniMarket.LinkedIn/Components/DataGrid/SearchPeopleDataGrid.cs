/*
 * Shows people collected by direct searches in an AutomaTaskDataView and lets the user start a new
 * collection from it. BuildRenderTree gives the view its row type, labels and an OnCreate
 * callback. It then fills the view's Columns and Filters slots with templates that read each row
 * through context.Item. When the view raises OnCreate, Create opens SearchPeopleDialog, waits for
 * it to close, unpacks the returned CollectParameters and hands a LinkedInCollectPeopleTask to the
 * injected task manager. Row links go through OpenShell, which wraps a Url in a ShellOpenCommand.
 */
using System.Threading.Tasks;
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.OmniMarket.LinkedIn.Services;
using Norvilio.OmniMarket.States;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MudBlazor.Extensions;
using Welrevel.Components.MudExtensions;
using SourceGeneration.Blazor;

namespace Norvilio.OmniMarket.LinkedIn.Components.DataGrid;

/// <summary>
/// Grid of members collected by direct searches. Its Create button collects an account, search URLs
/// and an interval through SearchPeopleDialog and starts a LinkedInCollectPeopleTask. Nothing from
/// the dialog is persisted here.
/// </summary>
public class SearchPeopleDataGrid : StateComponentBase
{
    /// <summary>
    /// Builds a single AutomaTaskDataView and nothing else, so all grid behaviour beyond the
    /// templates here comes from that component. Each builder call carries a literal sequence
    /// number. The two branches of the Name template use separate ranges, 21 to 25 and 26 to 31.
    /// That lets Blazor's diff tell a plain-text name from a linked one when a row's Url changes
    /// between null and non-null.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The three type arguments fix the row type as LinkedInDataPeople, along with the account
        // and database context types the view works with. The column and filter expressions below
        // must use the same row type or they will not compile.
        __builder.OpenComponent<AutomaTaskDataView<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, LinkedInAccount, LinkedInDbContext>>(0);
        __builder.AddComponentParameter(1, "DataType", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.String)("SearchPeople"))));
        __builder.AddComponentParameter(2, "DataDisplayName", (System.Object?)("会员采集"));
        __builder.AddComponentParameter(3, "HeightOffset", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.Int32)(180))));
        // Binding the callback with this as receiver makes Blazor re-render this component after
        // Create's task completes. That also happens when Create takes one of its early returns.
        __builder.AddComponentParameter(4, "OnCreate", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::Microsoft.AspNetCore.Components.EventCallback)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)(this), new global::System.Func<Task>(this.Create))))));
        // Columns appear in the order they are added here: Name, Urn, Job, Location, Summary, then
        // WhenCreated. The AddMarkupContent calls between them insert whitespace only.
        __builder.AddAttribute(5, "Columns", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The Name column is fixed at 200px and shows an avatar beside the name.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_0<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>(__builder2, 6, null, 7, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>>)(x => x.Name), 8, "名称", 9, "width:200px", 10, (context) =>
            {
                // The template is invoked once per row, and context.Item is that row, so every
                // value below reads from the row being drawn.
                return new RenderFragment((__builder3) =>
                {
                    // The flex container places the avatar and the name block on one line, centred
                    // vertically. The two CloseElement calls at the end of the template close the
                    // inner ml-2 block first and then this container. Dropping either one leaves
                    // the frames unbalanced.
                    __builder3.OpenElement(11, "div");
                    __builder3.AddAttribute(12, "class", "d-flex align-center");
                    __builder3.OpenComponent<MudAvatar>(13);
                    __builder3.AddComponentParameter(14, "Size", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Size)(global::MudBlazor.Size.Medium))));
                    __builder3.AddAttribute(15, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<MudImage>(16);
                        // AvatarUrl goes straight to the image source. A null value simply leaves
                        // the avatar empty of an image.
                        __builder4.AddComponentParameter(17, "Src", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.String)(context.Item.AvatarUrl))));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(18, "\r\n                    ");
                    __builder3.OpenElement(19, "div");
                    // The ml-2 class adds a left margin so the name does not touch the avatar.
                    __builder3.AddAttribute(20, "class", "ml-2");
                    // Only a null Url falls back to plain text. An empty string still renders a
                    // link, and clicking it passes the empty string to OpenShell.
                    if (context.Item.Url == null)
                    {
                        __builder3.OpenComponent<MudText>(21);
                        __builder3.AddComponentParameter(22, "Typo", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Typo)(global::MudBlazor.Typo.body2))));
                        __builder3.AddComponentParameter(23, "Class", "line-clamp-2");
                        __builder3.AddAttribute(24, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(25, context.Item.Name);
                        }));
                        __builder3.CloseComponent();
                    }
                    else
                    {
                        __builder3.OpenComponent<MudLink>(26);
                        __builder3.AddComponentParameter(27, "Typo", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Typo)(global::MudBlazor.Typo.body2))));
                        __builder3.AddComponentParameter(28, "Class", "line-clamp-2");
                        // The lambda captures context, so each row's link opens that row's own
                        // Url. The null check above ensures OpenShell never receives null from
                        // this branch.
                        __builder3.AddComponentParameter(29, "OnClick", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), new global::System.Action(() =>
                        {
                            OpenShell(context.Item.Url);
                        }))))));
                        __builder3.AddAttribute(30, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(31, context.Item.Name);
                        }));
                        __builder3.CloseComponent();
                    }
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                });
            });
            __builder2.AddMarkupContent(32, "\r\n        ");
            // Urn is shown under the label ID.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_1<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>(__builder2, 33, null, 34, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>>)(x => x.Urn), 35, "ID");
            __builder2.AddMarkupContent(36, "\r\n        ");
            // Job uses body2 text with a two-line clamp, the same as Summary, so a long job line
            // is cut off instead of making the row taller.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_2<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>(__builder2, 37, null, 38, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>>)(x => x.Job), 39, "就职", 40, (context) =>
            {
                return new RenderFragment((__builder3) =>
                {
                    __builder3.OpenComponent<MudText>(41);
                    __builder3.AddComponentParameter(42, "Typo", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Typo)(global::MudBlazor.Typo.body2))));
                    __builder3.AddComponentParameter(43, "Class", "line-clamp-2");
                    __builder3.AddAttribute(44, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(45, context.Item.Job);
                    }));
                    __builder3.CloseComponent();
                });
            });
            __builder2.AddMarkupContent(46, "\r\n        ");
            // Location has a label but no template, so it renders as plain text without clamping.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_3<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>(__builder2, 47, null, 48, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>>)(x => x.Location), 49, "位置");
            __builder2.AddMarkupContent(50, "\r\n\r\n        ");
            // The 300px maximum width together with the two-line clamp keeps long summaries from
            // widening the grid.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_4<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>(__builder2, 51, null, 52, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.String>>)(x => x.Summary), 53, "摘要", 54, "max-width:300px", 55, (context) =>
            {
                return new RenderFragment((__builder3) =>
                {
                    __builder3.OpenComponent<MudText>(56);
                    __builder3.AddComponentParameter(57, "Typo", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Typo)(global::MudBlazor.Typo.body2))));
                    __builder3.AddComponentParameter(58, "Class", "line-clamp-2");
                    __builder3.AddAttribute(59, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(60, context.Item.Summary);
                    }));
                    __builder3.CloseComponent();
                });
            });
            __builder2.AddMarkupContent(61, "\r\n        ");
            // WhenCreated is the only Int64 column. The Timestamp display type renders the stored
            // number as a time instead of showing the raw value.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_5<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.Int64>(__builder2, 62, null, 63, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.Int64>>)(x => x.WhenCreated), 64, global::Welrevel.Components.MudExtensions.MudQuickPropertyType.Timestamp, 65, "采集时间");
        }));
        __builder.AddAttribute(66, "Filters", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The only filter here is on collection date, by whole days. The text fields are not
            // filterable in this grid, unlike the web-search grid.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchPeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_6<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople>(__builder2, 67, null, 68, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataPeople, global::System.Object>>)(x => x.WhenCreated), 69, (global::System.Nullable<global::Welrevel.Components.MudExtensions.TimestampType>)(global::Welrevel.Components.MudExtensions.TimestampType.Date));
        }));
        __builder.CloseComponent();
    }

    [Microsoft.AspNetCore.Components.InjectAttribute] global::Norvilio.OmniMarket.States.AppState State { get; set; } = default!;
    /// <summary>
    /// Blazor sets the injected services before the component first renders. The default!
    /// initialisers only silence nullable warnings, so these properties must not be read from a
    /// constructor.
    /// </summary>
    [Microsoft.AspNetCore.Components.InjectAttribute] global::Norvilio.OmniMarket.LinkedIn.Automation.LinkedInAutomaTaskManager TaskManager { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] global::MudBlazor.IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Returns without a task in three cases: the dialog result is null, the dialog was cancelled,
    /// or its data is not CollectParameters.
    /// </summary>
    private async Task Create()
    {
        // The inner await yields the dialog reference once the dialog is shown. The outer await
        // then waits on Result until the user closes it. MaxWidth.Medium limits how wide the
        // dialog can grow.
        var result = await (await DialogService.ShowAsync<Dialogs.SearchPeopleDialog>("会员采集", new DialogOptions
        {
            MaxWidth = MaxWidth.Medium
        })).Result;

        // A cancelled result is not null, so Canceled must be checked separately from the null
        // test before the payload is read.
        if (result is null || result.Canceled)
        {
            return;
        }

        // This pattern rejects a null from As, so a missing or mismatched payload ends Create
        // silently instead of throwing.
        if (result.Data.As<CollectParameters>() is not { } parameters)
        {
            return;
        }

        // The task receives the search URLs and interval exactly as the dialog returned them. No
        // check for empty URLs or zero seconds happens here.
        TaskManager.Execute(new LinkedInCollectPeopleTask
        {
            AccountId = parameters.AccountId,
            Urls = parameters.SearchUrls,
            IntervalSeconds = parameters.IntervalSeconds
        });
    }

    /// <summary>
    /// Every link click in the grid goes through here. The Url is passed on unchanged, so an empty
    /// string reaches ShellOpenCommand as it is.
    /// </summary>
    private void OpenShell(string url)
    {
        // The null second argument differs from the web-search grid, which supplies one.
        DispatchAction(new ShellOpenCommand(url, null));
    }

    private async void AddToTouchTarget()
    {
        await DialogService.ShowMessageBox("添加到用户触达目标", "将筛选结果去重后添加到用户触达目标", "确定", "取消");
    }
}
