/*
 * Holds one Google search hit on a LinkedIn member page as a task data item. Every field is an
 * optional string with a Chinese Display name.
 */
namespace Norvilio.OmniMarket.LinkedIn;

using SourceGeneration.Reflection;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// 通过 Google 站内搜索找到的领英会员主页。
/// </summary>
[SourceReflection]
partial class LinkedInDataSearchGooglePeople : AutomaTaskDataItem
{
    [Display(Name = "关键词")]
    public string? Keyword { get; set; }

    [Display(Name = "会员")]
    public string? Member { get; set; }

    [Display(Name = "地区")]
    public string? Region { get; set; }

    [Display(Name = "职位")]
    public string? Job { get; set; }

    [Display(Name = "标题")]
    public string? Title { get; set; }

    [Display(Name = "摘要")]
    public string? Summary { get; set; }

    [Display(Name = "链接")]
    public string? Link { get; set; }
}
