/*
 * One test builds a set of property filters over a fixed list of 25 people. It checks that the
 * list, IQueryable and compiled-expression paths agree, then that a clone keeps its filters after
 * the original is changed, and that an empty set gives no expression.
 */
using Welrevel.Components.MudExtensions;

namespace Norvilio.Tests.MudExtensions;

public enum Kind { A, B }

public class Person
{
    public string? Name { get; set; }
    public int Age { get; set; }
    public bool? Active { get; set; }
    public Kind Kind { get; set; }
    public long WhenCreated { get; set; }
}

public class PropertyFilterTests
{
    /// <summary>
    /// Ages run from 1 to 25. Even ages are Active with Kind A, odd ages are inactive with Kind B,
    /// and person 25 has a null Name.
    /// </summary>
    internal static readonly List<Person> People = Enumerable.Range(1, 25).Select(i => new Person
    {
        Name = i == 25 ? null : "p" + i, Age = i, Active = i % 2 == 0, Kind = (Kind)(i % 2), WhenCreated = 1_700_000_000_000 + i * 86_400_000L
    }).ToList();

    [Fact]
    public void Filters_BuildExpressionsAndApplyToListsAndQueries()
    {
        var filters = new MudQuickPropertyFilters();
        filters.SetValue("Name", "p1");
        filters.SetValue<bool?>("Active", true);
        filters.SetMinValue<int?>("Age", 12);
        filters.SetMaxValue<int?>("Age", 18);
        filters.SetValue<object>("Kind", Kind.A);
        // The Age minimum and maximum count as one filter, so there are 4 in all. The matches are
        // even ages 12 to 18 whose name contains "p1": p12, p14, p16 and p18.
        Assert.Equal(4, filters.Count);
        Assert.Equal(["p12", "p14", "p16", "p18"], filters.ApplyFilter((IEnumerable<Person>)People).Select(x => x.Name));
        Assert.Equal(4, filters.ApplyFilter(People.AsQueryable()).Count());
        Assert.Equal(4, People.Where(filters.GetExpression<Person>()!.Compile()).Count());

        var copy = filters.Clone();
        // A whitespace Name and null Age bounds remove those two filters, which leaves Active and
        // Kind. The clone still holds all 4.
        filters.SetValue<string>("Name", " ");
        filters.SetMinValue<int?>("Age", null);
        filters.SetMaxValue<int?>("Age", null);
        Assert.Equal((2, 4), (filters.Count, copy.Count));
        Assert.Equal("名称 包含 p1", copy[0].ToDisplayString("名称"));
        Assert.Equal("Active 等于 是", copy[1].ToDisplayString());
        Assert.Equal("Age 大于等于 12 且 小于等于 18", copy[2].ToDisplayString());
        copy.Clear();
        Assert.Null(copy.GetExpression<Person>());
    }
}
