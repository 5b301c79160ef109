/*
 * Wraps a MudDataGrid with server-style loading over a caller-supplied item source, adding a
 * filter panel and dialog, a sort summary and a footer pager. Each reload goes through
 * ServerDataReloadAsync, which applies the active FilterOptions, takes the grid's first sort
 * definition, counts, sorts and pages the data. An IQueryable source is counted and queried
 * asynchronously with a cancellation token, while an in-memory source is sorted and sliced in
 * memory. Filter edits happen on a cloned FilterOptions that is swapped in only when applied. A
 * semaphore runs loads one at a time, since they share the counts, page index and sort fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using System.Linq.Expressions;

namespace Welrevel.Components.MudExtensions
{
    [CascadingTypeParameter(nameof(TData))]
    public partial class MudQuickGrid<TData> : IDisposable where TData : class
    {
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Parameter] public int Elevation { get; set; }
        [Parameter] public bool Bordered { get; set; }
        [Parameter] public bool Selectable { get; set; }
        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public bool Sortable { get; set; } = true;

        [Parameter] public string? Height { get; set; }

        [Parameter] public bool HiddenFooter { get; set; }
        [Parameter] public bool Virtualize { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }

        [Parameter] public bool MultiSelection { get; set; }

        /// <summary>
        /// May be an IQueryable, which takes the async counting and querying path, or any in-memory
        /// sequence, which is sorted and paged with LINQ to Objects.
        /// </summary>
        [Parameter] public IEnumerable<TData> Items { get; set; } = Array.Empty<TData>();
        /// <summary>
        /// Zero or a negative value turns paging off, and the whole sorted result is returned as
        /// one page.
        /// </summary>
        [Parameter] public int PageSize { get; set; } = 20;
        [Parameter] public RenderFragment? Columns { get; set; }
        [Parameter] public RenderFragment? Filters { get; set; }
        [Parameter] public RenderFragment? ToolBar { get; set; }
        [Parameter] public RenderFragment? RightToolBar { get; set; }

        [Parameter] public HashSet<TData>? SelectedItems { get; set; }
        [Parameter] public EventCallback<HashSet<TData>?> SelectedItemsChanged { get; set; }

        /// <summary>
        /// The rows the grid received from its last server-data load, which is the current page
        /// rather than the whole source.
        /// </summary>
        public IEnumerable<TData> CurrentItems => GridRef.ServerItems;
        public int PageIndex { get; set; } = 0;

        public Task ReloadAsync() => GridRef.ReloadServerData();

        /// <summary>
        /// Every reload, column lookup and sort reset goes through this grid, so it must be
        /// assigned before any of them is called.
        /// </summary>
        MudDataGrid<TData> GridRef = default!;

        MudQuickPropertyFilters FormFilters = default!;

        bool OpenFilter;
        string FilterDesc = default!;

        /// <summary>
        /// TotalCount is the unfiltered size, and the two AfterFilter fields describe the filtered
        /// result; all three are rewritten on each load.
        /// </summary>
        int TotalCount;
        int TotalPageAfterFilter;
        int TotalCountAfterFilter;

        /// <summary>
        /// The filter set actually applied to the data; FormFilters holds an editable clone until
        /// it is applied.
        /// </summary>
        public MudQuickPropertyFilters FilterOptions { get; private set; } = new MudQuickPropertyFilters();
        internal List<IMudQuickProperty<TData>> FilterFields { get; } = new List<IMudQuickProperty<TData>>();

        /// <summary>
        /// These sort fields are captured from the grid state during each load, so CurrentQuery and
        /// the sort helpers reflect the last load, not pending clicks.
        /// </summary>
        SortDefinition<TData>? Sort;
        bool Descending;
        string? SortDesc;

        CancellationTokenSource? _cts;

        private void Open()
        {
            // Cloning lets the panel edit filters freely; the live set changes only when
            // ApplyFilter swaps the clone in.
            FormFilters = FilterOptions.Clone();
            OpenFilter = !OpenFilter;
        }

        /// <summary>
        /// A snapshot of the active filter and last-loaded sort for outside callers; the sort
        /// expression is rebuilt from the property name on every read.
        /// </summary>
        public GridQueryOptions<TData> CurrentQuery => new GridQueryOptions<TData>()
        {
            Descending = Descending,
            FilterExpression = FilterOptions.GetExpression<TData>(),
            SortExpression = Sort is null ? null : GetPropertyExpression(Sort.SortBy),
            SortFunc = Sort?.SortFunc
        };

        private void OnSelectedItemsChanged(HashSet<TData> items)
        {
            // When the grid is not selectable, selection changes are dropped and the parent is
            // never notified.
            if (Selectable)
            {
                SelectedItems = items;
                SelectedItemsChanged.InvokeAsync(items);
            }
        }

        private async Task ShowFilterDialog()
        {
            FormFilters = FilterOptions.Clone();
            var parameters = new DialogParameters<MudQuickGridFilterDialog<TData>>
            {
                { x => x.Properties, FilterFields },
                { x => x.Filters, FormFilters }
            };
            var dialog = await DialogService.ShowAsync<MudQuickGridFilterDialog<TData>>("筛选", parameters);
            var result = await dialog.Result;
            // A null Data leaves the filters untouched and skips the reload; true adopts the
            // edited clone, and false clears every filter.
            if (result?.Data is not null)
            {
                if ((bool)result.Data)
                {
                    FilterOptions = FormFilters;
                }
                else
                {
                    FilterOptions.Clear();
                }
                await GridRef.ReloadServerData();
            }
        }

        internal Column<TData>? GetColumn(string property)
        {
            // Columns are matched by exact PropertyName among those actually rendered, so a hidden
            // column yields null.
            if (property is null) return null;
            return GridRef.RenderedColumns.FirstOrDefault(x => x.PropertyName == property);
        }

        internal string? GetPropertyTitle(string property)
        {
            if (property is null) return null;
            var column = GridRef.RenderedColumns.FirstOrDefault(x => x.PropertyName == property);
            return column?.Title;
        }

        private async Task<GridData<TData>> ServerDataReloadAsync(GridState<TData> state)
        {
            // Any load closes the inline filter panel, including loads started by paging or
            // sorting.
            OpenFilter = false;
            if (Items is null)
            {
                return new GridData<TData>
                {
                    Items = Array.Empty<TData>(),
                    TotalItems = 0
                };
            }

            // Only queryable sources get a cancellation source; cancelling the previous one stops
            // its pending count or query so its result is discarded.
            if (Items is IQueryable<TData>)
            {
                if (_cts is not null)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                }
                _cts = new CancellationTokenSource();
            }
            // The token is captured locally so the finally block can tell whether _cts still
            // belongs to this load.
            var token = _cts?.Token ?? CancellationToken.None;
            // Loads run one at a time because they write the shared count, page and sort fields.
            await _semaphore.WaitAsync();
            try
            {
                // The unfiltered total needs its own count only when filters are active; with no
                // filters it is taken from the filtered count further down.
                if (FilterOptions.Count > 0)
                {
                    if (Items is IQueryable<TData> source)
                        this.TotalCount = await source.CountAsync(token);
                    else
                        this.TotalCount = Items.Count();
                }
                var items = FilterOptions.ApplyFilter(Items);
                if (FilterOptions.Count == 0)
                {
                    FilterDesc = null;
                }
                else if (FilterOptions.Count == 1)
                {
                    // One filter is labelled with the title of its matching field, or with its raw
                    // name if no field matches.
                    FilterDesc = $"：{FilterFields.FirstOrDefault(x => x.Name == FilterOptions[0].Name)?.Title ?? FilterOptions[0].Name}";
                }
                else
                {
                    FilterDesc = $"：多个条件";
                }
                // Only the first sort definition is used, so multi-column sorting reduces to a
                // single key.
                var sort = state.SortDefinitions.FirstOrDefault();
                this.Sort = sort;
                this.SortDesc = this.GetPropertyTitle(sort?.SortBy);
                this.Descending = sort?.Descending ?? false;


                if (items is IQueryable<TData> itemsQuery)
                {
                    try
                    {
                        int? total = null;
                        // Counting before paging lets an out-of-range page be pulled back, e.g.
                        // total 45, size 20, index 3: 60 >= 45 so the index becomes 44 / 20 = 2; a
                        // total of 0 gives index 0.
                        if (PageSize > 0)
                        {
                            total = await itemsQuery.CountAsync(token);
                            if (PageIndex * PageSize >= total) PageIndex = Math.Max(0, (total.Value - 1) / PageSize);
                            itemsQuery = SortQueryable(itemsQuery).Skip(PageIndex * PageSize).Take(PageSize);
                        }
                        else
                        {
                            itemsQuery = SortQueryable(itemsQuery);
                        }
                        var result = await itemsQuery.ToListAsync(token);
                        TotalCountAfterFilter = total ?? result.Count;
                        if (FilterOptions.Count == 0)
                        {
                            TotalCount = TotalCountAfterFilter;
                        }
                        if (PageSize > 0)
                        {
                            // Page count rounds up, e.g. 45 rows at 20 per page gives 3; an empty
                            // result still reports one page.
                            TotalPageAfterFilter = (int)Math.Ceiling(TotalCountAfterFilter / (double)PageSize);
                            if (TotalPageAfterFilter == 0) TotalPageAfterFilter = 1;
                            if (TotalPageAfterFilter < PageIndex) PageIndex = TotalPageAfterFilter - 1;
                        }
                        return new GridData<TData>
                        {
                            Items = result,
                            TotalItems = TotalCountAfterFilter
                        };
                    }
                    catch (Exception ex) when (ex is OperationCanceledException || ex is InvalidOperationException)
                    {
                        return new GridData<TData>
                        {
                            Items = Array.Empty<TData>(),
                            TotalItems = 0
                        };
                    }
                }
                else
                {
                    // The in-memory path sorts and counts the full filtered list first, then
                    // slices out one page.
                    var result = SortEnumerable(items).ToList();
                    TotalCountAfterFilter = result.Count;
                    if (FilterOptions.Count == 0)
                    {
                        TotalCount = TotalCountAfterFilter;
                    }
                    if (PageSize > 0)
                    {
                        TotalPageAfterFilter = (int)Math.Ceiling(TotalCountAfterFilter / (double)PageSize);
                        if (TotalPageAfterFilter == 0) TotalPageAfterFilter = 1;
                        // Clamps to the last page, e.g. 3 pages with PageIndex 5 becomes 2, before
                        // taking the slice.
                        if (TotalPageAfterFilter <= PageIndex) PageIndex = TotalPageAfterFilter - 1;
                        result = result.Skip(PageIndex * PageSize).Take(PageSize).ToList();
                    }
                    return new GridData<TData>
                    {
                        Items = result,
                        TotalItems = TotalCountAfterFilter
                    };
                }
            }
            finally
            {
                // 之后的加载已取消本次的令牌源并换成自己的，只释放本次创建的
                if (_cts is not null && _cts.Token == token)
                {
                    try
                    {
                        _cts.Dispose();
                        _cts = null;
                    }
                    catch { }
                }
                // 加载中组件已释放时信号量也已释放
                try { _semaphore.Release(); } catch (ObjectDisposedException) { }
            }
        }

        private Task ApplyPaging(int page)
        {
            // The pager reports pages from 1, while PageIndex counts from 0.
            this.PageIndex = page - 1;
            return GridRef.ReloadServerData();
        }

        private Task ClearSort()
        {
            // Emptying the grid's sort definitions makes the next load read no sort, so both Sort
            // and SortDesc become null.
            GridRef.SortDefinitions.Clear();
            return GridRef.ReloadServerData();
        }

        private Task ClearFilter()
        {
            OpenFilter = false;
            FilterOptions.Clear();
            return GridRef.ReloadServerData();
        }

        private Task ApplyFilter()
        {
            OpenFilter = false;
            FilterOptions = FormFilters;
            return GridRef.ReloadServerData();
        }

        private IQueryable<TData> SortQueryable(IQueryable<TData> queryable)
        {
            // The query is ordered by the property name through an expression tree, so a query
            // provider can translate it, while SortFunc is used only for in-memory data.
            if (Sort is null) return queryable;
            if (this.Descending)
            {
                queryable = queryable.OrderByDescending(GetPropertyExpression(Sort.SortBy));
            }
            else
            {
                queryable = queryable.OrderBy(GetPropertyExpression(Sort.SortBy));
            }
            return queryable;
        }

        private IEnumerable<TData> SortEnumerable(IEnumerable<TData> items)
        {
            // Without a SortFunc, in-memory items keep their source order even if a sort column is
            // set.
            if (this.Sort?.SortFunc is null) return items;
            if (this.Descending)
            {
                return items.OrderByDescending(this.Sort.SortFunc).Cast<TData>();
            }
            else
            {
                return items.OrderBy(this.Sort.SortFunc).Cast<TData>();
            }
        }

        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Builds p =&gt; (object)p.PropertyName; Expression.Property throws if TData has no such
        /// property, and value-type properties are boxed by the conversion.
        /// </summary>
        private static Expression<Func<TData, object>> GetPropertyExpression(string propertyName)
        {
            ParameterExpression param = Expression.Parameter(typeof(TData), "p");
            return Expression.Lambda<Func<TData, object>>(
                Expression.Convert(
                    Expression.Property(param, propertyName), typeof(object)
                ), param);    
        }

        public void Dispose()
        {
            // Cancels any in-flight query before the semaphore is disposed, so a pending load ends
            // through its cancellation catch.
            if (_cts is not null)
            {
                if (!_cts.IsCancellationRequested)
                {
                    try
                    {
                        _cts.Cancel();
                    }
                    catch { }
                }
                try
                {
                    _cts.Dispose();
                    _cts = null;
                }
                catch { }
            }
            _semaphore.Dispose();
        }
    }
}
