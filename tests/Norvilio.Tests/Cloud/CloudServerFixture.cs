using CloudServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Cloud.Client;

namespace Norvilio.Tests.Cloud;

/// <summary>
/// The cloud stand-in started in-process on a free port with a temporary data folder.
/// </summary>
public sealed class CloudServerFixture : IAsyncLifetime
{
    private readonly string _dataFolder = Directory.CreateTempSubdirectory("cloud-").FullName;

    public WebApplication App { get; private set; } = null!;

    /// <summary>ConnectServer, e.g. http://127.0.0.1:40123/api/v3.</summary>
    public string Url { get; private set; } = null!;

    public CloudStore Store => App.Services.GetRequiredService<CloudStore>();

    public CloudClient CreateClient() => new(new CloudClientOptions { Url = Url, AppId = 1, Version = new(1, 0) });

    /// <summary>A new account signed in on a new client with its live connection open.</summary>
    public async Task<CloudClient> SignedInClientAsync()
    {
        var client = CreateClient();
        var name = "u" + Guid.NewGuid().ToString("N")[..8];
        await client.SignUpAsync(new() { UserName = name, Password = "pw-1" });
        await client.RequestTokenAsync(name, "pw-1", "password");
        await client.StartAsync();
        return client;
    }

    public async Task InitializeAsync()
    {
        App = CloudServerApp.Build(["--urls=http://127.0.0.1:0", "--DataFolder=" + _dataFolder, "--Logging:LogLevel:Default=Warning"]);
        await App.StartAsync();
        Url = App.Urls.First() + "/api/v3";
    }

    public async Task DisposeAsync()
    {
        await App.DisposeAsync();
        Directory.Delete(_dataFolder, true);
    }
}
