/*
 * Shows a 320-pixel-wide account list beside an area that the main window's embedded browsers
 * cover, and keeps that list and those browsers in step. Picking an item in the list stores its
 * id, looks up the matching account in State.Accounts, and tells the browsers to switch to it.
 * While an account is found, a header shows its avatar and name, an always-on switch saved through
 * DbContext, and a refresh button. OnInitialized casts App.MainWindow to EmbedBlazorWindow, which
 * Resize, Select, Refresh and the lifecycle methods then use, and places the browsers from the
 * cascading Expanded flag scaled by the zoom factor. The browsers are shown after the first
 * render, hidden on disposal and on the exit event, and shown again if exit is cancelled.
 */
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Aggregation.Components.Shared;
using Norvilio.OmniMarket.Aggregation.Services;
using Norvilio.OmniMarket.Windows;
using Lantern;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SourceGeneration.Blazor;
using System;
using System.Linq;
using System.Threading.Tasks;
using Norvilio.OmniMarket.States;

namespace Norvilio.OmniMarket.Aggregation.Components
{
    [Route("/aggregation")]
    [Authorize(Roles = "aggregation")]
    [Layout(typeof(AggregationLayout))]
    public class Main : StateComponentBase
    {
        /// <summary>
        /// Supplied by the layout. OnParametersSet compares it with _expanded so the browser margin
        /// is only recomputed when the flag actually changes.
        /// </summary>
        [CascadingParameter(Name = "Expanded")]
        public bool Expanded { get; set; }

        [Inject]
        private AggregationDbContext DbContext { get; set; }

        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private AggregationState State { get; set; }

        [Inject]
        private ILanternApp App { get; set; }

        /// <summary>
        /// Assigned once in OnInitialized. Resize is the only method that checks it for null;
        /// Select, Refresh, OnAfterRenderAsync and OnDisposeAsync dereference it directly.
        /// </summary>
        private EmbedBlazorWindow Window;

        /// <summary>
        /// Holds the Expanded value that Resize last applied. A difference from the incoming
        /// parameter is what triggers a new Resize.
        /// </summary>
        private bool _expanded = false;

        /// <summary>
        /// Id shared between the list and the browsers. SelectAccount is the account in
        /// State.Accounts with that id, or null when none matches, and null hides the header.
        /// </summary>
        private string SelectItem;

