// Stands in for www.linkedin.com: guest home, sign-in through Google, feed with share box, profile editor, member and
// company pages with follow/connect/like/comment, the endpoints the page scripts call and the Voyager search API.
using System.Globalization;
using static Sites.SitesApp;
using Member = Sites.SitesStore.Member;
using Post = Sites.SitesStore.Post;

namespace Sites;

public static class LinkedInSite
{
    private const string Domain = ".www.linkedin.com";
    private const string Origin = "https://www.linkedin.com";
    private static readonly TimeSpan Year = TimeSpan.FromDays(365);

    private const string Banner = """
        <div id="artdeco-global-alert-container"><div class="artdeco-global-alert"><p>LinkedIn and 3rd parties use essential and non-essential cookies to provide, secure, analyze and improve our Services.</p><button type="button" class="artdeco-button" data-test-global-alert-action="0">Accept</button></div></div>
        """;

    public static void Map(WebApplication app, SitesStore store)
    {
        var site = app.MapGroup("").RequireHost("www.linkedin.com");
        Member? Me(HttpContext c) => store.SessionOf(Cookie(c.Request, "li_at"))?.Member;

        string Page(HttpContext c, string title, string main)
        {
            var me = Me(c);
            var nav = me == null ? "" : $"""<header class="global-nav"><a href="/feed/">Home</a> <a href="/in/{me.Slug}/">Me</a> <a href="/profile/edit">Edit profile</a> <a href="/logout">Sign out</a></header>""";
            return $"""
                <!DOCTYPE html>
                <html lang="en"><head><meta charset="utf-8"><title>{E(title)} | LinkedIn</title><link rel="stylesheet" href="/static/site.css"></head>
                <body>{(Cookie(c.Request, "li_gc") == null ? Banner : "")}{nav}
                <main>{main}</main>
                <script src="/static/linkedin.js"></script>
                </body></html>
                """;
        }

        // 页面：未登录时跳转，登录后由 render 生成
        void MapPage(string pattern, string signedOut, Func<HttpContext, Member, IResult> render) => site.MapGet(pattern, (HttpContext c) =>
        {
            lock (store) return Me(c) is { } me ? render(c, me) : Results.Redirect(signedOut);
        });

        site.MapGet("/", (HttpContext c) =>
        {
            lock (store) return Me(c) != null ? Results.Redirect("/feed") : Html(Page(c, "Log In or Sign Up", $"""
                <header class="guest-nav"><span class="logo">LinkedIn</span> <a class="nav__button-secondary" data-tracking-control-name="guest_homepage-basic_nav-header-signin" href="/login">Sign in</a></header>
                <h1>Welcome to your professional community</h1>
                <p>{store.D.Members.Count} members · {store.D.Companies.Count} companies</p>
                """));
        });
        // Sign-in here offers only the Google button, which links to Google's authorization URL
        // with a fresh random state; LinkedIn's own sign-in page also has an email and password
        // form.
        site.MapGet("/login", (HttpContext c) =>
        {
            var auth = "https://accounts.google.com/o/oauth2/v2/auth?client_id=linkedin&redirect_uri=" + Uri.EscapeDataString(Origin + "/oauth/google/callback")
                + "&response_type=code&scope=email&state=" + Guid.NewGuid().ToString("N");
            lock (store) return Me(c) != null ? Results.Redirect("/feed") : Html(Page(c, "Sign In", $"""
                <h1>Sign in</h1><p>Stay updated on your professional world.</p>
                <button type="button" class="alternate-signin__btn--google artdeco-button" data-href="{E(auth)}">Sign in with Google</button>
                """));
        });
        site.MapGet("/oauth/google/callback", (HttpContext c, string? code) =>
        {
            lock (store)
            {
                if (store.TakeCode(code) is not { } email) return Results.Redirect("/login");
                var (liAt, jsession) = store.SignIn(email);
                SetCookie(c.Response, "li_at", liAt, Domain, true, Year);
                SetCookie(c.Response, "JSESSIONID", $"\"{jsession}\"", Domain, false, Year);
                return Results.Redirect("/feed");
            }
        });
        site.MapGet("/logout", (HttpContext c) =>
        {
            lock (store)
            {
                if (Cookie(c.Request, "li_at") is { } liAt && store.D.Sessions.Remove(liAt)) store.Save();
            }
            SetCookie(c.Response, "li_at", "", Domain, true, TimeSpan.Zero);
            SetCookie(c.Response, "JSESSIONID", "", Domain, false, TimeSpan.Zero);
            return Results.Redirect("/");
        });

        // The feed holds only the member's own posts and those of followed members and companies,
        // newest first and cut at 30, unlike LinkedIn's ranked feed, which also shows connections'
        // and suggested activity and loads more on scroll.
        MapPage("/feed", "/", (c, me) =>
        {
            var posts = store.D.Posts.Where(p => p.Author == "in:" + me.Slug || me.Following.Contains(p.Author)).OrderByDescending(p => p.Created).Take(30);
            return Html(Page(c, "Feed", $"""
                <div class="feed-layout">
                <aside class="profile-card"><a href="/in/{me.Slug}/"><img class="profile-card-profile-picture" src="{Photo(me)}" alt="{E(me.Name)}"></a>
                <a class="profile-card-name" href="/in/{me.Slug}/">{E(me.Name)}</a><p>{E(store.Headline(me))}</p></aside>
                <section class="feed-main">
                <div class="share-box-feed-entry__top-bar"><img class="share-box__avatar" src="{Photo(me)}" alt=""><button type="button" class="share-box-feed-entry__trigger artdeco-button">Start a post</button></div>
                <div id="feed">{string.Concat(posts.Select(p => PostHtml(store, p, me)))}</div>
                </section></div>
                """));
        });
        MapPage("/profile/edit", "/login", (c, me) => Html(Page(c, "Edit profile", $"""
            <section class="profile-topcard">
            <div class="profile-background-image"><img class="profile-background-image__image" src="{Cover(me)}" alt="">
            <button type="button" class="profile-background-image__edit" aria-label="Edit background">{Icon("camera-small")}</button></div>
            <img class="profile-photo-edit__preview" src="{Photo(me)}" alt="{E(me.Name)}">
            <button type="button" class="profile-photo-edit__edit-btn artdeco-button">Edit photo</button>
            <a href="{Origin}/in/{me.Slug}/"><h1>{E(me.Name)}</h1></a>
            <p class="profile-topcard__headline">{E(store.Headline(me))}</p><p>{E(me.Location)}</p>
            </section>
            """)));
        MapPage("/in/{slug}", "/login", (c, me) =>
        {
            if (store.FindMember(c.GetRouteValue("slug") as string) is not { } m) return NotFound(c);
            var company = store.CompanyOf(m);
            bool following = me.Following.Contains("in:" + m.Slug), pending = me.Invitations.Contains(m.Slug);
            var actions = m == me ? """<a href="/profile/edit">Edit profile</a>""" : $"""
                <button type="button" class="follow artdeco-button" data-target="in/{m.Slug}" aria-pressed="{Bool(following)}">{(following ? "Following" : "Follow")}</button>
                <button type="button" class="connect artdeco-button" data-slug="{m.Slug}" aria-pressed="{Bool(pending)}">{(pending ? "Pending" : "Connect")}</button>
                """;
            return Html(Page(c, m.Name, $"""
                <section class="profile-topcard">
                <img class="profile-background-image__image" src="{Cover(m)}" alt="">
                <img class="pv-top-card-profile-picture__image" src="{Photo(m)}" alt="{E(m.Name)}">
                <h1>{E(m.Name)}</h1><p class="profile-topcard__headline">{E(store.Headline(m))}</p>
                <p>{E(m.Location)}{(company == null ? "" : $""" · <a href="/company/{company.Slug}/">{E(company.Name)}</a>""")}</p>
                <p><span class="follower-count">{store.Followers("in:" + m.Slug)}</span> followers</p>
                <div class="pv-top-card__actions">{actions}</div>
                </section>
                <section class="pv-about"><h2>About</h2><p>{E(m.Summary)}</p></section>
                {Activity(store, "in:" + m.Slug, me)}
                """));
        });
        MapPage("/company/{slug}", "/login", (c, me) =>
        {
            if (store.FindCompany(c.GetRouteValue("slug") as string) is not { } co) return NotFound(c);
            var following = me.Following.Contains("company:" + co.Slug);
            return Html(Page(c, co.Name, $"""
                <section class="org-top-card">
                <img class="org-top-card-primary-content__logo" src="/media/logo/{co.Slug}.png" alt="">
                <h1>{E(co.Name)}</h1>
                <p>{E(store.D.Industries.GetValueOrDefault(co.Industry.ToString()))} · {E(co.Hq)} · {Size(co.Size)} employees{(co.HasJobs ? " · Hiring" : "")}</p>
                <p><span class="follower-count">{store.Followers("company:" + co.Slug)}</span> followers</p>
                <div class="org-top-card__actions"><button type="button" class="follow artdeco-button" data-target="company/{co.Slug}" aria-pressed="{Bool(following)}">{(following ? "Following" : "Follow")}</button></div>
                </section>
                <section class="org-about"><h2>About</h2><p>{E(co.Description)}</p></section>
                {Activity(store, "company:" + co.Slug, me)}
                """));
        });
        IResult NotFound(HttpContext c) => Html(Page(c, "Page not found", "<h1>This page doesn’t exist</h1><p>Please check your URL or return to LinkedIn home.</p>"), 404);

        MapApi(site, store, Me);
    }

