/*
 * Holds zero-based paging input. GetValidatedQuery returns a new query with negative values
 * clamped to 0, and ApplyPaging adds Skip and Take to a query.
 */
namespace Welrevel.Infrastructure;

/// <summary>
/// 分页提交的数据
/// </summary>
public class PagedQuery
{
    /// <summary>
    /// 第几页
    /// </summary>
    public int PageIndex { get; set; }

    /// <summary>
    /// 每页共多少数据
    /// </summary>
    public int PageSize { get; set; }

    public PagedQuery GetValidatedQuery()
    {
        var pageIndex = PageIndex < 0 ? 0 : PageIndex;
        var pageSize = PageSize < 0 ? 0 : PageSize;
        
        return new PagedQuery
        {
            PageIndex = pageIndex,
            PageSize = pageSize
        };
    }
    
    /// <summary>
    /// 应用分页
    /// </summary>
    public IQueryable<T> ApplyPaging<T>(IQueryable<T> queryable)
    {
        if (PageSize > 0)
        {
            // 确保 PageIndex 是按照 0 开始的
            var pageIndex = PageIndex < 0 ? 0 : PageIndex;
            // Example: PageSize 20 and PageIndex 3 skip 60 rows and take 20; a PageSize of 0 or
            // less returns the query unpaged.
            return queryable.Skip(PageSize * pageIndex).Take(PageSize);
        }

        return queryable;
    }
}
