// Stand-in for the SourceGeneration.ExcelUtilities package (not served by the registry). No present caller
// exports a spreadsheet, so only the attribute the data classes carry is here.
namespace SourceGeneration.ExcelUtilities;

/// <summary>Leaves the property out of spreadsheet export.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class ExcelIgnoreAttribute : Attribute;
