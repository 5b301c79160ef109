// Stands in for the LinkedIn and Google back ends: members, companies, posts, sessions, Google accounts, places and
// shops, kept in one JSON file (sites.json) in the data folder and seeded from seed.jsonc on first start.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sites;

public class SitesStore
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        ReadCommentHandling = JsonCommentHandling.Skip,
    };

    private readonly string _file;
    private readonly ConcurrentDictionary<string, (string Email, DateTimeOffset Expires)> _codes = new();

    public string MediaFolder { get; }
    public Data D { get; }

    public SitesStore(string folder)
    {
        _file = Path.Combine(folder, "sites.json");
        MediaFolder = Directory.CreateDirectory(Path.Combine(folder, "media")).FullName;
        if (File.Exists(_file))
        {
            D = JsonSerializer.Deserialize<Data>(File.ReadAllText(_file), Json)!;
            return;
        }
        using var seed = typeof(SitesStore).Assembly.GetManifestResourceStream("seed.jsonc")!;
        D = JsonSerializer.Deserialize<Data>(seed, Json)!;
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        for (int i = 0; i < D.Members.Count; i++)
        {
            D.Members[i].Id = i + 1;
            D.Members[i].Industry ??= CompanyOf(D.Members[i])?.Industry;
        }
        // 每个种子会员与公司各有一条动态，时间依次错开一小时
        foreach (var (author, text) in D.Companies.Select(c => ("company:" + c.Slug, c.Post)).Concat(D.Members.Select(m => ("in:" + m.Slug, m.Post))))
        {
            D.Posts.Add(new Post { Id = D.Posts.Count + 1, Author = author, Text = text!, Created = now - (D.Posts.Count + 1) * 3_600_000L });
        }
        D.Companies.ForEach(c => c.Post = null);
        D.Members.ForEach(m => m.Post = null);
        Save();
    }

    public void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(D, Json));

    public class Data
    {
        public Dictionary<string, string> Industries { get; set; } = [];
        public Dictionary<string, string> Services { get; set; } = [];
        public List<Company> Companies { get; set; } = [];
        public List<Member> Members { get; set; } = [];
        public List<Place> Places { get; set; } = [];
        public List<Shop> Shops { get; set; } = [];
        public List<Post> Posts { get; set; } = [];
        public List<GoogleAccount> GoogleAccounts { get; set; } = [];
        /// <summary>li_at → session.</summary>
        public Dictionary<string, Session> Sessions { get; set; } = [];
        /// <summary>SID → Google e-mail.</summary>
        public Dictionary<string, string> GoogleSessions { get; set; } = [];
    }

    public class Member
    {
        public int Id { get; set; }
        public required string Slug { get; set; }
        public required string Name { get; set; }
        public string? Title { get; set; }
        public int? Company { get; set; }
        public int[]? Past { get; set; }
        public string? Location { get; set; }
        public int? Geo { get; set; }
        public int? Industry { get; set; }
        public string? Language { get; set; }
        public int[]? Services { get; set; }
        public string? Summary { get; set; }
        public string? Email { get; set; }
        /// <summary>Uploaded file names under media/; null = generated image.</summary>
        public string? Photo { get; set; }
        public string? Cover { get; set; }
        public string? Post { get; set; }
        /// <summary>"in:{slug}" or "company:{slug}".</summary>
        public List<string> Following { get; set; } = [];
        public List<string> Invitations { get; set; } = [];
        public List<int> Likes { get; set; } = [];
    }

    public class Company
    {
        public int Id { get; set; }
        public required string Slug { get; set; }
        public required string Name { get; set; }
        public string? Description { get; set; }
        public int Followers { get; set; }
        public int Industry { get; set; }
        public string? Size { get; set; }
        public int HqGeo { get; set; }
        public string? Hq { get; set; }
        public bool HasJobs { get; set; }
        public string? Post { get; set; }
    }

    public class Post
    {
        public int Id { get; set; }
        public required string Author { get; set; }
        public string Text { get; set; } = "";
        public List<string> Images { get; set; } = [];
        public long Created { get; set; }
        public List<Comment> Comments { get; set; } = [];
    }

    public record Comment(string Author, string Text, long Created);

    public record Session(int MemberId, string JSessionId);

    public record GoogleAccount(string Email, string Salt, string Hash);

    public record Place(string Name, double Lat, double Lon);

    public record Shop(int Id, string Name, string Kind, double Lat, double Lon, string Address, string Phone, string Website, string PlusCode);

    // —— LinkedIn ——

    public Member? FindMember(string? slug) => D.Members.FirstOrDefault(x => string.Equals(x.Slug, slug, StringComparison.OrdinalIgnoreCase));

    public Company? FindCompany(string? slug) => D.Companies.FirstOrDefault(x => string.Equals(x.Slug, slug, StringComparison.OrdinalIgnoreCase));

    public Company? CompanyOf(Member m) => D.Companies.FirstOrDefault(x => x.Id == m.Company);

    public string Headline(Member m) => CompanyOf(m) is { } c ? $"{m.Title} at {c.Name}" : m.Title ?? "";

    public int Followers(string target) => D.Members.Count(x => x.Following.Contains(target))
        + (target.StartsWith("company:") ? FindCompany(target[8..])?.Followers ?? 0 : 0);

    public (Member Member, Session Session)? SessionOf(string? liAt)
    {
        if (liAt == null || !D.Sessions.TryGetValue(liAt, out var s)) return null;
        return D.Members.FirstOrDefault(x => x.Id == s.MemberId) is { } m ? (m, s) : null;
    }

    /// <summary>Signs in the member with this Google e-mail, creating the member on first use; returns (li_at, JSESSIONID).</summary>
    public (string LiAt, string JSessionId) SignIn(string email)
    {
        var m = D.Members.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
        if (m == null)
        {
            var words = email.Split('@')[0].Split(['.', '_', '-', '+'], StringSplitOptions.RemoveEmptyEntries);
            var name = string.Join(' ', words.Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
            m = new Member
            {
                Id = D.Members.Max(x => x.Id) + 1,
                Name = name.Length > 0 ? name : email,
                Slug = string.Join('-', words.Select(w => w.ToLowerInvariant())) + "-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(2)),
                Email = email,
                Language = "en",
            };
            D.Members.Add(m);
        }
        var liAt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        var jsession = "ajax:" + string.Concat(Enumerable.Range(0, 19).Select(_ => (char)('0' + RandomNumberGenerator.GetInt32(10))));
        // A session stored here has no expiry and stays valid for as long as it is kept in
        // sites.json, unlike LinkedIn, where a li_at session does run out.
        D.Sessions[liAt] = new Session(m.Id, jsession);
        Save();
        return (liAt, jsession);
    }

    public string SaveMedia(byte[] bytes, string extension)
    {
        var name = Guid.NewGuid().ToString("N") + extension;
        File.WriteAllBytes(Path.Combine(MediaFolder, name), bytes);
        return name;
    }

    // —— Google ——

    /// <summary>Checks the password of a stand-in Google account; an unknown e-mail is registered with it. Returns the SID or null.</summary>
    public string? GoogleSignIn(string email, string password)
    {
        var account = D.GoogleAccounts.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
        // An e-mail with no account here is given one with whatever password was sent and is
        // signed in at once, unlike Google, which refuses to sign in an account that does not
        // exist.
        if (account == null)
        {
            var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            D.GoogleAccounts.Add(account = new GoogleAccount(email, salt, Hash(salt, password)));
        }
        else if (account.Hash != Hash(account.Salt, password))
        {
            return null;
        }
        var sid = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
        D.GoogleSessions[sid] = account.Email;
        Save();
        return sid;
    }

    private static string Hash(string salt, string password) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));

    public string NewCode(string email)
    {
        var code = "4/" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        _codes[code] = (email, DateTimeOffset.UtcNow.AddMinutes(10));
        return code;
    }

    public string? TakeCode(string? code) =>
        code != null && _codes.TryRemove(code, out var c) && c.Expires > DateTimeOffset.UtcNow ? c.Email : null;
}
