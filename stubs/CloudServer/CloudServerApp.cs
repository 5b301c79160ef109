// Stands in for the vendor cloud: the HTTP endpoints under /api/v3 and the live connection hub at /api/v3/connect.
using System.Security.Claims;
using Norvilio;
using Norvilio.Cloud;

namespace CloudServer;

public static class CloudServerApp
{
    private static readonly string[] Anonymous = ["/api/v3/token", "/api/v3/users", "/api/v3/verification-codes"];

    /// <summary>
    /// Builds the server. Settings: --urls (default http://127.0.0.1:5080), --DataFolder (default ./data under the content root).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }
        builder.Services.AddSingleton<CloudStore>();
        builder.Services.AddSignalR();
        var app = builder.Build();
        var store = app.Services.GetRequiredService<CloudStore>();

        app.Use(async (context, next) =>
        {
            try
            {
                string? token = context.Request.Headers.Authorization.ToString() is { } header && header.StartsWith("Bearer ")
                    ? header[7..] : context.Request.Query["access_token"];
                if (store.Validate(token) is { } user)
                {
                    context.User = user;
                }
                else if (!Anonymous.Contains(context.Request.Path.Value, StringComparer.OrdinalIgnoreCase))
                {
                    throw new ApiException(401, "认证未通过");
                }
                await next();
            }
            catch (ApiException ex) when (!context.Response.HasStarted)
            {
                context.Response.StatusCode = ex.ErrorCode is >= 400 and < 600 ? ex.ErrorCode : 400;
                await context.Response.WriteAsJsonAsync(ex.ToApiResult());
            }
        });

        var api = app.MapGroup("/api/v3");
        api.MapPost("/users", (AuthSignUpRequest request) =>
        {
            store.SignUp(request.UserName, request.Password);
            return Results.NoContent();
        });
        api.MapPost("/verification-codes", (CodeRequest request) =>
        {
            store.SendCode(request.UserName, request.Type);
            return Results.NoContent();
        });
        api.MapPost("/token", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var token = store.IssueToken(form["grant_type"], form["username"], form["password"].FirstOrDefault() ?? form["code"], Device(context));
            return new { access_token = token, token_type = "Bearer" };
        });
        api.MapPost("/token/revoke", (ClaimsPrincipal user) =>
        {
            store.Revoke(user.FindFirstValue("jti")!);
            return Results.NoContent();
        });
        api.MapPost("/clients/validate", (HttpContext context) =>
        {
            if (Device(context).Id.ToString() != context.User.FindFirstValue("did"))
                throw new ApiException(403, "设备验证失败，请重新登录");
            return Results.NoContent();
        });
        api.MapGet("/clients/{id:guid}", (Guid id, ClaimsPrincipal user) =>
            store.GetClient(UserId(user), id == Guid.Empty ? Guid.Parse(user.FindFirstValue("did")!) : id));
        api.MapGet("/app/context", (ClaimsPrincipal user) =>
        {
            var account = store.GetUser(UserId(user));
            return new AppContextInfo
            {
                User = new AppUserInfo { Id = account.Id, UserName = account.UserName },
                Client = store.GetClient(account.Id, Guid.Parse(user.FindFirstValue("did")!)),
                // 未付费：不授予任何模块
                Subscription = new AppSubscriptionInfo { Name = "未付费", Modules = [] }
            };
        });
        api.MapPut("/users/me/password", (PasswordRequest request, ClaimsPrincipal user) =>
        {
            store.SetPassword(UserId(user), request.Password);
            return Results.NoContent();
        });
        // 随机头像：以新的随机名生成的图案
        api.MapGet("/avatars/random", () => Results.File(Sites.Png.Pattern(Guid.NewGuid().ToString(), 200, 200), "image/png"));
        api.MapHub<ConnectHub>("/connect");
        return app;
    }

    private static Guid UserId(ClaimsPrincipal user) => Guid.Parse(user.FindFirstValue("sub")!);

    private static AppClientInfo Device(HttpContext context)
    {
        var headers = context.Request.Headers;
        return Guid.TryParse(headers["X-Device-Id"], out var id)
            ? new AppClientInfo { Id = id, Title = headers["X-Device-Title"].ToString(), Manufacturer = headers["X-Device-Manufacturer"].ToString() }
            : throw new ApiException(400, 1, "缺少设备信息");
    }

    public record CodeRequest(string UserName, string Type);

    public record PasswordRequest(string Password);
}
