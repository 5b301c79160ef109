/*
 * Grid component code-behind that opens a company-collection dialog and, once the user confirms
 * with parameters, hands a collect-company task to the injected task manager. It also dispatches
 * shell-open commands for URLs.
 */
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Components.Dialogs;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.OmniMarket.States;

using Microsoft.AspNetCore.Components;

using MudBlazor;
using MudBlazor.Extensions;

using SourceGeneration.Blazor;

namespace Norvilio.OmniMarket.LinkedIn.Components.DataGrid;

public partial class SearchCompanyDataGrid : StateComponentBase
{
    [Inject]
    private AppState State { get; set; } = null!;

    [Inject]
    private LinkedInAutomaTaskManager TaskManager { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;


    private async Task Create()
    {
        // There are two awaits: the first waits for the dialog to be shown, and the second waits
        // for the user to close it.
        var result = await (await DialogService.ShowAsync<SearchCompanyDialog>("公司采集", new DialogOptions { MaxWidth = MaxWidth.Medium })).Result;
        // A null or cancelled result ends here without starting any task.
        if (result == null || result.Canceled) return;
        var parameters = result.Data.As<CollectParameters>();
        if (parameters == null) return;
        // Execute's result is not awaited, so Create finishes as soon as this call returns.
        TaskManager.Execute(new LinkedInCollectCompanyTask
        {
            AccountId = parameters.AccountId,
            Urls = parameters.SearchUrls,
            IntervalSeconds = parameters.IntervalSeconds
        });
    }

    private void OpenShell(string url)
    {
        DispatchAction(new ShellOpenCommand(url));
    }
}
