/*
 * Builds the option list for an enum dropdown once, at initialization, by mapping each enum value
 * to the text of its Description attribute, or to its field name when it has none. Value and
 * ValueChanged form a two-way binding pair for the selected member.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SourceGeneration.Reflection;

namespace Welrevel.Components.MudExtensions;

public partial class MudEnumSelect<T> : ComponentBase where T : Enum
{
    [Parameter] 
    public String Label { get; set; }

    [Parameter] 
    public String HelperText { get; set; }

    [Parameter] 
    public String Placeholder { get; set; }

    [Parameter] 
    public Boolean Dense { get; set; }

    [Parameter] 
    public T Value { get; set; }

    [Parameter] 
    public EventCallback<T> ValueChanged { get; set; }

    private Dictionary<T, String> Items = new Dictionary<T, String>();

    protected override void OnInitialized()
    {
        var enumType = SourceReflector.GetRequiredType<T>(true);

        // Only static fields are taken, because each enum member is a static field while the
        // underlying value field is an instance field. Two members that share a value would give a
        // duplicate key, and ToDictionary throws on that.
        Items = enumType.DeclaredFields
            .Where(x => x.IsStatic)
            .ToDictionary(
                x => (T)x.GetValue(null)!, 
                x => x.FieldInfo.GetCustomAttribute<DescriptionAttribute>()?.Description ?? x.Name
            );
    }
}
