/*
 * Declares a settable column contract and a read-only property contract over T. The property
 * contract adds a field selector, title, format, name and raw type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Welrevel.Components.MudExtensions;

public interface IMudQuickPropertyColumn<T> 
{    
    MudQuickPropertyType Type { get; set; }
    TextAlign? Align { get; set; }
    Dictionary<object, string> Options { get; set; }
    TimestampType? Timestamp { get; set; }

}
public interface IMudQuickProperty<T> where T : class
{
    /// <summary>
    /// Because the selector returns object, a value-type member here is wrapped in a
    /// Convert-to-object node.
    /// </summary>
    Expression<Func<T, object>> Field { get; }
    MudQuickPropertyType Type { get; }
    string Title { get; }
    string Format { get; }
    int Md { get; }
    Dictionary<object, string> Options { get; }
    TimestampType? Timestamp { get; }

    public string Name { get; }
    public Type RawType { get; }
}