    private static void MapApi(RouteGroupBuilder site, SitesStore store, Func<HttpContext, Member?> me)
    {
        var api = site.MapGroup("/voyager/api").AddEndpointFilter(async (context, next) =>
        {
            var c = context.HttpContext;
            SitesStore.Session? session;
            lock (store) session = store.SessionOf(Cookie(c.Request, "li_at"))?.Session;
            if (session == null) return Results.Json(new { status = 401, message = "Unauthorized" }, statusCode: 401);
            if (c.Request.Headers["csrf-token"] != session.JSessionId) return Results.Json(new { status = 403, message = "CSRF check failed" }, statusCode: 403);
            return await next(context);
        });

        async Task<IResult> Upload(HttpContext c, Action<Member, string> set)
        {
            using var buffer = new MemoryStream();
            await c.Request.Body.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            if (ImageExtension(bytes) is not { } ext) return Results.Json(new { status = 400, message = "Not an image" }, statusCode: 400);
            lock (store)
            {
                var name = store.SaveMedia(bytes, ext);
                set(me(c)!, name);
                store.Save();
                return Results.Json(new { url = "/media/upload/" + name });
            }
        }
        api.MapPost("/me/photo", (Delegate)((HttpContext c) => Upload(c, (m, name) => m.Photo = name)));
        api.MapPost("/me/cover", (Delegate)((HttpContext c) => Upload(c, (m, name) => m.Cover = name)));
        api.MapPost("/posts", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            var files = new List<byte[]>();
            foreach (var file in form.Files)
            {
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                files.Add(buffer.ToArray());
            }
            var text = form["text"].ToString().Trim();
            // Attachments are accepted only when their first bytes match PNG, JPEG, GIF or WebP,
            // so a post here cannot carry the videos or documents LinkedIn lets members share.
            if (files.Any(f => ImageExtension(f) == null)) return Results.Json(new { status = 400, message = "Only images can be attached" }, statusCode: 400);
            if (text.Length == 0 && files.Count == 0) return Results.Json(new { status = 400, message = "Empty post" }, statusCode: 400);
            lock (store)
            {
                var m = me(c)!;
                var post = new Post
                {
                    Id = store.D.Posts.Max(p => p.Id) + 1, Author = "in:" + m.Slug, Text = text,
                    Images = [.. files.Select(f => store.SaveMedia(f, ImageExtension(f)!))],
                    Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                };
                store.D.Posts.Add(post);
                store.Save();
                return Results.Json(new { urn = "urn:li:activity:" + post.Id, html = PostHtml(store, post, m) });
            }
        });
        IResult Follow(HttpContext c, string kind, string slug, bool on)
        {
            lock (store)
            {
                var m = me(c)!;
                var target = kind + ":" + slug;
                if (kind == "in" ? store.FindMember(slug) == null || slug == m.Slug : kind != "company" || store.FindCompany(slug) == null) return Results.NotFound();
                m.Following.Remove(target);
                if (on) m.Following.Add(target);
                store.Save();
                return Results.Json(new { following = on, followers = store.Followers(target) });
            }
        }
        api.MapPut("/follows/{kind}/{slug}", (HttpContext c, string kind, string slug) => Follow(c, kind, slug, true));
        api.MapDelete("/follows/{kind}/{slug}", (HttpContext c, string kind, string slug) => Follow(c, kind, slug, false));
        // Connect only adds the slug to the sender's pending list, and no route here accepts,
        // declines or withdraws it, whereas on LinkedIn the invited member can accept and the
        // sender can withdraw.
        api.MapPut("/invitations/{slug}", (HttpContext c, string slug) =>
        {
            lock (store)
            {
                var m = me(c)!;
                if (store.FindMember(slug) == null || slug == m.Slug) return Results.NotFound();
                if (!m.Invitations.Contains(slug)) m.Invitations.Add(slug);
                store.Save();
                return Results.Json(new { pending = true });
            }
        });
        // A single on/off like per member and post replaces LinkedIn's several reaction types; the
        // count is recomputed by scanning every member's likes rather than stored on the post.
        IResult Like(HttpContext c, int id, bool on)
        {
            lock (store)
            {
                var m = me(c)!;
                if (store.D.Posts.All(p => p.Id != id)) return Results.NotFound();
                m.Likes.Remove(id);
                if (on) m.Likes.Add(id);
                store.Save();
                return Results.Json(new { liked = on, likes = store.D.Members.Count(x => x.Likes.Contains(id)) });
            }
        }
        api.MapPut("/posts/{id:int}/like", (HttpContext c, int id) => Like(c, id, true));
        api.MapDelete("/posts/{id:int}/like", (HttpContext c, int id) => Like(c, id, false));
        api.MapPost("/posts/{id:int}/comments", async (HttpContext c, int id) =>
        {
            var text = (await new StreamReader(c.Request.Body).ReadToEndAsync()).Trim();
            lock (store)
            {
                if (store.D.Posts.FirstOrDefault(p => p.Id == id) is not { } post) return Results.NotFound();
                if (text.Length == 0) return Results.Json(new { status = 400, message = "Empty comment" }, statusCode: 400);
                // Comments are flat plain text with no replies, reactions, editing or deleting,
                // all of which LinkedIn comments allow.
                var comment = new SitesStore.Comment(me(c)!.Slug, text, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                post.Comments.Add(comment);
                store.Save();
                return Results.Json(new { comments = post.Comments.Count, html = CommentHtml(store, comment) });
            }
        });

        api.MapGet("/search/people", (HttpRequest q) =>
        {
            var words = Words(q.Query["keywords"]);
            string? company = Text(q.Query["company"]), title = Text(q.Query["title"]);
            lock (store) return Paged(q, store.D.Members.Where(m =>
                words.All(w => Has(m.Name, w) || Has(store.Headline(m), w) || Has(m.Summary, w))
                && (company == null || Has(store.CompanyOf(m)?.Name, company))
                && (title == null || Has(m.Title, title))
                && In(q, "currentCompany", m.Company?.ToString())
                && In(q, "pastCompany", m.Past?.Select(x => x.ToString()).ToArray() ?? [])
                && In(q, "geoUrn", m.Geo?.ToString())
                && In(q, "industry", m.Industry?.ToString())
                && In(q, "profileLanguage", m.Language)
                && In(q, "serviceCategory", m.Services?.Select(x => x.ToString()).ToArray() ?? [])), m => new
                {
                    name = m.Name,
                    urn = "urn:li:fsd_profile:" + m.Id,
                    url = $"{Origin}/in/{m.Slug}/",
                    summary = m.Summary,
                    avatarUrl = Origin + Photo(m),
                    location = m.Location,
                    job = store.Headline(m),
                    insights = store.CompanyOf(m) is { } co ? $"Current: {m.Title} at {co.Name}" : null,
                });
        });
        api.MapGet("/search/companies", (HttpRequest q) =>
        {
            var words = Words(q.Query["keywords"]);
            var jobs = List(q, "hasJobs");
            lock (store) return Paged(q, store.D.Companies.Select(c => (c, summary: $"{store.D.Industries.GetValueOrDefault(c.Industry.ToString())} · {c.Hq}")).Where(x =>
                words.All(w => Has(x.c.Name, w) || Has(x.c.Description, w) || Has(x.summary, w))
                && In(q, "companyHqGeo", x.c.HqGeo.ToString())
                && In(q, "companySize", x.c.Size)
                && In(q, "industryCompanyVertical", x.c.Industry.ToString())
                && (jobs == null || jobs.Contains("true") == jobs.Contains("false") || jobs.Contains(x.c.HasJobs ? "true" : "false"))), x => new
                {
                    name = x.c.Name,
                    urn = "urn:li:fsd_company:" + x.c.Id,
                    url = $"{Origin}/company/{x.c.Slug}/",
                    summary = x.summary,
                    avatarUrl = $"{Origin}/media/logo/{x.c.Slug}.png",
                    description = x.c.Description,
                    followers = string.Format(CultureInfo.InvariantCulture, "{0:N0} followers", store.Followers("company:" + x.c.Slug)),
                });
        });
    }

