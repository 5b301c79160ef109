/*
 * Default dialogs for a module: the base methods do nothing, so the import returns null, as if
 * cancelled, until a module overrides it.
 */
using MudBlazor;

namespace Norvilio.OmniMarket.Components;

/// <summary>
/// 模块的对话框，模块覆盖自己的导入与详情对话框。
/// </summary>
public class AutomaDialogService<TAccount>(IDialogService dialogService) where TAccount : AutomaAccount
{
    protected IDialogService DialogService { get; } = dialogService;

    /// <summary>
    /// 导入触达接收者，取消时为空。
    /// </summary>
    public virtual Task<HashSet<string>?> ShowImReceiverImportDialogAsync() => Task.FromResult<HashSet<string>?>(null);

    public virtual void ShowAccountDetialDailog(TAccount account)
    {
    }
}
