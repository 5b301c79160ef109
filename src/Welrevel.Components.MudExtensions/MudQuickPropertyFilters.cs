/*
 * Keeps a list of named property filters, each either a single value or a min/max range, and turns
 * them into a LINQ predicate over an entity type and into a readable summary. Callers change the
 * set through SetValue, SetMinValue and SetMaxValue, which add, update or drop filters by property
 * name so that cleared values leave no entry. GetExpression matches each filter to a public
 * readable instance property found by MudQuickPropertyReflector, which caches that metadata per
 * type. It builds one comparison per active value or bound and joins them with AndAlso.
 * ApplyFilter runs that predicate on a queryable or, compiled, on an in-memory sequence.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using SourceGeneration.Reflection;

namespace Welrevel.Components.MudExtensions;

/// <summary>
/// Base for every filter held by MudQuickPropertyFilters. Name is compared with ordinal string
/// equality against property names, and Clone must return a separate instance so that the
/// collection's Clone does not share filter objects.
/// </summary>
public abstract class PropertyFilter : IPropertyFilter
{
    public required string Name { get; set; }

    public abstract PropertyFilter Clone();

    /// <summary>
    /// Returns null when the filter has nothing to show; a non-null title replaces Name in the
    /// text.
    /// </summary>
    public abstract string? ToDisplayString(string? title = null);
}

public partial class PropertyValueFilter<T> : PropertyFilter, IPropertyValueFilter
{
    public T? Value { get; set; }

    /// <summary>
    /// Exposes Value as object so non-generic code, such as GetExpression and the collection's
    /// ToDisplayString, can read it without knowing T.
    /// </summary>
    object? IPropertyValueFilter.Value => Value;

    public override PropertyFilter Clone()
    {
        // Value is copied by assignment, so for a reference-type T both filters point at the same
        // object.
        return new PropertyValueFilter<T>
        {
            Name = Name,
            Value = Value
        };
    }

    public override string? ToDisplayString(string? title = null)
    {
        if (Value == null)
        {
            return null;
        }

        // Strings get the "contains" wording, which matches the Contains-based predicate built for
        // string filters. Bools are shown as yes/no words, and any other value uses its ToString
        // with "equals" wording.
        return Value switch
        {
            string stringValue => $"{title ?? Name} 包含 {stringValue}",
            bool boolValue => $"{title ?? Name} 等于 {(boolValue ? "是" : "否")}",
            _ => $"{title ?? Name} 等于 {Value}"
        };
    }
}

public class PropertyRangeFilter<T> : PropertyFilter, IPropertyRangeFilter
{
    public T? MinValue { get; set; }

    public T? MaxValue { get; set; }

    object? IPropertyRangeFilter.MinValue => MinValue;

    object? IPropertyRangeFilter.MaxValue => MaxValue;

    public override PropertyFilter Clone()
    {
        return new PropertyRangeFilter<T>
        {
            Name = Name,
            MinValue = MinValue,
            MaxValue = MaxValue
        };
    }

    public override string? ToDisplayString(string? title = null)
    {
        // A range with neither bound set produces no text, so it drops out of any summary.
        if (MinValue == null && MaxValue == null)
        {
            return null;
        }

        var sb = new System.Text.StringBuilder();
        sb.Append($"{title ?? Name} ");
        // Worked example: with Name "Age", Min 1 and Max 5 the text is "Age 大于等于 1 且 小于等于 5"; with
        // only Max 5 it is "Age 小于等于 5". The joining word is appended only when both bounds exist.
        if (MinValue != null)
        {
            sb.Append($"大于等于 {MinValue}");
            if (MaxValue != null)
            {
                sb.Append($" 且 ");
            }
        }

        if (MaxValue != null)
        {
            sb.Append($"小于等于 {MaxValue}");
        }

        return sb.ToString();
    }
}

public class MudQuickPropertyFilters : IEnumerable<PropertyFilter>
{
    /// <summary>
    /// Filters keep insertion order. The Set methods find the first filter with the given name and
    /// cast it to the expected generic type; if that cast fails, a new filter is added beside the
    /// existing one.
    /// </summary>
    private readonly List<PropertyFilter> _filters;

    public MudQuickPropertyFilters()
    {
        _filters = [];
    }

    public MudQuickPropertyFilters(IEnumerable<PropertyFilter> filters)
    {
        // Copies the sequence into a new list, so later changes to the source do not affect this
        // set; the filter objects themselves are shared.
        _filters = [.. filters];
    }

    public int Count => _filters.Count;

    public void Clear()
    {
        _filters.Clear();
    }

    public PropertyFilter this[int index] => _filters[index];

    /// <summary>
    /// Returns null only when the set is empty. If every filter yields no text, string.Join over
    /// the empty list returns an empty string. Each item is wrapped in parentheses and the items
    /// are joined with " 同时 ".
    /// </summary>
    internal string? ToDisplayString<T>(List<MudQuickPropertyFilter<T>> fields) where T : class
    {
        if (_filters.Count == 0)
        {
            return null;
        }

        var items = new List<string>();
        foreach (var filter in _filters)
        {
            // When no field matches, the title falls back to the filter's own name.
            var field = fields.FirstOrDefault(x => x.Name == filter.Name);
            string? value = null;
            var title = field?.Title ?? filter.Name;
            if (filter is IPropertyValueFilter valueFilter)
            {
                if (valueFilter.Value == null)
                {
                    value = null;
                }
                else if (field?.Type == MudQuickPropertyType.Options && field.Options != null)
                {
                    // The lookup is keyed by the stored value, such as a boxed enum member; when
                    // the key is absent optionValue stays null and the raw value is shown instead.
                    field.Options.TryGetValue(valueFilter.Value, out var optionValue);
                    value = $"{title ?? valueFilter.Name} 等于 {optionValue ?? valueFilter.Value}";
                }
                else if (valueFilter.Value is string stringValue)
                {
                    value = $"{title ?? valueFilter.Name} 包含 {stringValue}";
                }
                else if (valueFilter.Value is bool boolValue)
                {
                    value = $"{title ?? valueFilter.Name} 等于 {(boolValue ? "是" : "否")}";
                }
                else
                {
                    value = $"{title ?? valueFilter.Name} 等于 {valueFilter.Value}";
                }
            }
            else if (filter is IPropertyRangeFilter rangeFilter)
            {
                if (rangeFilter.MinValue == null && rangeFilter.MaxValue == null)
                {
                    value = null;
                }
                else
                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append($"{title ?? rangeFilter.Name} ");
                    if (rangeFilter.MinValue != null)
                    {
                        // Long values on timestamp fields are rendered as local date strings;
                        // other values use their ToString.
                        var minValueString = GetValueString<T, T>(field, rangeFilter, rangeFilter.MinValue);
                        sb.Append($"大于等于 {minValueString}");

                        if (rangeFilter.MaxValue != null)
                        {
                            sb.Append($" 且 ");
                        }
                    }

                    if (rangeFilter.MaxValue != null)
                    {
                        var maxValueString = GetValueString<T, T>(field, rangeFilter, rangeFilter.MaxValue);
                        sb.Append($"小于等于 {maxValueString}");
                    }

                    value = sb.ToString();
                }
            }

            if (value != null)
            {
                items.Add($"( {value} )");
            }
        }

        return string.Join(" 同时 ", items);
    }

    /// <summary>
    /// Resolved once for all expressions. In compiled in-memory use this overload compares
    /// ordinally and is case-sensitive, while query providers translate it in their own way.
    /// </summary>
    static readonly MethodInfo ContainsMethod = typeof(string).GetMethod("Contains", [typeof(string)])!;

    /// <summary>
    /// Returns the input unchanged when no filter produces a condition.
    /// </summary>
    public IQueryable<T> ApplyFilter<T>(IQueryable<T> items)
    {
        var expression = GetExpression<T>();
        if (expression == null)
        {
            return items;
        }

        return items.Where(expression);
    }

    public IEnumerable<T> ApplyFilter<T>(IEnumerable<T> items)
    {
        var expression = GetExpression<T>();
        if (expression == null)
        {
            return items;
        }

        // A sequence that is really an IQueryable keeps the expression tree so its provider can
        // translate it. Anything else gets the tree compiled to a delegate, and that compile
        // happens on every call.
        if (items is IQueryable<T> queryable)
        {
            return queryable.Where(expression);
        }

        return items.Where(expression.Compile());
    }

    public Expression<Func<T, bool>>? GetExpression<T>()
    {
        if (_filters.Count == 0)
        {
            return null;
        }

        // Field metadata is cached per type, so only the first call for a type reflects over its
        // properties.
        var fields = MudQuickPropertyReflector.GetFields(typeof(T));
        var parameter = Expression.Parameter(typeof(T), "x");

        var items = new List<Expression>();
        foreach (var filter in _filters)
        {
            var field = fields.FirstOrDefault(x => x.Name == filter.Name);
            if (field == null) continue;
            // A string filter whose value is null or blank fails this test. A null value is
            // skipped entirely, but a non-null blank string reaches the equality branch below.
            if (filter is PropertyValueFilter<string> valueFilter && !string.IsNullOrWhiteSpace(valueFilter.Value))
            {
                // The null check comes first so compiled in-memory evaluation does not call
                // Contains on a null property. Worked example: value "  abc " gives x.P != null &&
                // x.P.Contains("abc") after trimming.
                var item = Expression.AndAlso
                (
                    Expression.NotEqual
                    (
                        Expression.Property(parameter, filter.Name),
                        Expression.Constant(null, typeof(string))
                    ),
                    Expression.Call
                    (
                        Expression.Property(parameter, filter.Name),
                        ContainsMethod,
                        Expression.Constant(valueFilter.Value.Trim(), field.RawType ?? typeof(string))
                    )
                );
                items.Add(item);
            }
            else if (filter is IPropertyValueFilter objectValueFilter && objectValueFilter.Value != null)
            {
                // The constant is typed as the property type so both operands of Equal match. For
                // example, a boxed 5 on an int? property becomes a constant of type int?.
                var item = Expression.Equal
                (
                    Expression.Property(parameter, filter.Name),
                    Expression.Constant(objectValueFilter.Value, field.RawType ?? objectValueFilter.Value.GetType())
                );
                items.Add(item);
            }
            else if (filter is IPropertyRangeFilter rangeFilter)
            {
                // Each bound adds its own comparison, so a range with only a minimum becomes just
                // x.P >= min.
                if (rangeFilter.MinValue != null)
                {
                    var item = Expression.GreaterThanOrEqual
                    (
                        Expression.Property(parameter, filter.Name),
                        Expression.Constant(rangeFilter.MinValue, field.RawType ?? rangeFilter.MinValue.GetType())
                    );
                    items.Add(item);
                }

                if (rangeFilter.MaxValue != null)
                {
                    var item = Expression.LessThanOrEqual
                    (
                        Expression.Property(parameter, filter.Name),
                        Expression.Constant(rangeFilter.MaxValue, field.RawType ?? rangeFilter.MaxValue.GetType())
                    );
                    items.Add(item);
                }
            }
        }

        // No conditions means no predicate, and ApplyFilter then returns its input as is.
        if (items.Count == 0)
        {
            return null;
        }
        else if (items.Count == 1)
        {
            return Expression.Lambda<Func<T, bool>>(items[0], parameter);
        }
        else
        {
            // Folds left in list order, so conditions a, b and c become (a AndAlso b) AndAlso c.
            Expression? predicate = null;
            foreach (var item in items)
            {
                if (predicate == null)
                {
                    predicate = item;
                }
                else
                {
                    predicate = Expression.AndAlso(predicate, item);
                }
            }

            return Expression.Lambda<Func<T, bool>>(predicate!, parameter);
        }
    }

    /// <summary>
    /// Returns default when no filter has this name or the first one found is not a
    /// PropertyValueFilter&lt;T&gt;.
    /// </summary>
    public T? GetValue<T>(string name)
    {
        var filter = _filters.FirstOrDefault(x => x.Name == name) as PropertyValueFilter<T>;
        if (filter == null)
        {
            return default;
        }

        return filter.Value;
    }

    public T? GetMinValue<T>(string name)
    {
        var filter = _filters.FirstOrDefault(x => x.Name == name) as PropertyRangeFilter<T>;
        if (filter == null)
        {
            return default;
        }

        return filter.MinValue;
    }

    public T? GetMaxValue<T>(string name)
    {
        var filter = _filters.FirstOrDefault(x => x.Name == name) as PropertyRangeFilter<T>;
        if (filter == null)
        {
            return default;
        }

        return filter.MaxValue;
    }

    /// <summary>
    /// Null or whitespace strings act as "clear": an existing filter is removed and none is added.
    /// Worked example: SetValue("Name", "x") adds a filter, and SetValue("Name", " ") then removes
    /// it.
    /// </summary>
    public void SetValue<T>(string name, T? value)
    {
        var filter = _filters.FirstOrDefault(x => x.Name == name) as PropertyValueFilter<T>;
        if (filter != null)
        {
            if (value == null || (value is string str && string.IsNullOrWhiteSpace(str)))
            {
                _filters.Remove(filter);
                return;
            }

            filter.Value = value;
        }
        else
        {
            if (value != null)
            {
                if (value is string str)
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        _filters.Add(new PropertyValueFilter<T> { Name = name, Value = value });
                    }
                }
                else
                {
                    _filters.Add(new PropertyValueFilter<T> { Name = name, Value = value });
                }
            }
        }
    }

    /// <summary>
    /// Clearing the minimum removes the whole filter only when the maximum is also null; otherwise
    /// MinValue is set to null and the filter stays. Worked example: with Min 1 and Max 5,
    /// SetMinValue(null) leaves a filter with only Max 5.
    /// </summary>
    public void SetMinValue<T>(string name, T? value)
    {
        var filter = _filters.FirstOrDefault(x => x.Name == name) as PropertyRangeFilter<T>;
        if (filter != null)
        {
            if (value == null && filter.MaxValue == null)
            {
                _filters.Remove(filter);
                return;
            }

            filter.MinValue = value;
        }
        else
        {
            if (value != null)
            {
                _filters.Add(new PropertyRangeFilter<T> { Name = name, MinValue = value });
            }
        }
    }

    /// <summary>
    /// Mirrors SetMinValue with the roles of the two bounds swapped.
    /// </summary>
    public void SetMaxValue<T>(string name, T? value)
    {
        var filter = _filters.FirstOrDefault(x => x.Name == name) as PropertyRangeFilter<T>;
        if (filter != null)
        {
            if (value == null && filter.MinValue == null)
            {
                _filters.Remove(filter);
                return;
            }

            filter.MaxValue = value;
        }
        else
        {
            if (value != null)
            {
                _filters.Add(new PropertyRangeFilter<T> { Name = name, MaxValue = value });
            }
        }
    }

    #region IEnumerable

    public IEnumerator<PropertyFilter> GetEnumerator()
    {
        return _filters.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return _filters.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Each filter is cloned, so changing a filter in the copy leaves this set untouched.
    /// </summary>
    public MudQuickPropertyFilters Clone()
    {
        return new MudQuickPropertyFilters(this.Select(x => x.Clone()));
    }

    /// <summary>
    /// The milliseconds formatter is used when Timestamp is Milliseconds or Date, and the seconds
    /// formatter for any other non-null Timestamp. Values that are not long, or fields without a
    /// Timestamp, fall back to ToString.
    /// </summary>
    internal static string GetValueString<T, TValue>(MudQuickPropertyFilter<TValue>? field, IPropertyRangeFilter rangeFilter, object raw) where T : class where TValue : class
    {
        if (field?.Timestamp != null && raw is long dt)
        {
            return field.Timestamp is TimestampType.Milliseconds or TimestampType.Date ? dt.ToUnixTimeMillisecondsLocalString() : dt.ToUnixTimeSecondsLocalString();
        }
        else
        {
            return raw.ToString()!;
        }
    }
}

/// <summary>
/// Per-property metadata built by MudQuickPropertyReflector: the title comes from
/// DisplayAttribute.Name or the property name, and Options is filled only for enum properties.
/// </summary>
record MudQuickPropertyInfo
{
    public required string Name { get; set; }

    public required string Title { get; set; }

    public required Type RawType { get; set; }

    public MudQuickPropertyType Type { get; set; } = MudQuickPropertyType.Text;

    public Dictionary<object, string>? Options { get; set; }

    public string? Format { get; set; }
}

static class MudQuickPropertyReflector
{
    /// <summary>
    /// The cache is keyed by entity type. GetOrAdd may run the factory more than once under
    /// concurrent first calls, but only one array is stored and returned.
    /// </summary>
    static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, MudQuickPropertyInfo[]> _types = new();

    public static MudQuickPropertyInfo[] GetFields(Type type)
    {
        MudQuickPropertyInfo[] CreateFields(Type type)
        {
            var items = new List<MudQuickPropertyInfo>();
            var reflectedType = SourceReflector.GetRequiredType(type, true);
            // Only public, readable, non-static properties become fields; all others cannot be
            // filtered.
            foreach (var property in reflectedType.GetProperties().Where(x => x.CanRead && x.Accessibility == SourceAccessibility.Public && !x.IsStatic))
            {
                var fieldType = MudQuickPropertyType.Default;
                Dictionary<object, string>? fieldOptions = null;
                // A long or long? marked with TimestampAttribute or DataType.DateTime is edited as
                // a date-time; an unmarked long maps to the integer kind.
                if (property.PropertyType == typeof(long) || property.PropertyType == typeof(long?))
                {
                    if (property.PropertyInfo.GetCustomAttribute<TimestampAttribute>() != null ||
                        property.PropertyInfo.GetCustomAttribute<DataTypeAttribute>()?.DataType == DataType.DateTime)
                    {
                        fieldType = MudQuickPropertyType.DateTime;
                    }
                    else
                    {
                        fieldType = GetFieldType(property.PropertyType, out fieldOptions);
                    }
                }
                else
                {
                    fieldType = GetFieldType(property.PropertyType, out fieldOptions);
                }

                var field = new MudQuickPropertyInfo
                {
                    Name = property.Name,
                    Title = property.PropertyInfo.GetCustomAttribute<DisplayAttribute>()?.Name ?? property.Name,
                    Format = property.PropertyInfo.GetCustomAttribute<DisplayFormatAttribute>()?.DataFormatString,
                    RawType = property.PropertyType,
                    Type = fieldType,
                    Options = fieldOptions
                };
                items.Add(field);
            }

            return items.ToArray();
        }

        return _types.GetOrAdd(type, CreateFields);
    }

    /// <summary>
    /// Maps a CLR type to an editor kind; options is non-null only for enums.
    /// </summary>
    public static MudQuickPropertyType GetFieldType(Type propertyType, out Dictionary<object, string>? options)
    {
        options = null;
        // Unwraps Nullable<T> so that, for example, int? maps the same way as int.
        if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            propertyType = propertyType.GenericTypeArguments[0];
        }

        if (propertyType == typeof(bool))
        {
            return MudQuickPropertyType.CheckBox;
        }
        else if (propertyType == typeof(int) || propertyType == typeof(long))
        {
            return MudQuickPropertyType.Ingeter;
        }
        else if (propertyType == typeof(float) || propertyType == typeof(double) || propertyType == typeof(decimal))
        {
            return MudQuickPropertyType.Floating;
        }
        else if (propertyType == typeof(DateTime))
        {
            return MudQuickPropertyType.DateTime;
        }
        else if (propertyType == typeof(DateOnly))
        {
            return MudQuickPropertyType.Date;
        }
        else if (propertyType == typeof(TimeOnly))
        {
            return MudQuickPropertyType.Time;
        }
        else if (propertyType == typeof(Guid))
        {
            return MudQuickPropertyType.Guid;
        }
        else if (propertyType.IsEnum)
        {
            options = [];
            // The static fields of an enum are its members. Each label is taken from
            // DescriptionAttribute, then DisplayAttribute.Name, then the member name.
            foreach (var field in SourceReflector.GetRequiredType(propertyType, true).DeclaredFields.Where(x => x.IsStatic))
            {
                var description = field.FieldInfo.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>()?.Description ??
                                  field.FieldInfo.GetCustomAttribute<DisplayAttribute>()?.Name ??
                                  field.Name;
                // Keys are boxed enum values, so a lookup with a value of the same enum type finds
                // its label.
                options.Add(Enum.ToObject(propertyType, field.GetValue(null)!), description);
            }

            return MudQuickPropertyType.Options;
        }

        // Every other type, including string, falls back to Text.
        return MudQuickPropertyType.Text;
    }
}
