/*
 * Filter contracts that share a name and display text: one holds a single value, the other a
 * minimum and maximum.
 */
namespace Welrevel.Components.MudExtensions;

public interface IPropertyFilter
{
    string Name { get; }
    string ToDisplayString(string title = null);
}
public interface IPropertyValueFilter : IPropertyFilter
{
    object Value { get; }
}
public interface IPropertyRangeFilter : IPropertyFilter
{
    object MinValue { get; }
    object MaxValue { get; }
}
