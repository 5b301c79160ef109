/*
 * Declared in System.Linq so these helpers are in scope wherever LINQ is imported; they remove by
 * predicate, apply an action to each item, and split a list into groups.
 */
namespace System.Linq;

public static class IListExtensions
{
    /// <summary>
    /// 从列表中移除满足指定条件的所有元素，并返回移除的数量。
    /// </summary>
    /// <typeparam name="T">列表中元素的类型。</typeparam>
    /// <param name="list">要从中移除元素的列表。</param>
    /// <param name="predicate">用于确定元素是否应被移除的条件表达式。</param>
    /// <returns>被移除的元素数量。</returns>
    public static int Remove<T>(this IList<T> list, Func<T, bool> predicate)
    {
        var count = 0;
        // Matches are copied with ToList first so the list is not changed while it is enumerated;
        // each match then removes the first equal element.
        foreach (var item in list.Where(predicate).ToList())
        {
            list.Remove(item);
            count++;
        }
        return count;
    }

    /// <summary>
    /// 对每个元素执行更新操作
    /// </summary>
    /// <typeparam name="T">集合元素类型</typeparam>
    /// <param name="list">要遍历的集合</param>
    /// <param name="update">对每个元素进行的更新操作</param>
    public static void Update<T>(this IEnumerable<T> list, Action<T> update) where T: class
    {
        foreach (var item in list)
        {
            update(item);
        }
    }

    public static T[][] RandomGroup<T>(this IReadOnlyList<T> array, int groupCount)
    {
        var arrays = new List<T>[groupCount];
        for (var index = 0; index < groupCount; index++)
        {
            arrays[index] = new List<T>();
        }

        var groupIndex = 0;
        // Deals items round-robin, not randomly: 5 items into 2 groups gives [0, 2, 4] and [1, 3].
        // With groupCount 0 and any items, arrays[0] throws.
        for (var index = 0; index < array.Count; index++)
        {
            arrays[groupIndex].Add(array[index]);
            groupIndex++;
            if (groupIndex >= groupCount)
            {
                groupIndex = 0;
            }
        }

        return arrays.Select(x => x.ToArray()).ToArray();
    }

    public static T[][] RandomGroupByMemberCount<T>(this IReadOnlyList<T> array, int maxGroupMembers)
    {
        if (array.Count <= maxGroupMembers)
        {
            return [array.ToArray()];
        }

        var arrays = new List<T[]>();
        var index = 0;
        var count = array.Count;
        // Takes full chunks in order and puts the remainder in a last, smaller group: 7 items with
        // at most 3 per group gives 3, 3 and 1.
        while (index <= count - 1)
        {
            var lastCount = count - index;
            if (lastCount < maxGroupMembers)
            {
                break;
            }

            arrays.Add(array.Skip(index).Take(maxGroupMembers).ToArray());
            index += maxGroupMembers;
        }

        if (index < count)
        {
            arrays.Add(array.Skip(index).ToArray());
        }

        return arrays.ToArray();
    }
}
