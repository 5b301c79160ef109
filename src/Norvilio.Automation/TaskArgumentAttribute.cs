/*
 * Attribute for properties only, holding the display name of a task argument and whether it is
 * required.
 */
namespace Norvilio.Automation;

/// <summary>
/// 任务参数，显示在任务详情中。
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class TaskArgumentAttribute(string displayName, bool isRequired) : Attribute
{
    public string DisplayName { get; } = displayName;

    /// <summary>
    /// 任务是否必须有该参数。
    /// </summary>
    public bool IsRequired { get; } = isRequired;
}
