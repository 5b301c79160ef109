/*
 * Exercises BrowserSimulator against the fixture's page: selector waits, clicks, typed text, file
 * inputs, script evaluation, response waits, request aborts, iframes, load timeouts, opened
 * windows and the keyed pool. Every test shares one simulator through the class fixture.
 * InitializeAsync navigates back to the page before each test, so DOM changes and window variables
 * from earlier tests are reset by the reload. The collection attribute puts these tests alongside
 * the Lantern host, whose UI thread the simulator needs.
 */
using Lantern.AsService;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Tests.Shell;

namespace Norvilio.Tests.AsService;

[Collection(LanternCollection.Name)]
public class BrowserSimulatorTests(BrowserSimulatorFixture fixture) : IClassFixture<BrowserSimulatorFixture>, IAsyncLifetime
{
    private BrowserSimulator Simulator => fixture.Simulator;

    /// <summary>
    /// xUnit creates a new class instance per test, so this navigation runs before every test.
    /// </summary>
    public Task InitializeAsync() => Simulator.GotoAsync(fixture.Url + "/");

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task WaitForSelector_returns_the_first_of_several_that_appears_and_with_Detach_waits_until_it_is_gone()
    {
        // #late is added only after 300 ms, so the wait has to poll. The returned 1 is the index
        // of the matching selector in the array, because "#none" never appears.
        await Simulator.EvaluateAsync("setTimeout(() => document.body.append(Object.assign(document.createElement('p'), { id: 'late' })), 300)");
        Assert.Equal(1, await Simulator.WaitForSelectorAsync(["#none", "#late"]));

        await Simulator.EvaluateAsync("setTimeout(() => document.getElementById('late').remove(), 300)");
        // With Detach the wait completes once nothing matches any more, here after the 300 ms
        // removal.
        await Simulator.WaitForSelectorAsync("#late", new WaitForSelectorOptions { Detach = true });
        // GetInnerTextAsync gives null when no element matches, which confirms the element is
        // really gone.
        Assert.Null(await Simulator.GetInnerTextAsync("#late"));
    }

    [Fact]
    public async Task WaitForSelector_throws_TimeoutException_when_nothing_matches_in_time()
        => await Assert.ThrowsAsync<TimeoutException>(() => Simulator.WaitForSelectorAsync("#none", new WaitForSelectorOptions { Timeout = TimeSpan.FromMilliseconds(300) }));

    [Fact]
    public async Task Click_clicks_the_first_match_and_does_nothing_when_none_matches()
    {
        // There is nothing to assert for the missing selector; the test fails if this call throws.
        await Simulator.ClickAsync("#none");
        await Simulator.ClickAsync("#b");
        Assert.Equal("clicked", await Simulator.GetInnerTextAsync("#b"));
    }

    [Fact]
    public async Task SimulateClick_scrolls_to_the_element_and_sends_real_mouse_events()
    {
        // #box sits below a 3000px spacer, so it must be scrolled into view. window.trusted is set
        // from event.isTrusted, which is true only for a mousedown the browser generated, not one
        // dispatched from script.
        await Simulator.SimulateClickAsync("#box");
        Assert.True(await Simulator.EvaluateAsync<bool>("window.trusted === true"));
    }

    [Fact]
    public async Task SimulateInsertText_types_at_the_end_of_a_contenteditable()
    {
        // The editor starts with "a", so the expected "a你好" shows the text was appended at the end
        // rather than replacing the content.
        await Simulator.SimulateInsertTextAsync("#editor", "你好");
        Assert.Equal("a你好", await Simulator.GetInnerTextAsync("#editor"));
    }

    [Fact]
    public async Task SimulateSetInputFile_sets_a_hidden_file_input_and_the_page_sees_the_change()
    {
        var file = Path.Combine(fixture.Folder, "photo.png");
        File.WriteAllText(file, "x");
        // The input is display:none; its onchange stores the chosen file's name in window.picked,
        // which the assertion reads.
        await Simulator.WaitForSelectorAsync("#file");
        await Simulator.SimulateSetInputFileAsync("#file", file);
        Assert.Equal("photo.png", await Simulator.EvaluateAsync<string>("window.picked"));
    }