    /// <summary>
    /// A member without an upload gets a generated pattern image, where LinkedIn shows a plain
    /// silhouette placeholder.
    /// </summary>
    private static string Photo(Member m) => m.Photo != null ? "/media/upload/" + m.Photo : $"/media/avatar/{m.Slug}.png";

    private static string Cover(Member m) => m.Cover != null ? "/media/upload/" + m.Cover : $"/media/cover/{m.Slug}.png";

    private static string Bool(bool value) => value ? "true" : "false";

    private static string Icon(string name) => $"""<svg data-test-icon="{name}" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24" width="24" height="24" aria-hidden="true"><rect x="3" y="7" width="18" height="12" rx="2" fill="currentColor"/><circle cx="12" cy="13" r="3.5" fill="#fff"/></svg>""";

    private static string Size(string? code) => code switch
    {
        "A" => "1", "B" => "2-10", "C" => "11-50", "D" => "51-200", "E" => "201-500", "F" => "501-1,000",
        "G" => "1,001-5,000", "H" => "5,001-10,000", "I" => "10,001+", _ => "",
    };

    private static (string Name, string Href, string Image) Author(SitesStore store, string key) =>
        key.StartsWith("in:") && store.FindMember(key[3..]) is { } m ? (m.Name, $"/in/{m.Slug}/", Photo(m))
        : key.StartsWith("company:") && store.FindCompany(key[8..]) is { } c ? (c.Name, $"/company/{c.Slug}/", $"/media/logo/{c.Slug}.png")
        : ("LinkedIn Member", "#", "/media/avatar/unknown.png");

