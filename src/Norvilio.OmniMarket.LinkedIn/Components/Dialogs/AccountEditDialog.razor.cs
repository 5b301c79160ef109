/*
 * Shows a dialog for editing an existing LinkedIn account's alias, browser group, language and
 * proxy, with the component tree built by hand through RenderTreeBuilder. OnInitialized copies
 * those four values from the matching account in the injected state into private fields. Each
 * input writes its changes back to its field through a ValueChanged callback. The confirm button
 * validates the form, tidies the alias, dispatches one update command holding all four values and
 * closes the dialog, while the cancel button only closes it.
 */
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SourceGeneration.Blazor;
using System.ComponentModel.DataAnnotations;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

public class AccountEditDialog : StateComponentBase
{
    /// <summary>
    /// Set by the reference capture while rendering, so it exists only after the first render;
    /// Submit depends on this.
    /// </summary>
    private MudForm FormRef = default!;

    /// <summary>
    /// Edit buffer for the form. If no account matches Id, these keep their defaults of 0 and null,
    /// and confirming sends those values.
    /// </summary>
    private int GroupId;
    private int ProxyId;
    private string? Alias;
    private string? Language;

    /// <summary>
    /// Cascaded by the enclosing dialog; calling Close on it ends this dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public required string Id { get; set; }

    [Inject] private LinkedInState State { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that let the renderer match frames between renders;
        // keep each one tied to its source position and do not reuse or reorder them.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(2);
            content.AddAttribute(3, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudGrid>(4);
                form.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(6);
                    grid.AddComponentParameter(7, "md", 6);
                    grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(9);
                        item.AddComponentParameter(10, "Typo", Typo.body2);
                        item.AddComponentParameter(11, "Label", "备注名（可选）");
                        item.AddComponentParameter(12, "ShrinkLabel", true);
                        item.AddComponentParameter(13, "Immediate", true);
                        // MaxLength caps input at 20 characters, the limit the create dialog sets,
                        // and Counter shows the same limit. Keep the two equal.
                        item.AddComponentParameter(14, "MaxLength", 20);
                        item.AddComponentParameter(15, "Counter", (int?)20);
                        item.AddComponentParameter(16, "HelperText", "备注名有帮助快速查找账号");
                        // Value and ValueChanged together give two-way binding; with Immediate
                        // set, Alias updates on every keystroke instead of on blur.
                        item.AddComponentParameter(17, "Value", Alias);
                        item.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Alias = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(20);
                    grid.AddComponentParameter(21, "md", 6);
                    grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<AutomaBrowserGroupSelect<LinkedInAccount>>(23);
                        item.AddComponentParameter(24, "Value", GroupId);
                        item.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<int>(this, value => GroupId = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(27);
                    grid.AddComponentParameter(28, "md", 6);
                    grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<AppLanguageSelect>(30);
                        item.AddComponentParameter(31, "Value", Language);
                        item.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Language = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(34);
                    grid.AddComponentParameter(35, "md", 6);
                    grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<AppProxySelect>(37);
                        item.AddComponentParameter(38, "Value", ProxyId);
                        item.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ProxyId = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            // The reference capture has to come after the component's attributes and before
            // CloseComponent, or the builder rejects the frame order.
            content.AddComponentReferenceCapture(40, value => FormRef = (MudForm)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(41, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(42);
            actions.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(45, "取消")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(47);
            actions.AddComponentParameter(48, "Color", Color.Primary);
            actions.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(51, "确定")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Takes the first account whose Id equals the parameter; a null result leaves the buffer
        // at its defaults.
        var account = State.Accounts.FirstOrDefault(x => x.Id == Id);
        if (account != null)
        {
            GroupId = account.GroupId;
            ProxyId = account.ProxyId;
            Alias = account.Alias;
            Language = account.Language;
        }
    }

    /// <summary>
    /// Runs as the confirm button's click callback; nothing is dispatched until the awaited
    /// validation has finished.
    /// </summary>
    private async void Submit()
    {
        // Validate runs the form's field validators, and IsValid reflects that run; on failure the
        // dialog stays open and no command is sent.
        await FormRef.Validate();
        if (!FormRef.IsValid)
        {
            return;
        }

        // A whitespace-only alias such as "   " becomes null, so the update clears the alias
        // instead of storing blanks; a non-blank alias such as " Ann " is trimmed to "Ann" in the
        // command below.
        if (Alias != null && string.IsNullOrWhiteSpace(Alias))
        {
            Alias = null;
        }

        // Every field is sent, not only the ones that changed, so untouched values go back exactly
        // as they were loaded.
        DispatchAction(new AccountUpdateCommand
        {
            Id = Id,
            GroupId = GroupId,
            ProxyId = ProxyId,
            Language = Language,
            Alias = Alias?.Trim(),
        });

        // Closing comes after dispatching, so the command is issued before the dialog goes away.
        MudDialog.Close();
    }
}
