/*
 * Describes one person record produced by a LinkedIn task, with every field a nullable string.
 * Fields carry Display labels, and ExcelIgnore keeps AvatarUrl out of Excel output.
 */
namespace Norvilio.OmniMarket.LinkedIn;

using SourceGeneration.ExcelUtilities;
using SourceGeneration.Reflection;
using System.ComponentModel.DataAnnotations;

[SourceReflection]
partial class LinkedInDataPeople : AutomaTaskDataItem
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

    [Display(Name = "位置")]
    public string? Location { get; set; }

    [Display(Name = "就职")]
    public string? Job { get; set; }

    /// <summary>
    /// Unlike the other fields, this has neither a Display label nor ExcelIgnore.
    /// </summary>
    public string? Insights { get; set; }
}
