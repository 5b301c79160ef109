/*
 * Backs the routed LinkedIn account page. It watches the shared state's account list, and whenever
 * that list, the proxy, group or tab selection changes, Reload rebuilds the displayed List and the
 * three tab counts from it. Handlers either open dialogs through the dialog service or dispatch
 * login and refresh commands for chosen accounts. Batch removal deletes browser environments by
 * account id. Each selector stores only its own filter field before reloading, so the other
 * filters carry over.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Components.Dialogs;
using Norvilio.OmniMarket.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SourceGeneration.Blazor;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.LinkedIn.Components;

[Route("/linkedin")]
[Layout(typeof(LinkedInLayout))]
[Authorize]
public partial class Matrix : StateComponentBase
{
    [Inject]
    private AutomaBrowserViewService<LinkedInAccount> Service { get; set; }

    [Inject]
    private LinkedInAutomaTaskManager TaskManager { get; set; }

    [Inject]
    private LinkedInAutomaBrowserService BrowserService { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private LinkedInState State { get; set; }

    /// <summary>
    /// Starts at LoggedIn, the enum's first member, so the first reload shows only accounts whose
    /// Status is Normal.
    /// </summary>
    Tab CurrentTab;

    /// <summary>
    /// Full, unfiltered account list; it is replaced wholesale by the watch callback and is the
    /// only source Reload reads.
    /// </summary>
    private ChangeTrackingList<LinkedInAccount> Accounts = new();

    /// <summary>
    /// Filtered, sorted view produced by Reload; it is a new list on every reload, never edited in
    /// place.
    /// </summary>
    List<LinkedInAccount> List = new();

    /// <summary>
    /// Null means no group filter; the same holds for Proxy below.
    /// </summary>
    AutomaAccountGroup Group;

    AutomaProxyInfo Proxy;

    string SearchText;

    int LoggedInCount;

    int NotLoggedInCount;

    int RunningCount;

    protected override void OnInitialized()
    {
        // When the state's account list changes, the new list is stored before Reload runs, so the
        // view and counts always come from the latest list.
        Watch(State, x => x.Accounts, x =>
        {
            Accounts = x;
            Reload();

        }, ChangeTrackingScope.View);
    }

    private void Setting()
    {
        DialogService.ShowBrowserEnvironmentSettingDialogAsync<LinkedInAccount>("矩阵设置");
    }

    private void AccountSetting(string id)
    {
        DialogService.ShowAsync<AccountEditDialog>("查看账号",new DialogParameters<AccountEditDialog>()
        {
            {x=>x.Id,id }
        },
        new DialogOptions
        {
          MaxWidth= MaxWidth.Medium,
        });
    }

    private void Post()
    {
        DialogService.ShowAsync<PostDialog>("发布动态",new DialogOptions { MaxWidth = MaxWidth.ExtraSmall });
    }

    private void Create()
    {
        DialogService.ShowAsync<AccountCreateDialog>("添加窗口", new DialogOptions { MaxWidth = MaxWidth.Small });
    }

    private void Import()
    {
        DialogService.ShowAsync<AccountImportDialog>("导入账号", new DialogOptions { MaxWidth = MaxWidth.Small });
    }

    private void Login(LinkedInAccount account)
    {
        DispatchAction(new StartLoginCommand([account]));
    }

    private void BatchAddCK()
    {
        DialogService.ShowAsync<AccountImportCookieDialog>("添加账号", new DialogOptions { MaxWidth = MaxWidth.ExtraSmall });
    }

    private void SetAvatar()
    {
        DialogService.ShowAsync<SetAvatarDialog>("设置头像", new DialogOptions { MaxWidth = MaxWidth.ExtraSmall });
    }

    private async void Refresh()
    {
        // The dialog offers only Normal-status accounts; a null result dispatches nothing.
        var accounts = await DialogService.ShowAccountSelectDialogAsync(new AccountSelectOptions<LinkedInAccount>
        {
            AccountStatus = AutomaAccountStatus.Normal,
            Accounts = State.Accounts,
            Groups = State.AccountGroups,
        });

        if (accounts != null)
        {
            DispatchAction(new StartRefreshCommand(accounts));
        }
    }

    private void Refresh(LinkedInAccount account)
    {
        DispatchAction(new StartRefreshCommand([account]));
    }

    private async Task BatchRemove()
    {
        var accounts = await DialogService.ShowAccountSelectDialogAsync(new AccountSelectOptions<LinkedInAccount>
        {
            Title = "删除账号",
            AllowSuspended = true,
            AccountStatus = default,
            HiddenCookieColumn = true,
            Accounts = State.Accounts,
            Groups = State.AccountGroups,
        });

        if (accounts != null)
        {
            // The selected accounts' ids are collected into an array and removed in one call; a
            // null selection skips deletion.
            await Service.DeleteEnvironmentAsync([.. accounts.Select(x => x.Id)]);
        }
    }

    enum Tab
    {
        LoggedIn, NotLoggedIn, Running
    }

    void Search(Tab tab)
    {
        CurrentTab = tab;
        Reload();
    }

    void SelectGroup(AutomaAccountGroup group)
    {
        Group = group;
        Reload();
    }

    void SelectProxy(AutomaProxyInfo proxy)
    {
        Proxy = proxy;
        Reload();
    }

   void Reload()
    {
        // The query stays deferred, so each filter below stacks onto the previous ones and nothing
        // runs until it is counted or listed.
        var data = Accounts.AsEnumerable();


        if (Proxy != null)
        {
            data = data.Where(x => x.ProxyId == Proxy.Id);
        }

        if (Group != null)
        {
            data = data.Where(x => x.GroupId == Group.Id);
        }

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Matches ignore case. Alias, UserName and NickName are null-checked, so a null field
            // simply fails to match, while Id is used directly.
            data = data.Where(x => x.Alias?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true
            || x.UserName?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true
            || x.NickName?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true
            || x.Id.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
        }

        // Counts are taken before the tab filter, so each badge covers all tabs within the current
        // proxy, group and search; e.g. 10 matching accounts with 7 Normal give 7 logged in and 3
        // not.
        RunningCount = data.Count(x => x.BrowserStatus == AutomaBrowserStatus.Running);
        LoggedInCount = data.Count(x => x.Status == AutomaAccountStatus.Normal);
        NotLoggedInCount = data.Count(x => x.Status != AutomaAccountStatus.Normal);

        if (CurrentTab == Tab.LoggedIn)
        {
            data = data.Where(x => x.Status == AutomaAccountStatus.Normal);
        }
        else if (CurrentTab == Tab.NotLoggedIn)
        {
            data = data.Where(x => x.Status != AutomaAccountStatus.Normal);
        }
        else if (CurrentTab == Tab.Running)
        {
            data = data.Where(x => x.BrowserStatus == AutomaBrowserStatus.Running);
        }

        // Topped accounts come first, then the larger WhenTopped, then the newest WhenCreated;
        // ties keep query order.
        List = [.. data.OrderByDescending(x => x.Top).ThenByDescending(x => x.WhenTopped).ThenByDescending(x => x.WhenCreated)];
    }
}
