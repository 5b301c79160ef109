/*
 * Routes "/code" to a searchable, read-only table of regions, rendered inside CodeTableLayout. A
 * text field reports each keystroke to Search, which stores the keyword; because the callback
 * targets this component, Blazor re-renders afterwards and the grid re-applies the Filter quick
 * filter against that keyword. Columns are added through AddColumn, which wraps each column in its
 * own render region so its fixed sequence numbers stay valid. Sorting, per-column filtering and
 * grouping are all turned off, so the keyword is the only way to narrow the list.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Rendering;
using TextAlign = Welrevel.Components.MudExtensions.TextAlign;

#pragma warning disable BL0005,CS0169

namespace Norvilio.OmniMarket.CodeTables.Components;

/// <summary>
/// 国家与地区查询
/// </summary>
[Layout(typeof(CodeTableLayout))]
[Route("/code")]
public class RegionPage : ComponentBase
{
    private const string SearchIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    /// <summary>
    /// Shared between Search (writer) and Filter (reader); null or whitespace means no filtering.
    /// </summary>
    private string _keyword;
    private MudDataGrid<Region> GridRef;
    /// <summary>
    /// The full item set handed to the grid; the search narrows what is shown through QuickFilter
    /// and never replaces this collection.
    /// </summary>
    private IEnumerable<Region> Regions = Region.All;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            // 标题与搜索框
            container.OpenComponent<MudStack>(3);
            container.AddComponentParameter(4, "Row", true);
            container.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Center);
            container.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(7);
                header.AddComponentParameter(8, "Typo", Typo.h6);
                header.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "国家与地区查询 (数据来自ISO-3166国际标准)")));
                header.CloseComponent();

                header.OpenComponent<MudSpacer>(11);
                header.CloseComponent();

                header.OpenComponent<MudTextField<string>>(12);
                header.AddComponentParameter(13, "AdornmentIcon", SearchIcon);
                header.AddComponentParameter(14, "Placeholder", "输入查询关键字");
                header.AddComponentParameter(15, "Adornment", Adornment.Start);
                header.AddComponentParameter(16, "Margin", Margin.Dense);
                header.AddComponentParameter(17, "Variant", Variant.Outlined);
                header.AddComponentParameter(18, "Clearable", true);
                header.AddComponentParameter(19, "Immediate", true);
                // Created with this as the receiver, so after Search runs the component re-renders
                // and the grid re-evaluates its quick filter; with Immediate set this happens as
                // text is typed.
                header.AddComponentParameter(20, "TextChanged", EventCallback.Factory.Create<string>(this, Search));
                header.CloseComponent();
            }));
            container.CloseComponent();

            // 数据表格
            container.OpenComponent<MudDataGrid<Region>>(21);
            container.AddComponentParameter(22, "Items", Regions);
            container.AddComponentParameter(23, "Class", "mt-1");
            // The grid calls this once per item to decide visibility, reading whatever _keyword
            // holds at that render.
            container.AddComponentParameter(24, "QuickFilter", (Func<Region, bool>)Filter);
            container.AddComponentParameter(25, "FixedHeader", true);
            container.AddComponentParameter(26, "Elevation", 0);
            container.AddComponentParameter(27, "Height", "calc(100vh - 140px)");
            container.AddComponentParameter(28, "SortMode", SortMode.None);
            container.AddComponentParameter(29, "Filterable", false);
            container.AddComponentParameter(30, "Groupable", false);
            container.AddAttribute(31, "Columns", (RenderFragment)(columns =>
            {
                // Each call gets its own outer sequence number (32 to 38), which must stay fixed
                // per column so Blazor's diffing matches columns across renders.
                AddColumn(columns, 32, x => x.ChinessName, null, "width:350px");
                AddColumn(columns, 33, x => x.Name, null, "width:350px");
                AddColumn(columns, 34, x => x.ISO, TextAlign.Center, "max-width:50px");
                AddColumn(columns, 35, x => x.ISO3, TextAlign.Center, "max-width:50px");
                AddColumn(columns, 36, x => x.Fips, TextAlign.Center, "max-width:50px");
                AddColumn(columns, 37, x => x.Phone, TextAlign.Center, "max-width:50px");
                AddColumn(columns, 38, x => x.Tld, TextAlign.Center, "max-width:50px");
            }));
            container.AddComponentReferenceCapture(39, grid => GridRef = (MudDataGrid<Region>)grid);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one text column bound to a Region property, with optional alignment and an inline
    /// style. The caller's sequence opens a region, so the inner sequences 0 to 3 are local to it
    /// and can repeat across calls without clashing.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, Expression<Func<Region, string>> property, TextAlign? align, string style)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudQuickPropertyColumn<Region, string>>(0);
        builder.AddComponentParameter(1, "Property", property);
        // When align is null the parameter is skipped and the column keeps the grid's default
        // alignment; skipping sequence 2 is fine because sequences only need to increase.
        if (align.HasValue)
        {
            builder.AddComponentParameter(2, "Align", align);
        }

        builder.AddComponentParameter(3, "Style", style);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void Search(string keyword)
    {
        _keyword = keyword;
    }

    private bool Filter(Region region)
    {
        // An empty, null or whitespace-only keyword, including after the clear button, shows every
        // region.
        if (string.IsNullOrWhiteSpace(_keyword))
        {
            return true;
        }

        // A region is kept if any of the seven fields contains the keyword as an ordinal,
        // case-sensitive substring; for example "CN" matches a field holding "CN" but "cn" does
        // not.
        return region.ChinessName.Contains(_keyword)
               || region.Name.Contains(_keyword)
               || region.ISO.Contains(_keyword)
               || region.Phone.Contains(_keyword)
               || region.ISO3.Contains(_keyword)
               || region.Fips.Contains(_keyword)
               || region.Tld.Contains(_keyword);
    }
#pragma warning restore CS0169
}
