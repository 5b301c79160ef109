/*
 * A Blazor dialog, built in code by BuildRenderTree, collects an alias, group id, language and
 * proxy id through four MudBlazor grid cells and, on confirmation, dispatches an
 * AccountCreateCommand carrying them. Each input's ValueChanged callback writes into a private
 * property, and the next render passes that property back as Value, so those properties are the
 * form's only state. Submit tidies the alias, dispatches, then closes the cascaded dialog
 * instance; the other button closes it without dispatching.
 */
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SourceGeneration.Blazor;
using System;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs
{
    public class AccountCreateDialog : StateComponentBase
    {
        /// <summary>
        /// Supplied by the hosting MudDialog through a cascade; both the cancel handler and Submit
        /// call Close on it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
        private void Submit()
        {
            // A whitespace-only alias becomes null, so the command never carries blank text: "   "
            // gives null, while " Bob " survives here and is trimmed to "Bob" below.
            if (Alias != null && string.IsNullOrWhiteSpace(Alias))
            {
                Alias = null;
            }

            // The command copies the current property values when built, and dispatch happens
            // before Close.
            DispatchAction(new AccountCreateCommand
            {
                GroupId = GroupId,
                ProxyId = ProxyId,
                Language = Language,
                Alias = Alias?.Trim()
            });
            MudDialog.Close();
        }

        /// <summary>
        /// These start at 0 or null and change only through the selectors' ValueChanged callbacks.
        /// Submit sends whatever they hold without checking them.
        /// </summary>
        private int GroupId { get; set; }
        private int ProxyId { get; set; }
        private string Alias { get; set; }
        private string Language { get; set; }

        /// <summary>
        /// Each sequence number is a fixed literal per call site so the renderer can match frames
        /// across renders. Within one builder they must stay in ascending order. Gaps in the
        /// numbering are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(4);
                    grid.AddComponentParameter(5, "md", 6);
                    grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(7);
                        item.AddComponentParameter(8, "Typo", Typo.body2);
                        item.AddComponentParameter(9, "Label", "备注名（可选）");
                        item.AddComponentParameter(10, "ShrinkLabel", true);
                        // Immediate makes the field raise ValueChanged on every keystroke, so
                        // Alias is current even if the user clicks confirm without leaving the
                        // field.
                        item.AddComponentParameter(11, "Immediate", true);
                        // MaxLength and Counter both use 20 so the shown counter matches the
                        // enforced limit.
                        item.AddComponentParameter(12, "MaxLength", 20);
                        item.AddComponentParameter(13, "Counter", (int?)20);
                        item.AddComponentParameter(14, "HelperText", "备注名有帮助快速查找账号");
                        item.AddComponentParameter(15, "Value", Alias);
                        item.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Alias = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(18);
                    grid.AddComponentParameter(19, "md", 6);
                    grid.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
                    {
                        // The group selector is typed by LinkedInAccount and two-way bound to
                        // GroupId through Value and ValueChanged.
                        item.OpenComponent<AutomaBrowserGroupSelect<LinkedInAccount>>(21);
                        item.AddComponentParameter(22, "Value", GroupId);
                        item.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<int>(this, value => GroupId = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(25);
                    grid.AddComponentParameter(26, "md", 6);
                    grid.AddAttribute(27, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<AppLanguageSelect>(28);
                        item.AddComponentParameter(29, "Value", Language);
                        item.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Language = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(32);
                    grid.AddComponentParameter(33, "md", 6);
                    grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<AppProxySelect>(35);
                        item.AddComponentParameter(36, "Value", ProxyId);
                        item.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ProxyId = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(38, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(39);
                // Cancel closes the dialog without dispatching, so any edits held in the
                // properties are discarded with the component.
                actions.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
                actions.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(42, "取消")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(44);
                actions.AddComponentParameter(45, "Color", Color.Primary);
                // Confirm runs Submit, which dispatches the command and then closes the dialog
                // itself.
                actions.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(48, "确定")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
