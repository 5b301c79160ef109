/*
 * Renders a filter form for a grid, with one cell for each entry in Properties. Each cell has a
 * bold title and one or two inputs, chosen by the entry's Type, RawType, Format and Timestamp.
 * Every input reads its shown value from Filters and writes edits back through Filters, keyed by
 * the entry's Name. An edit is stored either as a single value or as a minimum and maximum pair,
 * so Filters is the state all inputs share with the owner. BuildRenderTree wraps a MudGrid,
 * RenderFields adds one MudItem per property, and RenderField picks a select, text or numeric
 * builder; all three builders share AddInputParameters.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Welrevel.Components.MudExtensions;

public class MudQuickGridFilterForm<T> : ComponentBase
    where T : class
{
    /// <summary>
    /// These items back the select for CheckBox properties. Only true and false are offered, and
    /// clearing the select (Clearable is set in AddInputParameters) returns the value to null.
    /// </summary>
    private static readonly KeyValuePair<bool?, string>[] BooleanOptions = [new(true, "是"), new(false, "否")];

    [Parameter]
    public MudQuickPropertyFilters Filters { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter]
    public string Class { get; set; }
    /// <summary>
    /// Replaces a missing Filters with an empty instance before each render, so every Get and Set
    /// call in RenderField has an object to work on. When the owner passes none, edits live only in
    /// that new instance.
    /// </summary>
    protected override void OnParametersSet()
    {
        if(Filters == null)
        {
            Filters = new MudQuickPropertyFilters();
        }
    }

    /// <summary>
    /// 属性代集合
    /// </summary>
    [Parameter, EditorRequired]
    public IEnumerable<IMudQuickProperty<T>> Properties { get; set; } = [];

    /// <summary>
    /// Fixed to Outlined and handed to every input by AddInputParameters. It is not a parameter, so
    /// the owner cannot change it.
    /// </summary>
    Variant Variant { get; set; } = Variant.Outlined;

    /// <summary>
    /// Class goes on the outer div, while Style goes on the MudGrid itself, together with the fixed
    /// quickgrid-filter class and a spacing of 4.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Class);
        builder.OpenComponent<MudGrid>(2);
        builder.AddComponentParameter(3, "Spacing", 4);
        builder.AddComponentParameter(4, "Class", "quickgrid-filter");
        builder.AddComponentParameter(5, "Style", Style);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderFields);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Each property becomes one MudItem: full width (12 columns) from sm upward, and field.Md
    /// columns from md upward. No key is set, so the renderer matches items by position when
    /// Properties changes.
    /// </summary>
    void RenderFields(RenderTreeBuilder builder)
    {
        foreach(var field in Properties)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "sm", 12);
            builder.AddComponentParameter(2, "md", field.Md);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => RenderField(content, field)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Branches are tried in order and the first match wins. Any Type not handled below falls
    /// through to a string keyword field, and so does an Options property whose Options is null or
    /// empty. The integer, floating and date branches place min and max inputs in one RenderStack
    /// row.
    /// </summary>
    void RenderField(RenderTreeBuilder builder, IMudQuickProperty<T> field)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "font-bold pb-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(0, field.Title)));
        builder.CloseComponent();

        if(field.Type == MudQuickPropertyType.CheckBox)
        {
            RenderSelect(builder, Filters.GetValue<bool?>(field.Name), v => Filters.SetValue<bool?>(field.Name, v), BooleanOptions);
        }
        else if(field.Type == MudQuickPropertyType.Guid)
        {
            RenderTextField(builder, "输入搜索值", Filters.GetValue<Guid?>(field.Name), v => Filters.SetValue<Guid?>(field.Name, v));
        }
        else if(field.Type == MudQuickPropertyType.Ingeter)
        {
            RenderStack(builder, stack =>
            {
                // long and long? are read and written as long?; any other raw type of an Ingeter
                // property is read and written as int?.
                if(field.RawType == typeof(long) || field.RawType == typeof(long?))
                {
                    RenderNumericField(stack, "最小值", Filters.GetMinValue<long?>(field.Name), v => Filters.SetMinValue<long?>(field.Name, v));
                    RenderNumericField(stack, "最大值", Filters.GetMaxValue<long?>(field.Name), v => Filters.SetMaxValue<long?>(field.Name, v));
                }
                else
                {
                    RenderNumericField(stack, "最小值", Filters.GetMinValue<int?>(field.Name), v => Filters.SetMinValue<int?>(field.Name, v));
                    RenderNumericField(stack, "最大值", Filters.GetMaxValue<int?>(field.Name), v => Filters.SetMaxValue<int?>(field.Name, v));
                }
            });
        }
        else if(field.Type == MudQuickPropertyType.Floating)
        {
            RenderStack(builder, stack =>
            {
                // A Format starting with P or p switches to whole-number percent editing: a stored
                // 0.256 shows as 26, and typing 26 stores 0.26. Otherwise the Format is passed to
                // the field as is.
                if(field.Format?.StartsWith("P", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    RenderNumericField(stack, "最小值", GetPercentage(Filters.GetMinValue<double?>(field.Name)), v => Filters.SetMinValue<double?>(field.Name, SetPercentage(v)), AddPercentageParameters);
                    RenderNumericField(stack, "最大值", GetPercentage(Filters.GetMaxValue<double?>(field.Name)), v => Filters.SetMaxValue<double?>(field.Name, SetPercentage(v)), AddPercentageParameters);
                }
                else
                {
                    RenderNumericField(stack, "最小值", Filters.GetMinValue<double?>(field.Name), v => Filters.SetMinValue<double?>(field.Name, v), b => AddDecimalParameters(b, field.Format));
                    RenderNumericField(stack, "最大值", Filters.GetMaxValue<double?>(field.Name), v => Filters.SetMaxValue<double?>(field.Name, v), b => AddDecimalParameters(b, field.Format));
                }
            });
        }
        else if(field.Type == MudQuickPropertyType.DateTime)
        {
            RenderStack(builder, stack =>
            {
                // DateTime properties are edited directly and long properties are treated as Unix
                // timestamps. Any other raw type leaves the row empty under its title.
                if(field.RawType == typeof(DateTime) || field.RawType == typeof(DateTime?))
                {
                    RenderTextField(stack, "最小值", Filters.GetMinValue<DateTime?>(field.Name), v => Filters.SetMinValue<DateTime?>(field.Name, v), AddDateTimeParameters);
                    RenderTextField(stack, "最大值", Filters.GetMaxValue<DateTime?>(field.Name), v => Filters.SetMaxValue<DateTime?>(field.Name, v), AddDateTimeParameters);
                }
                else if(field.RawType == typeof(long) || field.RawType == typeof(long?))
                {
                    // Milliseconds and Date both use millisecond timestamps, and every other value
                    // uses seconds. A null Timestamp becomes the enum's default value and is then
                    // compared like any other.
                    if(field.Timestamp.GetValueOrDefault() is TimestampType.Milliseconds or TimestampType.Date)
                    {
                        // The cast to DateTimeOffset reads the DateTime by its Kind, treating an
                        // unspecified Kind as local time, before taking epoch milliseconds. A
                        // cleared field stores null.
                        RenderTextField(stack, "最小值", Filters.GetMinValue<long?>(field.Name)?.ToUnixTimeMillisecondsLocalDateTime(), v => Filters.SetMinValue<long?>(field.Name, v.HasValue ? ((DateTimeOffset)v).ToUnixTimeMilliseconds() : default(long?)), AddDateTimeParameters);
                        RenderTextField(stack, "最大值", Filters.GetMaxValue<long?>(field.Name)?.ToUnixTimeMillisecondsLocalDateTime(), v => Filters.SetMaxValue<long?>(field.Name, v.HasValue ? ((DateTimeOffset)v).ToUnixTimeMilliseconds() : default(long?)), AddDateTimeParameters);
                    }
                    else
                    {
                        // Same round trip in whole seconds; ToUnixTimeSeconds drops any sub-second
                        // part of the entered time.
                        RenderTextField(stack, "最小值", Filters.GetMinValue<long?>(field.Name)?.ToUnixTimeSecondsLocalDateTime(), v => Filters.SetMinValue<long?>(field.Name, v.HasValue ? ((DateTimeOffset)v).ToUnixTimeSeconds() : default(long?)), AddDateTimeParameters);
                        RenderTextField(stack, "最大值", Filters.GetMaxValue<long?>(field.Name)?.ToUnixTimeSecondsLocalDateTime(), v => Filters.SetMaxValue<long?>(field.Name, v.HasValue ? ((DateTimeOffset)v).ToUnixTimeSeconds() : default(long?)), AddDateTimeParameters);
                    }
                }
            });
        }
        else if(field.Type == MudQuickPropertyType.Options && field.Options != null && field.Options.Count > 0)
        {
            // The select's Value is whatever object Filters holds for this name, and choosing an
            // option writes that option's Key back as an object.
            RenderSelect(builder, Filters.GetValue<object>(field.Name), v => Filters.SetValue<object>(field.Name, v), field.Options);
        }
        else
        {
            RenderTextField(builder, "输入关键字", Filters.GetValue<string>(field.Name), v => Filters.SetValue<string>(field.Name, v));
        }
    }

    /// <summary>
    /// A wrapping row with centred items, so the min and max inputs sit side by side and move to
    /// separate lines when the cell is too narrow.
    /// </summary>
    static void RenderStack(RenderTreeBuilder builder, RenderFragment content)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Wrap", Wrap.Wrap);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared parameters use sequence numbers 1 to 5. Callers add their own at 6 to 8, and Value
    /// and ValueChanged at 20 and 21, so the numbers keep rising within each component. Placeholder
    /// is skipped when null, and RenderSelect relies on that.
    /// </summary>
    void AddInputParameters(RenderTreeBuilder builder, string placeholder)
    {
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Variant", Variant);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Clearable", true);
        if(placeholder != null)
        {
            builder.AddComponentParameter(5, "Placeholder", placeholder);
        }
    }

    /// <summary>
    /// ValueChanged is created with this component as its receiver. After the Filters setter runs,
    /// the form re-renders, and Value then picks up the new state from Filters.
    /// </summary>
    void RenderSelect<TValue>(RenderTreeBuilder builder, TValue value, Action<TValue> valueChanged, IEnumerable<KeyValuePair<TValue, string>> items)
    {
        builder.OpenComponent<MudSelect<TValue>>(0);
        AddInputParameters(builder, null);
        builder.AddComponentParameter(6, "Dense", true);
        builder.AddComponentParameter(20, "Value", value);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
        {
            foreach(var item in items)
            {
                content.OpenComponent<MudSelectItem<TValue>>(0);
                content.AddComponentParameter(1, "Value", item.Key);
                content.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, item.Value)));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// addParameters runs after the shared parameters. Its entries (7 and 8 for dates) must stay
    /// below 20 to keep the sequence order.
    /// </summary>
    void RenderTextField<TValue>(RenderTreeBuilder builder, string placeholder, TValue value, Action<TValue> valueChanged, Action<RenderTreeBuilder> addParameters = null)
    {
        builder.OpenComponent<MudTextField<TValue>>(0);
        AddInputParameters(builder, placeholder);
        addParameters?.Invoke(builder);
        builder.AddComponentParameter(20, "Value", value);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
        builder.CloseComponent();
    }

    void RenderNumericField<TValue>(RenderTreeBuilder builder, string placeholder, TValue value, Action<TValue> valueChanged, Action<RenderTreeBuilder> addParameters = null)
    {
        // Numeric fields also get flex-1, so the min and max inputs share the row width equally.
        builder.OpenComponent<MudNumericField<TValue>>(0);
        AddInputParameters(builder, placeholder);
        builder.AddComponentParameter(6, "Class", "flex-1");
        addParameters?.Invoke(builder);
        builder.AddComponentParameter(20, "Value", value);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
        builder.CloseComponent();
    }

    static void AddDateTimeParameters(RenderTreeBuilder builder)
    {
        // The "s" format produces sortable yyyy-MM-ddTHH:mm:ss text, which matches what a
        // datetime-local input exchanges.
        builder.AddComponentParameter(7, "Format", "s");
        builder.AddComponentParameter(8, "InputType", InputType.DateTimeLocal);
    }

    static void AddPercentageParameters(RenderTreeBuilder builder)
    {
        builder.AddComponentParameter(7, "Adornment", Adornment.End);
        builder.AddComponentParameter(8, "AdornmentText", "%");
    }

    /// <summary>
    /// Format comes from the property and may be null. Step 0.01 sets the increment used by the
    /// field's up and down controls.
    /// </summary>
    static void AddDecimalParameters(RenderTreeBuilder builder, string format)
    {
        builder.AddComponentParameter(7, "Format", format);
        builder.AddComponentParameter(8, "Step", 0.01);
    }

    /// <summary>
    /// Turns a stored fraction into a whole percent for display. For example, 0.125 becomes 12.5,
    /// and Math.Round's default to-even rounding gives 12, so values finer than one percent cannot
    /// be shown or entered.
    /// </summary>
    int? GetPercentage(double? value)
    {
        if(value == null)
        {
            return default(int?);
        }
        return (int)Math.Round(value.Value * 100);
    }
    /// <summary>
    /// Inverse of GetPercentage: 12 becomes 0.12, and null stays null, so clearing the field writes
    /// null to Filters.
    /// </summary>
    double? SetPercentage(int? value)
    {
        if(value == null)
        {
            return default(double?);
        }
        return value.Value / 100.0;
    }
}