    private static string Activity(SitesStore store, string author, Member me)
    {
        var posts = store.D.Posts.Where(p => p.Author == author).OrderByDescending(p => p.Created).ToList();
        return $"""<section class="pv-activity"><h2>Activity</h2>{(posts.Count == 0 ? "<p>No posts yet.</p>" : string.Concat(posts.Select(p => PostHtml(store, p, me))))}</section>""";
    }

    private static string PostHtml(SitesStore store, Post p, Member me)
    {
        var (name, href, image) = Author(store, p.Author);
        var images = p.Images.Count == 0 ? "" : $"""<div class="update-components-image">{string.Concat(p.Images.Select(i => $"""<img src="/media/upload/{i}" alt="">"""))}</div>""";
        return $"""
            <div class="feed-shared-update-v2" data-urn="urn:li:activity:{p.Id}">
            <div class="update-components-actor"><a href="{href}"><img class="update-components-actor__avatar" src="{image}" alt=""> <span class="update-components-actor__name">{E(name)}</span></a> <time>{DateTimeOffset.FromUnixTimeMilliseconds(p.Created):yyyy-MM-dd HH:mm}</time></div>
            <div class="update-components-text">{E(p.Text)}</div>{images}
            <div class="social-details-social-counts"><span class="likes-count">{store.D.Members.Count(x => x.Likes.Contains(p.Id))}</span> likes · <span class="comments-count">{p.Comments.Count}</span> comments</div>
            <div class="feed-shared-social-action-bar"><button type="button" class="react-button__trigger artdeco-button" aria-pressed="{Bool(me.Likes.Contains(p.Id))}">Like</button> <button type="button" class="comment-button artdeco-button">Comment</button></div>
            <div class="comments-comments-list">{string.Concat(p.Comments.Select(x => CommentHtml(store, x)))}</div>
            </div>
            """;
    }

