/*
 * MudBlazor dialogs for LinkedIn: one imports user or company names, and another shows an
 * account's details.
 */
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Components.Dialogs;
using MudBlazor;
using MudBlazor.Extensions;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class LinkedInDialogService : AutomaDialogService<LinkedInAccount>
{
    public LinkedInDialogService(IDialogService dialogService)
        : base(dialogService)
    {
    }

    public override async Task<HashSet<string>?> ShowImReceiverImportDialogAsync()
    {
        var dialog = await this.DialogService.ShowAsync<UserNameDialog>("导入用户或公司");
        var result = await dialog.Result;
        // Both a missing result and a cancelled dialog return null. A result whose Data is null
        // also ends as null.
        if (result == null || result.Canceled)
        {
            return null;
        }

        // Data is converted with the As extension from MudBlazor.Extensions.
        return result.Data?.As<HashSet<string>>();
    }

    public override void ShowAccountDetialDailog(LinkedInAccount account)
    {
        // The ShowAsync task is not awaited, so this returns as soon as the dialog is requested.
        // Only the account's Id is passed, as the parameter named Id.
        this.DialogService.ShowAsync<AccountDetailDialog>(account.ToDisplayName(), new DialogParameters<LinkedInAccount>() { { x => x.Id, account.Id } }, new DialogOptions() { MaxWidth = MaxWidth.Medium });
    }
}
