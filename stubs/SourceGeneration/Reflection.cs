// Stand-in for the SourceGeneration.Reflection package (not served by the registry): the type info is read
// through System.Reflection at run time.
using System.Reflection;

namespace SourceGeneration.Reflection;

/// <summary>Marks a type whose members callers read through <see cref="SourceReflector"/>.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
public sealed class SourceReflectionAttribute : Attribute;

public enum SourceAccessibility
{
    Private,
    PrivateProtected,
    Protected,
    Internal,
    ProtectedInternal,
    Public,
}

public static class SourceReflector
{
    public static SourceTypeInfo GetRequiredType<T>(bool allowRuntimeReflection = false) => GetRequiredType(typeof(T), allowRuntimeReflection);

    /// <summary>Without <paramref name="allowRuntimeReflection"/>, only [SourceReflection] types and enums are accepted.</summary>
    public static SourceTypeInfo GetRequiredType(Type type, bool allowRuntimeReflection = false) =>
        allowRuntimeReflection || type.IsEnum || type.IsDefined(typeof(SourceReflectionAttribute), true)
            ? new SourceTypeInfo(type)
            : throw new InvalidOperationException($"{type.FullName} is not marked [SourceReflection].");
}

public sealed class SourceTypeInfo(Type type)
{
    public Type Type { get; } = type;

    public IReadOnlyList<SourceFieldInfo> DeclaredFields { get; } = type
        .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
        .Select(x => new SourceFieldInfo(x)).ToArray();

    public IEnumerable<SourcePropertyInfo> GetProperties() => Type
        .GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
        .Where(x => x.GetIndexParameters().Length == 0)
        .Select(x => new SourcePropertyInfo(x));
}

public sealed class SourceFieldInfo(FieldInfo field)
{
    public FieldInfo FieldInfo { get; } = field;
    public string Name => FieldInfo.Name;
    public bool IsStatic => FieldInfo.IsStatic;
    public object? GetValue(object? instance) => FieldInfo.GetValue(instance);
}

public sealed class SourcePropertyInfo(PropertyInfo property)
{
    public PropertyInfo PropertyInfo { get; } = property;
    public string Name => PropertyInfo.Name;
    public Type PropertyType => PropertyInfo.PropertyType;
    public bool CanRead => PropertyInfo.CanRead;
    public bool IsStatic => (PropertyInfo.GetMethod ?? PropertyInfo.SetMethod)!.IsStatic;

    /// <summary>The widest accessibility of the accessors.</summary>
    public SourceAccessibility Accessibility => new[] { PropertyInfo.GetMethod, PropertyInfo.SetMethod }
        .Where(x => x is not null).Max(x => x!.IsPublic ? SourceAccessibility.Public
            : x.IsFamilyOrAssembly ? SourceAccessibility.ProtectedInternal
            : x.IsAssembly ? SourceAccessibility.Internal
            : x.IsFamily ? SourceAccessibility.Protected
            : x.IsFamilyAndAssembly ? SourceAccessibility.PrivateProtected
            : SourceAccessibility.Private);
}
