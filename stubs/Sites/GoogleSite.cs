// Stands in for Google: the consent interstitial (consent.google.com), account sign-in and OAuth for LinkedIn
// (accounts.google.com), web search over the stored LinkedIn pages and the Maps place/search/shop pages (www.google.com).
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Extensions;
using static Sites.SitesApp;

namespace Sites;

public static class GoogleSite
{
    private const string Domain = ".google.com";

    public static void Map(WebApplication app, SitesStore store)
    {
        // www.google.com 未同意 Cookie 时先到同意页
        app.Use(async (c, next) =>
        {
            if (c.Request.Host.Host == "www.google.com" && !c.Request.Path.StartsWithSegments("/media") && !c.Request.Path.StartsWithSegments("/static") && Cookie(c.Request, "SOCS") == null)
            {
                c.Response.Redirect("https://consent.google.com/ml?continue=" + Uri.EscapeDataString("https://www.google.com" + c.Request.GetEncodedPathAndQuery()));
                return;
            }
            await next();
        });

        var consent = app.MapGroup("").RequireHost("consent.google.com");
        consent.MapGet("/ml", (string? @continue) => Html(Page("Before you continue to Google", $"""
            <main class="consent"><h1>Before you continue to Google</h1>
            <p>We use cookies and data to deliver and maintain Google services and to measure audience engagement.</p>
            <form action="https://consent.google.com/save" method="POST"><input type="hidden" name="continue" value="{E(Safe(@continue))}"><button jsname="b3VHJd" class="consent-accept">Accept all</button></form></main>
            """)));
        consent.MapPost("/save", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            SetCookie(c.Response, "SOCS", "CAI" + Guid.NewGuid().ToString("N"), Domain, false, TimeSpan.FromDays(395));
            return Results.Redirect(Safe(form["continue"]));
        });

