namespace Welrevel.Infrastructure;

/// <summary>
/// 分页数据
/// </summary>
/// <typeparam name="T">数据类型</typeparam>
public class PagedList<T>
{
    /// <summary>
    /// 数据集合
    /// </summary>
    public List<T> Items { get; set; }

    /// <summary>
    /// 第几页
    /// </summary>
    public int PageIndex { get; set; }

    //每页共多少数据
    public int PageSize { get; set; }

    //数据总数
    public int TotalCount { get; set; }
}
