using System.Linq.Expressions;

namespace Welrevel.Components.MudExtensions;

/// <summary>
/// Defines the user-specified sorting and filtering operations to be performed on grid items.
/// </summary>
/// <typeparam name="T"></typeparam>
public class GridQueryOptions<T>
{
    /// <summary>
    /// Gets an expression that filters the items.
    /// </summary>
    public Expression<Func<T, bool>>? FilterExpression { get; init; }
    /// <summary>
    /// Gets an expression that sorts the items.
    /// </summary>
    public Expression<Func<T, object>>? SortExpression { get; init; }
    /// <summary>
    /// Gets a delegate that sorts the items.
    /// </summary>
    public Func<T, object>? SortFunc { get; init; }

    /// <summary>
    /// Gets a value indicating whether the sort operation should be descending.
    /// </summary>
    public bool Descending { get; init; }


    /// <summary>
    /// Gets the queryable
    /// </summary>
    /// <param name="queryable"></param>
    /// <returns></returns>
    public IQueryable<T> Apply(IQueryable<T> queryable)
    {
        if (FilterExpression != null)
            queryable = queryable.Where(FilterExpression);

        if (SortExpression is not null)
        {
            queryable = Descending
                ? queryable.OrderByDescending(SortExpression)
                : queryable.OrderBy(SortExpression);
        }

        return queryable;
    }

    /// <summary>
    /// Gets the queryable with the sorting and filtering operations applied.
    /// </summary>
    public IEnumerable<T> Apply(IEnumerable<T> items)
    {
        if (items is IQueryable<T> query)
            return Apply(query);

        if (FilterExpression != null)
            items = items.Where(FilterExpression.Compile());

        if (SortFunc is not null)
        {
            items = Descending
                ? items.OrderByDescending(SortFunc).Cast<T>()
                : items.OrderBy(SortFunc).Cast<T>();
        }

        return items;
    }
}
