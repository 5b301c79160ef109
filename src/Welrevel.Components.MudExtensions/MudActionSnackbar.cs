/*
 * Shows snackbar notifications for dispatched actions: a failed action produces an error or
 * cancellation message, and a successful action whose type carries a DescriptionAttribute produces
 * a success message built from that description.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SourceGeneration.Blazor;
using SourceGeneration.ActionDispatcher;
using System.ComponentModel;
using System.Reflection;

namespace Welrevel.Components.MudExtensions;

public class MudActionSnackbar : StateComponentBase
{
    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    protected override void OnInitialized()
    {
        // 订阅异常
        base.SubscribeAction<object>(ActionDispatchStatus.Error,(_,ex)=>
        {
            // Cancellation is reported at Info severity and returns early, so it never appears as
            // an error.
            if (ex is OperationCanceledException)
            {
                Snackbar.Add("操作已取消",Severity.Info);
                return;
            }
            // When the message only points at an inner exception, the inner exception's message is
            // shown instead, since it names the actual cause.
            if(ex.InnerException is not null && ex.Message.Contains("inner exception",StringComparison.OrdinalIgnoreCase)){
                Snackbar.Add(ex.InnerException.Message,Severity.Error);
            }else{
                Snackbar.Add(ex.Message,Severity.Error);
            }
        },true);

        // 监听成功
        base.SubscribeAction<object>(ActionDispatchStatus.Success,action=>{
            var desc = action.GetType().GetCustomAttribute<DescriptionAttribute>();
            if(desc is not null){
                Snackbar.Add(desc.Description + "成功",Severity.Success);
            }
        },true);
    }
}
