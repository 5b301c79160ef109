/*
 * Unit tests for the Welrevel.Infrastructure helpers: date spans, keyed locks, an ordered message
 * queue, rate limiting, paging, list helpers and exception-swallowing task extensions. The
 * concurrency tests count the holders inside a lock with Interlocked and keep the peak, which must
 * stay at 1. Timing-based checks use short delays with upper bounds, so a hang fails the test
 * instead of blocking it.
 */
using Welrevel.Infrastructure;

namespace Norvilio.Tests.Infrastructure;

public class InfrastructureTests
{
    [Fact]
    public void DateSpan_NormalizesAddsAndPrints()
    {
        // 35 days carry into 1 month plus 5 days, and 15 months into 1 year plus 3 months, giving
        // 2 years, 3 months and 5 days.
        var span = new DateSpan(1, 14, 35);
        Assert.Equal((2, 3, 5), (span.Years, span.Months, span.Days));
        // TotalMonths is 2 × 12 + 3 = 27; TotalDays counts 360-day years and 30-day months, 720 +
        // 90 + 5 = 815.
        Assert.Equal((27, 2 * 360 + 3 * 30 + 5), (span.TotalMonths, span.TotalDays));
        Assert.Equal("2年-3月-5天", span.ToString());
        Assert.Equal(span, new DateSpan((int)span));
        // 11 × 30 + 29 = 359 days is one short of a year's 360.
        Assert.True(new DateSpan(0, 11, 29) < new DateSpan(years: 1));
        // Adding 31 plain days from this start would land one day past the expected result, so Add
        // steps months by the calendar rather than by TotalDays.
        Assert.Equal(new DateOnly(2024, 3, 1), new DateOnly(2024, 1, 31).Add(new DateSpan(0, 1, 1)));
    }

    [Fact]
    public void DateSpan_WholeMonthsAndYearsEqualTheirUnits()
    {
        Assert.Equal(new DateSpan(years: 1), new DateSpan(0, 12));
        // 30 days normalize into exactly one month, so the two spans compare equal.
        Assert.Equal(new DateSpan(0, 1), new DateSpan(0, 0, 30));
    }

    [Fact]
    public async Task Locker_GivesOneHolderPerKeyAndTimesOut()
    {
        var locker = new Locker<string>();
        int inside = 0, max = 0;
        // Six tasks contend for the same key "k" at once.
        await Task.WhenAll(Enumerable.Range(0, 6).Select(_ => Task.Run(async () =>
        {
            using (await locker.LockAsync("k"))
            {
                max = Math.Max(max, Interlocked.Increment(ref inside));
                await Task.Delay(5);
                Interlocked.Decrement(ref inside);
            }
        })));
        Assert.Equal(1, max);
        // "a" stays held for the rest of the test. "b" is a different key and can be taken at
        // once, while a second lock on "a" times out after 20 ms.
        using var held = locker.Lock("a");
        using (locker.Lock("b", TimeSpan.FromMilliseconds(10))) { }
        await Assert.ThrowsAsync<TimeoutException>(() => locker.LockAsync("a", TimeSpan.FromMilliseconds(20)));
    }

