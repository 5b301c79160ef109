/*
 * Shows collected people records in a task data view and lets the user start a new collection run.
 * BuildRenderTree builds one AutomaTaskDataView with fixed columns, filters and a create button
 * wired to Create. Create opens a search dialog pre-filled from
 * State.Settings.CollectParameters.SearchOptions. If the dialog is confirmed, it writes the chosen
 * options back into that shared state, saves the settings to local storage, and only then hands a
 * new LinkedInSearchGooglePeopleTask to the task manager.
 */
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.Google.Components;
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.OmniMarket.LinkedIn.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Welrevel.Components.MudExtensions;
using SourceGeneration.Blazor;
using System.Threading.Tasks;
using Norvilio.Cloud.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Norvilio.OmniMarket.LinkedIn.Components.DataGrid;

/// <summary>
/// The component has no parameters of its own. Everything it renders comes from the injected
/// services and the fixed values passed to the data view.
/// </summary>
public class SearchGooglePeopleDataGrid : StateComponentBase
{
    /// <summary>
    /// Every item is added with an explicit sequence number. Blazor diffs renders by these numbers,
    /// so each must stay unique and unchanged between renders, including when columns or filters
    /// are added or moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The view is typed on the record type, the account type and the database context, so the
        // record type, account type and context all have to agree with what the view expects.
        __builder.OpenComponent<AutomaTaskDataView<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, LinkedInAccount, LinkedInDbContext>>(0);
        // The data type key and the display name are fixed strings. The display name is the same
        // text that Create passes as the dialog title.
        __builder.AddComponentParameter(1, "DataType", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.String)("SearchGooglePeople"))));
        __builder.AddComponentParameter(2, "DataDisplayName", (System.Object?)("全网会员采集"));
        __builder.AddComponentParameter(3, "HeightOffset", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.Int32)(180))));
        // The callback is created with this component as its receiver, so its completion is
        // reported back to this component. The create action in the view is what runs Create.
        __builder.AddComponentParameter(4, "OnCreate", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::Microsoft.AspNetCore.Components.EventCallback)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)(this), new global::System.Func<Task>(this.Create))))));
        // Lists the grid's columns in display order: keyword, member, region, job, title, and
        // creation time.
        __builder.AddAttribute(5, "Columns", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_0<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>(__builder2, 6, null, 7, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>>)(x => x.Keyword));
            __builder2.AddMarkupContent(8, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_1<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>(__builder2, 9, null, 10, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>>)(x => x.Member));
            __builder2.AddMarkupContent(11, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_2<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>(__builder2, 12, null, 13, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>>)(x => x.Region));
            __builder2.AddMarkupContent(14, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_3<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>(__builder2, 15, null, 16, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>>)(x => x.Job));
            __builder2.AddMarkupContent(17, "\r\n        ");
            // Only the Title column has its own cell template. The other columns show their
            // property values as they are.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_4<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>(__builder2, 18, null, 19, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.String>>)(x => x.Title), 20, (context) =>
            {
                // Each cell stacks the title as a clickable link above the record's summary.
                // Summary has no column of its own, so this cell is the only place it appears in
                // the grid.
                return new RenderFragment((__builder3) =>
                {
                    __builder3.OpenComponent<MudStack>(21);
                    __builder3.AddComponentParameter(22, "Spacing", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::System.Int32)(1))));
                    __builder3.AddAttribute(23, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<MudLink>(24);
                        __builder4.AddComponentParameter(25, "OnClick", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)(this), new global::System.Action(() =>
                        {
                            // A click does not navigate inside the app. It dispatches a shell-open
                            // action with the row's Link and a fixed Google address as the second
                            // argument.
                            DispatchAction(new global::Norvilio.OmniMarket.Actions.ShellOpenCommand(context.Item.Link, "https://www.google.com"));
                        }))))));
                        __builder4.AddAttribute(26, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<MudText>(27);
                            __builder5.AddComponentParameter(28, "Typo", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Typo)(global::MudBlazor.Typo.body2))));
                            __builder5.AddAttribute(29, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(30, context.Item.Title);
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(31, "\r\n                    ");
                        __builder4.OpenComponent<MudText>(32);
                        __builder4.AddComponentParameter(33, "Typo", (System.Object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((global::MudBlazor.Typo)(global::MudBlazor.Typo.button))));
                        // The line-clamp-2 class is set on the summary text only; the title link
                        // above it has no class set.
                        __builder4.AddComponentParameter(34, "Class", "line-clamp-2");
                        __builder4.AddAttribute(35, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(36, context.Item.Summary);
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                });
            });
            __builder2.AddMarkupContent(37, "\r\n        ");
            // WhenCreated is stored as an Int64. Marking it with the Timestamp property type makes
            // the column show it as a time instead of a raw number.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyColumn_5<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Int64>(__builder2, 38, null, 39, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Int64>>)(x => x.WhenCreated), 40, (global::System.Nullable<global::System.Boolean>)(true), 41, global::Welrevel.Components.MudExtensions.MudQuickPropertyType.Timestamp);
        }));
        // The filters cover every displayed string field plus Summary, which can be filtered but
        // is not a column. Each string filter receives the same value 6 as its last argument. Link
        // has neither a column nor a filter.
        __builder.AddAttribute(42, "Filters", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_6<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 43, null, 44, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.Keyword), 45, 6);
            __builder2.AddMarkupContent(46, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_7<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 47, null, 48, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.Member), 49, 6);
            __builder2.AddMarkupContent(50, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_8<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 51, null, 52, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.Region), 53, 6);
            __builder2.AddMarkupContent(54, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_9<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 55, null, 56, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.Job), 57, 6);
            __builder2.AddMarkupContent(58, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_10<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 59, null, 60, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.Title), 61, 6);
            __builder2.AddMarkupContent(62, "\r\n        ");
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_11<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 63, null, 64, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.Summary), 65, 6);
            __builder2.AddMarkupContent(66, "\r\n        ");
            // The creation-time filter uses TimestampType.Date, so records are filtered on the
            // date part of the timestamp.
            global::__Blazor.Norvilio.OmniMarket.LinkedIn.Components.DataGrid.SearchGooglePeopleDataGrid.TypeInference.CreateMudQuickPropertyFilter_12<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople>(__builder2, 67, null, 68, (global::System.Linq.Expressions.Expression<global::System.Func<global::Norvilio.OmniMarket.LinkedIn.LinkedInDataSearchGooglePeople, global::System.Object>>)(x => x.WhenCreated), 69, (global::System.Nullable<global::Welrevel.Components.MudExtensions.TimestampType>)(global::Welrevel.Components.MudExtensions.TimestampType.Date));
        }));
        __builder.CloseComponent();
    }
    /// <summary>
    /// The default! initialisers only silence nullable warnings. Injection sets these properties
    /// before any lifecycle method or event handler such as Create can run.
    /// </summary>
    [Microsoft.AspNetCore.Components.InjectAttribute] global::Norvilio.Cloud.Components.ILocalStorage LocalStorage { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] global::Norvilio.OmniMarket.LinkedIn.Automation.LinkedInState State { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] global::Norvilio.OmniMarket.LinkedIn.Automation.LinkedInAutomaTaskManager TaskManager { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] global::MudBlazor.IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Create runs in a fixed order: dialog, then state update, then persistence, then task start.
    /// If SetSettings throws, the in-memory options have already been replaced but no task is
    /// started.
    /// </summary>
    private async Task Create()
    {
        // The dialog starts from the last saved search options, so each run begins from the
        // previous run's choices.
        var options = await DialogService.ShowGoogleCountrySiteSearchDialogAsync("全网会员采集",State.Settings.CollectParameters.SearchOptions);

        // A null result is treated as cancellation. Nothing is stored and no task is created.
        if (options is null)
        {
            return;
        }

        // Storing the options before the task starts means the next time the dialog opens, it
        // shows these options even if the run fails.
        State.Settings.CollectParameters.SearchOptions = options;
        await LocalStorage.SetSettings(State.Settings);

        // The result of Execute is not awaited here, so Create finishes once the task has been
        // handed over. IntervalSeconds is copied from the options onto the task as a separate
        // property.
        TaskManager.Execute(new LinkedInSearchGooglePeopleTask
        {
            Options = options,
            IntervalSeconds = options.IntervalSeconds
        });
    }
}
