/*
 * Lists the kinds a quick property can take.
 */
using System;

namespace Welrevel.Components.MudExtensions;

public enum MudQuickPropertyType
{
    Default,
    Text,
    TextMultiline,
    CheckBox,
    Ingeter,
    Floating,
    Date,
    Time,
    DateTime,
    Guid,
    Options,
    /// <summary>
    /// Timestamp has the same underlying value as DateTime, so the two compare equal.
    /// </summary>
    Timestamp = DateTime,
}
