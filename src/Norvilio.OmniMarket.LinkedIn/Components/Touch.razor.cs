/*
 * Page that sets up and runs LinkedIn messaging automation through ImService. On init it registers
 * watches that copy the running flag and the completed and failed receiver counts from the shared
 * LinkedInState into local fields. It also loads its IM parameters from State.Settings. Start
 * checks the input, saves the settings and then starts the service, while Stop and History hand
 * off to the service and to a dialog.
 */
using Norvilio.Cloud.Components;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Components.DataGrid;
using Norvilio.OmniMarket.LinkedIn.Services;
using Norvilio.OmniMarket.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.LinkedIn.Components;

[Route("/linkedin/touch")]
[Layout(typeof(LinkedInLayout))]
[Authorize]
public partial class Touch
{
    [Inject]
    ILocalStorage LocalStorage { get; set; } = default!;

    [Inject]
    IDialogService DialogService { get; set; } = default!;

    [Inject]
    LinkedInImService ImService { get; set; } = default!;

    [Inject]
    LinkedInState State { get; set; } = default!;

    AutomaImParameters Parameters = new AutomaImParameters();

    List<string> ChatTemplates = new();

    List<string> CommentTemplates = new();

    bool IsRunning;

    int SuccessCount;
    int FailedCount;

    protected override void OnInitialized()
    {
        Watch(State, x => x.IsMessagingRunning, x => IsRunning = x, ChangeTrackingScope.Self);
        Watch(State, x => x.ImReceivers.Count(y => y.Status == AutomaImReceiveStatus.Completed), x => SuccessCount = x, ChangeTrackingScope.Self);
        Watch(State, x => x.ImReceivers.Count(y => y.Status == AutomaImReceiveStatus.Failed), x => FailedCount = x, ChangeTrackingScope.Self);

        Parameters = State.Settings.ImParameters;
    }

    async Task Start()
    {
        // Cleared first so a comment chosen in an earlier run is not carried into a run with
        // commenting turned off.
        Parameters.PostComment = null;

        if (Parameters.IsCommentPost)
        {
            // Commenting needs a template, and without one the run stops here before the settings
            // are saved.
            if (CommentTemplates.Count == 0)
            {
                await DialogService.ShowMessageBox("验证失败", "请选择评论话术", "确定");
                return;
            }
            // Only the first selected template is used, so with two selected the second is
            // ignored.
            Parameters.PostComment = CommentTemplates[0];
        }

        // The settings are saved before the service starts.
        await LocalStorage.SetSettings(State.Settings);

        ImService.Start(Parameters);
    }

    Task Stop()
    {
        return ImService.StopAsync();
    }

    void History()
    {
        DialogService.ShowAsync<MessageDataGrid>("触达历史", new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraSmall,
        });
    }
}