    private static string CommentHtml(SitesStore store, SitesStore.Comment c)
    {
        var (name, href, _) = Author(store, "in:" + c.Author);
        return $"""<article class="comments-comment-item"><a class="comments-comment-item__author" href="{href}">{E(name)}</a> <span class="comments-comment-item__main-content">{E(c.Text)}</span></article>""";
    }

    private static string? ImageExtension(byte[] b) => b switch
    {
        [0x89, 0x50, 0x4E, 0x47, ..] => ".png",
        [0xFF, 0xD8, 0xFF, ..] => ".jpg",
        [0x47, 0x49, 0x46, 0x38, ..] => ".gif",
        [0x52, 0x49, 0x46, 0x46, _, _, _, _, 0x57, 0x45, 0x42, 0x50, ..] => ".webp",
        _ => null,
    };

    // —— search helpers ——

    private static string[] Words(string? text) => (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static string? Text(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    private static bool Has(string? text, string word) => text?.Contains(word, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>The ids of a comma-separated list parameter ("urn:li:geo:" prefixes dropped), or null when absent.</summary>
    private static string[]? List(HttpRequest q, string name)
    {
        var ids = ((string?)q.Query[name] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(x => x.Split(':')[^1]).ToArray();
        return ids.Length == 0 ? null : ids;
    }

    private static bool In(HttpRequest q, string name, params string?[] values) => List(q, name) is not { } ids || values.Any(v => v != null && ids.Contains(v, StringComparer.OrdinalIgnoreCase));

    private static IResult Paged<T>(HttpRequest q, IEnumerable<T> all, Func<T, object> map)
    {
        int start = Math.Max(0, int.TryParse(q.Query["start"], out var s) ? s : 0);
        int count = Math.Clamp(int.TryParse(q.Query["count"], out var n) ? n : 10, 1, 50);
        var list = all.ToList();
        return Results.Json(new { paging = new { start, count, total = list.Count }, elements = list.Skip(start).Take(count).Select(map).ToList() });
    }
}
