// Stands in for the LinkedIn and Google sites: one HTTPS server, the sites told apart by the Host header, with a
// self-signed certificate for their names; also the media (generated and uploaded images) and the page scripts.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Sites;

public static class SitesApp
{
    private static readonly Dictionary<string, string> AppHosts = new()
    {
        ["www.tiktok.com"] = "TikTok", ["www.facebook.com"] = "Facebook", ["www.instagram.com"] = "Instagram",
        ["web.whatsapp.com"] = "WhatsApp", ["web.telegram.org"] = "Telegram", ["x.com"] = "X",
    };
    private static readonly string[] Hosts = ["www.linkedin.com", "accounts.google.com", "www.google.com", "consent.google.com", .. AppHosts.Keys];

    /// <summary>
    /// Builds the server. Settings: --urls (default https://127.0.0.1:8443), --DataFolder (default ./data under the content root).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("https://127.0.0.1:8443");
        }
        var folder = Directory.CreateDirectory(builder.Configuration["DataFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, "data")).FullName;
        var certificate = LoadCertificate(folder);
        builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
        var store = new SitesStore(folder);
        builder.Services.AddSingleton(store);
        var app = builder.Build();

        app.MapGet("/media/{kind}/{file}", (string kind, string file) => Media(store, kind, file));
        app.MapGet("/static/{file}", (string file) =>
            typeof(SitesApp).Assembly.GetManifestResourceStream(Path.GetFileName(file)) is { } s && !file.StartsWith("seed")
                ? Results.Stream(s, file.EndsWith(".css") ? "text/css" : "text/javascript")
                : Results.NotFound());
        LinkedInSite.Map(app, store);
        GoogleSite.Map(app, store);
        app.MapGet("/{**path}", (HttpContext context) =>
        {
            var name = AppHosts[context.Request.Host.Host];
            return Html($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{name}</title></head><body><h1>{name}</h1><p>{name} stand-in</p></body></html>");
        }).RequireHost([.. AppHosts.Keys]);
        return app;
    }

    /// <summary>The certificate kept in the data folder, made (self-signed, the site names as SANs) at first start.</summary>
    private static X509Certificate2 LoadCertificate(string folder)
    {
        var file = Path.Combine(folder, "sites.pfx");
        if (!File.Exists(file))
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Sites stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var host in Hosts.Append("localhost")) names.AddDnsName(host);
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            File.WriteAllBytes(file, created.Export(X509ContentType.Pfx));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(file, null);
    }

    private static IResult Media(SitesStore store, string kind, string file)
    {
        if (kind == "upload")
        {
            var path = Path.Combine(store.MediaFolder, Path.GetFileName(file));
            var type = Path.GetExtension(path) switch { ".png" => "image/png", ".gif" => "image/gif", ".webp" => "image/webp", _ => "image/jpeg" };
            return File.Exists(path) ? Results.File(path, type) : Results.NotFound();
        }
        var (w, h) = kind switch { "avatar" or "logo" => (200, 200), "cover" => (800, 200), "shop" => (400, 300), _ => (0, 0) };
        return w == 0 || !file.EndsWith(".png") ? Results.NotFound() : Results.File(Png.Pattern(kind + file, w, h), "image/png");
    }

    // —— helpers shared by the sites ——

    public static string E(object? text) => WebUtility.HtmlEncode(text?.ToString() ?? "");

    public static IResult Html(string html, int status = 200) => Results.Content(html, "text/html; charset=utf-8", null, status);

    /// <summary>A cookie value exactly as sent (quotes kept), from every Cookie header.</summary>
    public static string? Cookie(HttpRequest request, string name)
    {
        foreach (var header in request.Headers.Cookie)
        {
            foreach (var part in (header ?? "").Split(';'))
            {
                var i = part.IndexOf('=');
                if (i > 0 && part[..i].Trim() == name) return part[(i + 1)..].Trim();
            }
        }
        return null;
    }

    /// <summary>Writes Set-Cookie by hand so that a quoted value stays as it is; maxAge 0 deletes.</summary>
    public static void SetCookie(HttpResponse response, string name, string value, string domain, bool httpOnly, TimeSpan maxAge) =>
        response.Headers.Append("Set-Cookie", $"{name}={value}; Domain={domain}; Path=/; Max-Age={(long)maxAge.TotalSeconds}; Secure; SameSite=None{(httpOnly ? "; HttpOnly" : "")}");
}
