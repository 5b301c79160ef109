/*
 * Writes task data items to an xlsx file with MiniExcel, one row per item as a title-to-value
 * dictionary.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using MiniExcelLibs;
using SourceGeneration.ExcelUtilities;

namespace Norvilio.OmniMarket.Components;

/// <summary>
/// 把任务数据导出为 xlsx：列为没有 [ExcelIgnore] 的属性，标题取 [Display]，WhenCreated（毫秒）转为本地时间。
/// </summary>
internal static class AutomaDataExporter
{
    public static Task SaveAsync<TData>(string path, IEnumerable<TData> items) where TData : AutomaTaskDataItem
    {
        // Readable public non-indexer properties form the columns. When two share a title,
        // DistinctBy keeps only the first.
        var columns = typeof(TData).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.CanRead && x.GetIndexParameters().Length == 0 && !x.IsDefined(typeof(ExcelIgnoreAttribute), true))
            .Select(x => (Property: x, Title: x.GetCustomAttribute<DisplayAttribute>()?.Name ?? x.Name))
            .DistinctBy(x => x.Title)
            .ToArray();
        // Rows are built lazily while MiniExcel writes the file.
        var rows = items.Select(item => columns.ToDictionary(x => x.Title, x => Cell(x.Property, item)));
        return MiniExcel.SaveAsAsync(path, rows, overwriteFile: true);
    }

    private static object? Cell(PropertyInfo property, object item)
    {
        var value = property.GetValue(item);
        // Only WhenCreated is converted, from milliseconds to local DateTime; a value of 0 gives
        // the Unix epoch in local time.
        return property.Name == nameof(AutomaTaskDataItem.WhenCreated) && value is long ms
            ? DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime
            : value;
    }
}
