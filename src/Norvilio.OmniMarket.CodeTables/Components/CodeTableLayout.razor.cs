/*
 * Builds a layout that nests inside AppLayout and pushes two pieces of content into named
 * sections: a title row with an icon and heading into "AppTitle", and a button linking to the
 * region lookup page into "AppToolBar". It then renders the routed page's Body below them. Both
 * SectionContent blocks appear only where a matching SectionOutlet is placed, so this layout adds
 * no visible chrome of its own.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

#pragma warning disable BL0005,CS0169

namespace Norvilio.OmniMarket.CodeTables.Components;

/// <summary>
/// 工具
/// </summary>
[Layout(typeof(global::Norvilio.OmniMarket.Components.AppLayout))]
public class CodeTableLayout : LayoutComponentBase
{
    /// <summary>
    /// Raw SVG child markup handed to MudIcon as its Icon value; MudIcon renders it inside its own
    /// svg element, so the string carries no outer svg tag.
    /// </summary>
    private const string ToolIcon =
        "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M7,9H2V7h5V9z M7,12H2v2h5V12z M20.59,19l-3.83-3.83C15.96,15.69,15.02,16,14,16c-2.76,0-5-2.24-5-5s2.24-5,5-5s5,2.24,5,5 c0,1.02-0.31,1.96-0.83,2.75L22,17.59L20.59,19z M17,11c0-1.65-1.35-3-3-3s-3,1.35-3,3s1.35,3,3,3S17,12.65,17,11z M2,19h10v-2H2 V19z\"/></g>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // 标题栏
        builder.OpenComponent<SectionContent>(0);
        // The name must match a SectionOutlet's SectionName exactly, or the title content is
        // silently not shown anywhere.
        builder.AddComponentParameter(1, "SectionName", "AppTitle");
        // ChildContent is passed as a RenderFragment lambda, so the nested builder (title, then
        // stack, then text) writes into the section's content rather than into this layout's own
        // tree.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudStack>(3);
            title.AddComponentParameter(4, "Row", true);
            title.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Center);
            title.AddComponentParameter(6, "Justify", (Justify?)Justify.FlexStart);
            title.AddAttribute(7, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudIcon>(8);
                stack.AddComponentParameter(9, "Icon", ToolIcon);
                stack.CloseComponent();

                stack.OpenComponent<MudText>(10);
                stack.AddComponentParameter(11, "Typo", Typo.h6);
                stack.AddComponentParameter(12, "Style", "font-size:18px");
                stack.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "常用工具")));
                stack.CloseComponent();
            }));
            title.CloseComponent();
        }));
        builder.CloseComponent();

        // 工具栏
        builder.OpenComponent<SectionContent>(15);
        // A separate section from the title, so the toolbar content lands in a different outlet
        // even though both come from this one render pass.
        builder.AddComponentParameter(16, "SectionName", "AppToolBar");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(18);
            toolbar.AddComponentParameter(19, "IconColor", Color.Primary);
            // Points at the route that RegionPage declares, so this button navigates to that page.
            toolbar.AddComponentParameter(20, "Href", "/code");
            toolbar.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, "国家地区查询")));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        // Emits the page that uses this layout after both sections, so section content and page
        // content are produced in the same render.
        builder.AddContent(23, Body);
    }
}
