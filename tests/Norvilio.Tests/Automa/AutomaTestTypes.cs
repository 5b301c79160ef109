/*
 * Minimal concrete subclasses of the Automa generic base types, all closed over TestAccount. With
 * them tests can build a database context, a task manager, an app state and a task without the
 * program's real account types. TestState fixes the trial flag, browser quota, app name and app id
 * to constants. TestTask's run saves and pushes a single TestData row.
 */
using Microsoft.EntityFrameworkCore;
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Stores;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.Tests.Automa;

public class TestAccount : AutomaAccount;

public class TestData : AutomaTaskDataItem
{
    public string? Name { get; set; }
}

public class TestDb(DbContextOptions<TestDb> options) : AutomaDbContext<TestAccount>(options)
{
    public DbSet<TestData> Data { get; set; }
}

public class TestTaskManager(IServiceProvider services, IActionDispatcher dispatcher) : AutomaTaskManager<TestAccount>(services, dispatcher);

public class TestState(AuthState auth) : AutomaState<TestAccount>(auth)
{
    public override bool IsTrial => false;
    public override long BrowserQuota => 0;
    public override string AppName => "test";
    public override long AppId => 0;
}

/// <summary>
/// 保存并推送一条 "Test" 数据的任务。
/// </summary>
public class TestTask : AutomaTask<TestAccount, TestDb>
{
    public override string Name => "测试";
    public override string AssociatedType => "Test";
    protected override Task ExecuteAsync() => SaveAndPushDataAsync([new TestData { Name = "c", WhenCreated = 3 }]);
}
