/*
 * Renders an account as a small avatar followed by its display name, wrapped in a tooltip that
 * shows the account's full display name. Account may be null: the tooltip and the name then fall
 * back to fixed texts and the avatar stays empty. Style is applied to the inner row that holds the
 * avatar and name, not to the tooltip.
 */
using Norvilio.OmniMarket.Aggregation.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace Norvilio.OmniMarket.Aggregation.Components.Shared
{
    public class BrowserAccountAvatar : ComponentBase
    {
        /// <summary>
        /// Null is allowed. Every use below goes through the null-conditional operator.
        /// </summary>
        [Parameter]
        public AggregationAccount Account { get; set; }

        [Parameter]
        public string Style { get; set; }

        [Inject]
        private AggregationBrowserFactory Factory { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudTooltip>(0);
            __builder.AddComponentParameter(1, "Placement", (object)Placement.Right);
            __builder.AddAttribute(2, "TooltipContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent<MudText>(3);
                __builder2.AddComponentParameter(4, "Typo", (object)Typo.body2);
                // white-space:pre keeps any line breaks and spacing in the full name as written,
                // instead of collapsing them.
                __builder2.AddComponentParameter(5, "Style", (object)"white-space:pre");
                __builder2.AddComponentParameter(6, "Align", (object)Align.Left);
                __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                    // The fallback text is shown when Account is null or ToDisplayFullName returns
                    // null.
                    __builder3.AddContent(8, Account?.ToDisplayFullName() ?? "未找到账号信息，可能已经被删除");
                }));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(9, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent<MudStack>(10);
                // The caller's Style sizes or positions this row, while the tooltip wraps it
                // unchanged.
                __builder2.AddComponentParameter(11, "Style", (object)Style);
                __builder2.AddComponentParameter(12, "Row", (object)true);
                __builder2.AddComponentParameter(13, "AlignItems", (object)AlignItems.Center);
                __builder2.AddComponentParameter(14, "Spacing", (object)2);
                __builder2.AddAttribute(15, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.OpenComponent<MudAvatar>(16);
                    __builder3.AddComponentParameter(17, "Size", (object)Size.Small);
                    __builder3.AddAttribute(18, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                        // _url is null when Account is null. IsNullOrWhiteSpace treats that the
                        // same as a blank URL, so no image is added.
                        var _url = Account?.GetAvatarUrl();
                        if (!string.IsNullOrWhiteSpace(_url))
                        {
                            __builder4.OpenComponent<MudImage>(19);
                            __builder4.AddComponentParameter(20, "crossorigin", (object)"anonymous");
                            __builder4.AddComponentParameter(21, "Src", (object)_url);
                            __builder4.CloseComponent();
                        }
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(22, "\r\n            ");
                    __builder3.OpenComponent<MudText>(23);
                    __builder3.AddComponentParameter(24, "Typo", (object)Typo.body2);
                    __builder3.AddComponentParameter(25, "Class", (object)"text-overflow-ellipsis");
                    __builder3.AddAttribute(26, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                        // The fallback text covers both a null Account and a null display name.
                        __builder4.AddContent(27, Account?.ToDisplayName() ?? "未知账号");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
