/*
 * Describes one company record produced by a LinkedIn task, with every field a nullable string so
 * any of them may be absent. Display attributes give each field a label, and ExcelIgnore leaves
 * the avatar link out of Excel output.
 */
namespace Norvilio.OmniMarket.LinkedIn;

using SourceGeneration.ExcelUtilities;
using SourceGeneration.Reflection;
using System.ComponentModel.DataAnnotations;

[SourceReflection]
partial class LinkedInDataCompany : AutomaTaskDataItem
{
    [Display(Name = "名称")]
    public string? Name { get; set; }

    [Display(Name = "ID")]
    public string? Urn { get; set; }

    [Display(Name = "链接")]
    public string? Url { get; set; }

    [Display(Name = "摘要")]
    public string? Summary { get; set; }

    [ExcelIgnore]
    public string? AvatarUrl { get; set; }

    [Display(Name = "描述")]
    public string? Description { get; set; }

    [Display(Name = "关注者")]
    public string? Followers { get; set; }
}