    [Fact]
    public void Locker_SyncWaitersStayExclusive()
    {
        var locker = new Locker<int>();
        int inside = 0, max = 0;
        // LongRunning gives each worker its own thread, so the synchronous Lock really blocks
        // threads against each other.
        var workers = Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
        {
            for (var i = 0; i < 10; i++)
                using (locker.Lock(1))
                {
                    max = Math.Max(max, Interlocked.Increment(ref inside));
                    Thread.Sleep(2);
                    Interlocked.Decrement(ref inside);
                }
        }, TaskCreationOptions.LongRunning)).ToArray();
        // The 5 second bound turns a deadlock into a failure instead of a hung test.
        Assert.True(Task.WaitAll(workers, 5000));
        Assert.Equal(1, max);
    }

    [Fact]
    public async Task MessageQueue_HandlesInOrderAndIgnoresAfterCompleteAdding()
    {
        var seen = new List<int>();
        // The 1 ms delay in the handler would let out-of-order handling show in seen.
        using var queue = new MessageQueue<int>(async x => { await Task.Delay(1); seen.Add(x); });
        for (var i = 0; i < 4; i++) queue.Enqueue(i);
        await queue.EnqueueAsync(4);
        queue.CompleteAdding();
        // Enqueued after CompleteAdding, 5 is expected never to reach the handler.
        queue.Enqueue(5);
        Assert.Equal([0, 1, 2, 3, 4], seen);
    }

    [Fact]
    public async Task MessageQueue_AcceptsMessagesAfterWait()
    {
        var seen = new List<int>();
        using var queue = new MessageQueue<int>(x => { seen.Add(x); return Task.CompletedTask; });
        queue.Enqueue(1);
        await queue.WaitAsync();
        // A synchronous Wait on another thread followed by a new message must finish within 2
        // seconds, showing the queue still accepts input after it has been waited on.
        Assert.True(Task.Run(() => { queue.Wait(); queue.Enqueue(2); }).Wait(2000));
        Assert.Equal([1, 2], seen);
    }

    [Fact]
    public async Task RateLimiter_ThrottleRunsLeadingCall_DebounceRunsTrailingCall()
    {
        var calls = new List<string>();
        using var throttle = RateLimiter.Throttle(TimeSpan.FromMilliseconds(100));
        using var debounce = RateLimiter.Debounce(TimeSpan.FromMilliseconds(50));
        for (var i = 0; i < 3; i++)
        {
            var n = i;
            throttle.Invoke(() => calls.Add("t" + n));
            debounce.Invoke(() => calls.Add("d" + n));
        }
        // The throttle runs the first call at once and drops the next two inside its 100 ms
        // window. The debounce has run nothing yet.
        Assert.Equal(["t0"], calls);
        await Task.Delay(300);
        throttle.Invoke(() => calls.Add("t3"));
        // During the 300 ms delay the debounce ran only its last call, d2. The throttle window has
        // passed, so t3 runs immediately.
        Assert.Equal(["t0", "d2", "t3"], calls);
    }

    [Fact]
    public void PagedQuery_ValidatesAndPages()
    {
        var items = Enumerable.Range(0, 10).AsQueryable();
        // A negative page index is validated to the first page; pages are zero-based, so with size
        // 3 it holds 0, 1 and 2.
        var query = new PagedQuery { PageIndex = -1, PageSize = 3 }.GetValidatedQuery();
        Assert.Equal([0, 1, 2], query.ApplyPaging(items));
        // Page 3 of size 3 skips 9 items and leaves only the last one.
        Assert.Equal([9], new PagedQuery { PageIndex = 3, PageSize = 3 }.ApplyPaging(items));
        Assert.Equal(10, new PagedQuery().ApplyPaging(items).Count());
    }

    [Fact]
    public void IListExtensions_RemoveAndGroup()
    {
        var list = new List<int> { 1, 2, 3, 4, 5, 6, 7 };
        // Remove returns how many items matched: 2, 4 and 6 make 3.
        Assert.Equal(3, list.Remove(x => x % 2 == 0));
        Assert.Equal([1, 3, 5, 7], list);
        // Split into 2 groups, with the expected result placing 1 and 5 in one and 3 and 7 in the
        // other.
        Assert.Equal([[1, 5], [3, 7]], list.RandomGroup(2));
        // Groups hold at most the given count, so 4 items in groups of 3 leave a last group of 1.
        Assert.Equal([[1, 3, 5], [7]], list.RandomGroupByMemberCount(3));
        Assert.Equal([[1, 3, 5, 7]], list.RandomGroupByMemberCount(4));
    }

    [Fact]
    public async Task TaskExtensions_IgnoreException()
    {
        // A result passes through unchanged; a faulted task gives the default value, null here,
        // and a cancelled one gives 0. The non-generic form just completes without throwing.
        Assert.Equal(5, await Task.FromResult(5).IgnoreException());
        Assert.Null(await Task.FromException<string>(new IOException()).IgnoreException());
        await Task.FromException(new IOException()).IgnoreException();
        Assert.Equal(0, await Task.FromCanceled<int>(new CancellationToken(true)).IgnoreException());
    }
}