        var accounts = app.MapGroup("").RequireHost("accounts.google.com");
        accounts.MapGet("/o/oauth2/v2/auth", (HttpContext c, string? redirect_uri, string? state) =>
        {
            if (!Uri.TryCreate(redirect_uri, UriKind.Absolute, out var target) || target.Scheme != "https") return Html(Page("Error 400", "<h1>Error 400: invalid_request</h1><p>Missing or invalid redirect_uri.</p>"), 400);
            string? email;
            lock (store) email = store.D.GoogleSessions.GetValueOrDefault(Cookie(c.Request, "SID") ?? "");
            if (email == null) return Results.Redirect("/v3/signin/identifier?continue=" + Uri.EscapeDataString("https://accounts.google.com" + c.Request.GetEncodedPathAndQuery()));
            return Results.Redirect($"{redirect_uri}{(redirect_uri.Contains('?') ? '&' : '?')}code={Uri.EscapeDataString(store.NewCode(email))}&state={Uri.EscapeDataString(state ?? "")}");
        });
        accounts.MapGet("/v3/signin/identifier", (string? @continue) => Html(SignIn(Safe(@continue), "", "Sign in", """
            <p>Use your Google Account</p>
            <input type="email" id="identifierId" name="identifier" autocomplete="username" placeholder="Email or phone" autofocus>
            <div id="identifierNext"><button type="button">Next</button></div>
            """)));
        accounts.MapGet("/v3/signin/challenge/pwd", (string? @continue, string? identifier) => Html(SignIn(Safe(@continue), identifier ?? "", "Welcome", $"""
            <p class="signin-identifier">{E(identifier)}</p>
            <input type="password" name="Passwd" autocomplete="current-password" placeholder="Enter your password" autofocus>
            <div id="passwordNext"><button type="button">Next</button></div>
            """)));
        accounts.MapPost("/v3/signin/_/pwd", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            string identifier = form["identifier"].ToString().Trim(), password = form["Passwd"].ToString();
            if (!identifier.Contains('@')) return Results.Json(new { error = "Enter a valid email" });
            if (password.Length == 0) return Results.Json(new { error = "Enter a password" });
            string? sid;
            lock (store) sid = store.GoogleSignIn(identifier, password);
            if (sid == null) return Results.Json(new { error = "Wrong password. Try again or click Forgot password to reset it." });
            SetCookie(c.Response, "SID", sid, Domain, true, TimeSpan.FromDays(730));
            return Results.Json(new { @continue = Safe(form["continue"]) });
        });
        accounts.MapGet("/Logout", (HttpContext c, string? @continue) =>
        {
            lock (store)
            {
                if (Cookie(c.Request, "SID") is { } sid && store.D.GoogleSessions.Remove(sid)) store.Save();
            }
            SetCookie(c.Response, "SID", "", Domain, true, TimeSpan.Zero);
            return Results.Redirect(Safe(@continue));
        });

        var www = app.MapGroup("").RequireHost("www.google.com");
        www.MapGet("/", () => Html(Page("Google", SearchBox(""))));
        www.MapGet("/search", (string? q, int? start) =>
        {
            if (string.IsNullOrWhiteSpace(q)) return Results.Redirect("/");
            var tokens = q.Replace("\"", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var sites = tokens.Where(t => t.StartsWith("site:", StringComparison.OrdinalIgnoreCase)).Select(t => t[5..]).ToList();
            var words = tokens.Where(t => !t.StartsWith("site:", StringComparison.OrdinalIgnoreCase)).ToList();
            List<Result> results;
            lock (store) results = [.. Corpus(store).Where(r =>
                sites.All(s => (new Uri(r.Link).Host + new Uri(r.Link).AbsolutePath).Contains(s, StringComparison.OrdinalIgnoreCase))
                && words.All(w => $"{r.Title}\n{r.Snippet}\n{r.Meta}".Contains(w, StringComparison.OrdinalIgnoreCase)))];
            int from = Math.Max(0, start ?? 0);
            var page = string.Concat(results.Skip(from).Take(10).Select(r => $"""
                <div class="g"><div class="yuRUbf"><a href="{E(r.Link)}"><h3>{E(r.Title)}</h3><cite>{E(Cite(r.Link))}</cite></a></div>{(r.Meta == null ? "" : $"""<div class="LEwnzc">{E(r.Meta)}</div>""")}<div class="VwiC3b">{E(r.Snippet)}</div></div>
                """));
            var more = from + 10 < results.Count ? $"""<a id="pnnext" href="/search?q={WebUtility.UrlEncode(q)}&amp;start={from + 10}">Next</a>""" : "";
            var none = results.Count == 0 ? $"<p class=\"no-results\">Your search - {E(q)} - did not match any documents.</p>" : "";
            return Html(Page(q + " - Google Search", $"""
                {SearchBox(q)}<div id="search"><div id="rso">{page}</div></div>{none}<div id="botstuff">{more}</div>
                """));
        });
        www.MapGet("/maps/place/{**rest}", (string? rest) =>
        {
            var name = (rest ?? "").Split('/')[0].Replace('+', ' ');
            var id = Regex.Match(rest ?? "", @"!1s(\d+)");
            lock (store)
            {
                if (id.Success && store.D.Shops.FirstOrDefault(s => s.Id.ToString() == id.Groups[1].Value) is { } shop) return Html(Page(shop.Name + " - Google Maps", ShopHtml(shop)));
                var place = store.D.Places.FirstOrDefault(p => string.Equals(p.Name, name.Split(',')[0].Trim(), StringComparison.OrdinalIgnoreCase));
                if (place == null) return Html(Page(name + " - Google Maps", $"""<div role="main"><p>Google Maps can't find {E(name)}</p></div>"""));
                var path = $"/maps/place/{WebUtility.UrlEncode(place.Name)}/@{F(place.Lat)},{F(place.Lon)},13z/data=!3m1!4b1";
                return Html(Page(place.Name + " - Google Maps", $"""<div role="main" aria-label="{E(place.Name)}"><h1 class="DUwDvf">{E(place.Name)}</h1><p>{F(place.Lat)}, {F(place.Lon)}</p></div>""", $"data-place=\"{E(path)}\""));
            }
        });
        www.MapGet("/maps/search/{**rest}", (string? rest) =>
        {
            var keyword = (rest ?? "").Split('/')[0].Replace('+', ' ');
            var words = keyword.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var at = Regex.Match(rest ?? "", @"@(-?[\d.]+),(-?[\d.]+),([\d.]+)z");
            var shops = new List<SitesStore.Shop>();
            if (at.Success && words.Length > 0)
            {
                double lat = P(at.Groups[1].Value), lon = P(at.Groups[2].Value), scale = Math.Pow(2, 15 - P(at.Groups[3].Value));
                double cos = Math.Cos(lat * Math.PI / 180);
                lock (store) shops = [.. store.D.Shops
                    .Where(s => Math.Abs(s.Lat - lat) <= 0.01 * scale && Math.Abs(s.Lon - lon) <= 0.025 * scale)
                    .Where(s => words.All(w => s.Name.Contains(w, StringComparison.OrdinalIgnoreCase) || s.Kind.Contains(w, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(s => Math.Pow(s.Lat - lat, 2) + Math.Pow((s.Lon - lon) * cos, 2))];
            }
            var items = string.Concat(shops.Select(s => $"""
                <div class="Nv2PK"><a class="hfpxzc" href="{E(ShopUrl(s))}" aria-label="{E(s.Name)}">{E(s.Name)}</a><div class="W4Efsd">{E(s.Kind)} · {E(s.Address)}</div></div>
                """));
            return Html(Page(keyword + " - Google Maps", $"""
                <div role="main" aria-label="Results for {E(keyword)}"><div class="m6QErb DxyBCb kA9KIf dS8AEf ecceSd" role="feed" aria-label="Results for {E(keyword)}">
                {items}<p class="fontBodyMedium"><span><span class="HlvSq">You've reached the end of the list.</span></span></p>
                </div></div>
                """));
        });
    }

    private record Result(string Title, string Link, string Snippet, string? Meta);

    /// <summary>The stored pages search sees: every LinkedIn member, then every company.</summary>
    private static IEnumerable<Result> Corpus(SitesStore store)
    {
        static string? Join(string separator, params string?[] parts) =>
            parts.Where(p => !string.IsNullOrWhiteSpace(p)).ToList() is { Count: > 0 } list ? string.Join(separator, list) : null;
        foreach (var m in store.D.Members)
        {
            var company = store.CompanyOf(m)?.Name;
            yield return new Result(Join(" - ", m.Name, m.Title, company) + " | LinkedIn", $"https://www.linkedin.com/in/{m.Slug}/", m.Summary ?? "",
                string.IsNullOrWhiteSpace(m.Location) ? null : Join(" · ", m.Location, m.Title, company));
        }
        foreach (var c in store.D.Companies)
        {
            yield return new Result(c.Name + " | LinkedIn", $"https://www.linkedin.com/company/{c.Slug}/", c.Description ?? "", null);
        }
    }

    private static string Cite(string link) => string.Join(" › ", new Uri(link).Segments.Select(x => x.Trim('/')).Where(x => x.Length > 0).Prepend("https://" + new Uri(link).Host));

    private static string ShopUrl(SitesStore.Shop s) => $"https://www.google.com/maps/place/{WebUtility.UrlEncode(s.Name)}/@{F(s.Lat)},{F(s.Lon)},17z/data=!4m2!3m1!1s{s.Id}";

    private static string ShopHtml(SitesStore.Shop s) => $"""
        <div role="main" aria-label="{E(s.Name)}">
        <button jsaction="pane.wfvdle10.heroHeaderImage" class="hero-image"><img src="/media/shop/{s.Id}.png" alt="{E(s.Name)}"></button>
        <h1 class="DUwDvf">{E(s.Name)}</h1>
        <button jsaction="pane.wfvdle12.category" class="DkEaL">{E(s.Kind)}</button>
        <div role="region" aria-label="Information for {E(s.Name)}">
        <button data-item-id="address" aria-label="Address: {E(s.Address)}">{E(s.Address)}</button>
        <a data-item-id="authority" href="{E(s.Website)}" aria-label="Website: {E(new Uri(s.Website).Host)}">{E(new Uri(s.Website).Host)}</a>
        <button data-item-id="phone:tel:+{string.Concat(s.Phone.Where(char.IsDigit))}" aria-label="Phone: {E(s.Phone)}">{E(s.Phone)}</button>
        <button data-item-id="oloc" aria-label="Plus code: {E(s.PlusCode)}">{E(s.PlusCode)}</button>
        </div></div>
        """;

    private static string F(double value) => value.ToString("0.#######", CultureInfo.InvariantCulture);

    private static double P(string value) => double.Parse(value, CultureInfo.InvariantCulture);

    /// <summary>A continue address on a Google host, else the Google home page.</summary>
    private static string Safe(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Scheme == "https" && (u.Host == "google.com" || u.Host.EndsWith(".google.com")) ? url! : "https://www.google.com/";

    private static string SearchBox(string q) => $"""<form class="search-box" action="/search" method="GET"><input name="q" value="{E(q)}" aria-label="Search"> <button>Google Search</button></form>""";

    private static string SignIn(string next, string identifier, string title, string body) => Page("Sign in - Google Accounts", $"""
        <main class="signin-card"><h1>{title}</h1>{body}<div aria-live="assertive" class="signin-error"></div></main>
        """, $"data-continue=\"{E(next)}\" data-identifier=\"{E(identifier)}\"");

    private static string Page(string title, string body, string data = "") => $"""
        <!DOCTYPE html>
        <html lang="en"><head><meta charset="utf-8"><title>{E(title)}</title><link rel="stylesheet" href="/static/site.css"></head>
        <body class="google" {data}>{body}<script src="/static/google.js"></script></body></html>
        """;
}