    [Fact]
    public async Task Evaluate_takes_statements_a_promise_or_a_function_and_reads_the_result_case_insensitively()
    {
        // For statements, the value of the last expression is returned; n resolves to window.n,
        // giving 1 + 1 = 2.
        Assert.Equal(2, await Simulator.EvaluateAsync<int>("window.n = 1; n + 1;"));
        Assert.Equal(3, await Simulator.EvaluateAsync<int>("Promise.resolve(3)"));
        // The arrow function is called and its returned object is deserialized into Item. The
        // lowercase keys title and count fill Title and Count, which is the case-insensitive read
        // the test name refers to.
        var item = await Simulator.EvaluateAsync<Item>("()=>{ return { title: document.getElementById('b').textContent, count: 2 }; }");
        Assert.Equal(("b", 2), (item.Title, item.Count));
    }

    [Fact]
    public async Task RunAndWaitForResponse_returns_the_response_the_action_caused()
    {
        // The predicate picks the response by URL; the ?q=1 query is part of that URL, and
        // Contains still matches it.
        var response = await Simulator.RunAndWaitForResponseAsync(() => Simulator.EvaluateAsync("fetch('/api/data?q=1', { method: 'POST' })"),
            r => r.Request.Url.Contains("/api/data"), new WaitForResponseOptions());
        Assert.Equal((200, "POST"), (response.Status, response.Request.Method));
    }

    [Fact]
    public async Task RouteAbort_keeps_matching_requests_from_the_server()
    {
        // The ** pattern covers nested paths, so /blocked/a/b below is matched too.
        await Simulator.RouteAbortAsync(fixture.Url + "/blocked/**");
        // An aborted fetch rejects, and the catch turns that into 0. Any non-200 status passes,
        // and a zero counter proves the server never saw the request.
        Assert.NotEqual(200, await Simulator.EvaluateAsync<int>("fetch('/blocked/a/b').then(r => r.status, () => 0)"));
        Assert.Equal(0, fixture.BlockedRequests);
    }

    [Fact]
    public async Task WaitForFrameSelector_waits_in_the_iframe_document()
    {
        // The frame writes #inner only after 300 ms, so this wait has to look inside the iframe
        // document and keep polling.
        await Simulator.WaitForFrameSelectorAsync("iframe", "#inner", new WaitForSelectorOptions());
        // GetInnerTextAsync searches only the top document, so the element inside the frame is not
        // found there.
        Assert.Null(await Simulator.GetInnerTextAsync("#inner"));
    }

    [Fact]
    public async Task SimulateFrameClick_clicks_the_element_in_the_iframe_document()
    {
        await Simulator.WaitForFrameSelectorAsync("iframe", "#inner", new WaitForSelectorOptions());
        // The frame comes from the same server as the page, so the top page can reach its document
        // through frames[0] and attach the listener.
        await Simulator.EvaluateAsync("frames[0].document.querySelector('#inner').addEventListener('click', e => e.target.textContent = 'clicked')");

        await Simulator.SimulateFrameClickAsync("iframe", "#inner");

        Assert.Equal("clicked", await Simulator.EvaluateAsync<string>("frames[0].document.querySelector('#inner').textContent"));
    }

    [Fact]
    public async Task Goto_throws_TimeoutException_when_the_page_does_not_load_in_time()
        => await Assert.ThrowsAsync<TimeoutException>(() => Simulator.GotoAsync(fixture.Url + "/slow", new LoadOptions { Timeout = TimeSpan.FromMilliseconds(500) }));

    [Fact]
    public async Task A_window_the_page_opens_loads_in_the_same_window()
    {
        // The page opens /frame?opened; the wait with the wildcard pattern then expects that URL
        // to load in this same simulator window.
        await Simulator.EvaluateAsync("window.open('/frame?opened')");
        await Simulator.WaitForSourceAsync(fixture.Url + "/*?opened", TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Pool_rents_at_most_its_size_until_a_window_closes()
    {
        var pool = fixture.Services.GetRequiredKeyedService<IBrowserSimulatorPool>(BrowserSimulatorFixture.PoolKey);
        var first = await pool.RentAsync();
        // The second rent passes an options callback setting Width to 400.
        var second = await pool.RentAsync(o => o.Width = 400);
        // Not awaited: with both pool slots rented, this third request should stay pending.
        var third = pool.RentAsync();
        // One second gives the third rent time to finish if the limit were not enforced.
        await Task.Delay(1000);
        Assert.False(third.IsCompleted);

        // Closing a rented window frees a slot. The pending rent should then complete, and
        // WaitAsync caps that wait at 30 seconds.
        first.Window.Close();
        (await third.WaitAsync(TimeSpan.FromSeconds(30))).Window.Close();
        second.Window.Close();
    }

    /// <summary>
    /// Target type for the function-result deserialization in the evaluate test.
    /// </summary>
    private class Item
    {
        public string? Title { get; set; }

        public int Count { get; set; }
    }
}