        private AggregationAccount SelectAccount;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex");
            __builder.AddAttribute(2, "style", "height:100%");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "d-flex");
            __builder.AddAttribute(5, "style", "height:100%;width:320px");
            __builder.OpenComponent<BrowserListView>(6);
            __builder.AddComponentParameter(7, "Style", (object)"height:100%;width:100%");
            // Selection changes from the list go through Select. SelectedItem is passed back in so
            // the list shows the id that OnAfterRenderAsync reads from the browsers.
            __builder.AddComponentParameter(8, "SelectedItemChanged", (object)EventCallback.Factory.Create<string>(this, Select));
            __builder.AddComponentParameter(9, "SelectedItem", (object)SelectItem);
            __builder.CloseComponent();
            __builder.AddMarkupContent(10, "\r\n        ");
            __builder.OpenComponent<MudDivider>(11);
            __builder.AddComponentParameter(12, "FlexItem", (object)true);
            __builder.AddComponentParameter(13, "Vertical", (object)true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n    ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "flex-1");
            __builder.AddAttribute(17, "style", "width:100%;height:100%;");
            // The header and its divider appear only while a matching account exists. The
            // placeholder panel below is rendered in every case.
            if (SelectAccount != null)
            {
                __builder.OpenComponent<MudStack>(18);
                __builder.AddComponentParameter(19, "Style", (object)"height:60px");
                __builder.AddComponentParameter(20, "Row", (object)true);
                __builder.AddComponentParameter(21, "AlignItems", (object)AlignItems.Center);
                __builder.AddComponentParameter(22, "Class", (object)"mx-3");
                __builder.AddComponentParameter(23, "Justify", (object)Justify.SpaceBetween);
                __builder.AddAttribute(24, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
                    __builder2.OpenComponent<MudStack>(25);
                    __builder2.AddComponentParameter(26, "Row", (object)true);
                    __builder2.AddComponentParameter(27, "AlignItems", (object)AlignItems.Center);
                    __builder2.AddAttribute(28, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                        __builder3.OpenComponent<MudAvatar>(29);
                        __builder3.AddAttribute(30, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                            // The image is added only for a non-blank URL. Otherwise the avatar
                            // renders with no content.
                            var _url = SelectAccount.GetAvatarUrl();
                            if (!string.IsNullOrWhiteSpace(_url))
                            {
                                __builder4.OpenComponent<MudImage>(31);
                                __builder4.AddComponentParameter(32, "crossorigin", (object)"anonymous");
                                __builder4.AddComponentParameter(33, "Src", (object)_url);
                                __builder4.CloseComponent();
                            }
                        }));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(34, "\r\n                    ");
                        __builder3.OpenComponent<MudText>(35);
                        __builder3.AddAttribute(36, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                            __builder4.AddContent(37, SelectAccount.ToDisplayName());
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(38, "\r\n                ");
                    __builder2.OpenComponent<MudStack>(39);
                    __builder2.AddComponentParameter(40, "Row", (object)true);
                    __builder2.AddComponentParameter(41, "AlignItems", (object)AlignItems.Center);
                    __builder2.AddAttribute(42, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                        __builder3.OpenComponent<MudSwitch<bool>>(43);
                        __builder3.AddComponentParameter(44, "Value", (object)SelectAccount.AlwaysOn);
                        // The switch shows the account's stored flag. Each toggle goes through
                        // AlwaysOnChanged, which saves the change.
                        __builder3.AddComponentParameter(45, "ValueChanged", (object)EventCallback.Factory.Create<bool>(this, AlwaysOnChanged));
                        __builder3.AddComponentParameter(46, "Color", (object)Color.Primary);
                        __builder3.AddAttribute(47, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                            __builder4.OpenComponent<MudText>(48);
                            __builder4.AddComponentParameter(49, "Typo", (object)Typo.body2);
                            __builder4.AddAttribute(50, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) => {
                                __builder5.AddMarkupContent(51, "始终保持在线");
                            }));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(52, "\r\n                    ");
                        __builder3.OpenComponent<MudButton>(53);
                        __builder3.AddComponentParameter(54, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>");
                        __builder3.AddComponentParameter(55, "IconColor", (object)Color.Primary);
                        // The cast picks the parameterless Action overload, so the click's
                        // MouseEventArgs are ignored.
                        __builder3.AddComponentParameter(56, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, (Action)Refresh));
                        __builder3.AddAttribute(57, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                            __builder4.AddMarkupContent(58, "刷新页面");
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(59, "\r\n            ");
                __builder.OpenComponent<MudDivider>(60);
                __builder.CloseComponent();
            }
            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "flex-1 d-flex justify-center align-center");
            __builder.AddAttribute(63, "style", "width:100%;height:100%");
            __builder.OpenComponent<MudStack>(64);
            __builder.AddComponentParameter(65, "AlignItems", (object)AlignItems.Center);
            __builder.AddAttribute(66, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent<MudIcon>(67);
                __builder2.AddComponentParameter(68, "Icon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H4c-1.1 0-1.99.9-1.99 2L2 22l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zM6 9h12v2H6V9zm8 5H6v-2h8v2zm4-6H6V6h12v2z\"/>");
                __builder2.AddComponentParameter(69, "Size", (object)Size.Large);
                __builder2.AddComponentParameter(70, "Color", (object)Color.Primary);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(71, "\r\n                ");
                __builder2.OpenComponent<MudText>(72);
                __builder2.AddComponentParameter(73, "Typo", (object)Typo.h6);
                __builder2.AddAttribute(74, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.AddMarkupContent(75, "请选择会话");
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(76, "\r\n                ");
                __builder2.OpenComponent<MudText>(77);
                __builder2.AddComponentParameter(78, "Typo", (object)Typo.body2);
                __builder2.AddAttribute(79, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.AddMarkupContent(80, "注意：社媒聚合客服系统尚在实验测试阶段");
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private async Task AlwaysOnChanged(bool value)
        {
            // The account object comes from State.Accounts. SaveChangesAsync writes the new flag
            // only if this DbContext instance tracks that same object.
            SelectAccount.AlwaysOn = value;

            await DbContext.SaveChangesAsync();
        }

        private void Resize()
        {
            // OnInitialized assigns Window before calling Resize. A null here therefore means
            // App.MainWindow itself was null.
            if (Window == null)
            {
                return;
            }

            // The left offset depends on Expanded, while the top offset is 61 in both cases. For
            // example, with ZoomFactor 1.5 the expanded margin is (841.5, 91.5, 0, 0) and the
            // collapsed margin is (565.5, 91.5, 0, 0).
            if (Expanded)
            {
                Window.Browsers.Margin = new Avalonia.Thickness(561 * AppState.Settings.ZoomFactor, 61 * AppState.Settings.ZoomFactor, 0, 0);
                // Recording the applied state lets OnParametersSet skip Resize until Expanded
                // changes again.
                _expanded = true;
            }
            else
            {
                Window.Browsers.Margin = new Avalonia.Thickness(377 * AppState.Settings.ZoomFactor, 61 * AppState.Settings.ZoomFactor, 0, 0);
                _expanded = false;
            }
        }

        private async Task Select(string id)
        {
            // Both fields are set before the await. The re-render that the EventCallback triggers
            // once the handler yields therefore already shows the new header.
            SelectItem = id;
            // An id with no matching account leaves SelectAccount null. The header disappears, but
            // the browsers are still asked to select that id.
            SelectAccount = State.Accounts.FirstOrDefault(x => x.Id == SelectItem);
            await Window.Browsers.SelectItemAsync(id);
        }

        private void Refresh()
        {
            // The button only exists while an account is selected, so this runs only after
            // OnInitialized has set Window.
            Window.Browsers.Refresh();
        }

        protected override void OnInitialized()
        {
            // A direct cast, so a main window of any other type throws here.
            Window = (EmbedBlazorWindow)App.MainWindow;

            // Sets the initial margin and _expanded before the first render.
            Resize();

            // The browsers are hidden when the exit event fires. The AppExitCancelEvent handler
            // below shows them again if the exit does not go ahead.
            SubscribeAction<AppExitEvent>(async () =>
            {
                await Window.Browsers.Hide();
            }, true);

            SubscribeAction<AppExitCancelEvent>(async () =>
            {
                await Window.Browsers.Show();
            }, true);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The browsers are shown only once the page has rendered. The page then takes over the
            // browsers' current selection, so returning to the page restores the previously
            // selected account.
            if (firstRender)
            {
                await Window.Browsers.Show();

                SelectItem = Window.Browsers.SelectedItem;
                SelectAccount = State.Accounts.FirstOrDefault(x => x.Id == SelectItem);
                // Fields changed inside OnAfterRenderAsync do not re-render on their own. This
                // call makes the list and header reflect the adopted selection.
                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async ValueTask OnDisposeAsync()
        {
            // Leaving the page hides the browsers. OnAfterRenderAsync shows them again the next
            // time the page renders.
            await Window.Browsers.Hide();
        }

        protected override void OnParametersSet()
        {
            // Parameters can be set many times without Expanded changing. This check limits margin
            // updates to real toggles.
            if (_expanded != Expanded)
            {
                Resize();
            }
        }
    }
}
