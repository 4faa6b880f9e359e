// Stand-in for the EvveTix web service, used for local runs and tests; not the real service.
// All state lives on disk under the folder given by --root (own state in <root>/.evvetix).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Bcpg.OpenPgp;

var b = WebApplication.CreateBuilder(args);
b.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
var app = b.Build();
var root = Path.GetFullPath(b.Configuration["root"] ?? "root");
var st = Path.Combine(root, ".evvetix");
Directory.CreateDirectory(st);
string S(params string[] p) => Path.Combine([st, .. p]);
var idf = S("ids.json");
var tf = S("tokens.txt");
var ids = File.Exists(idf) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(idf))! : [];
var gate = new object();

int Id(string p)
{
    lock (gate)
    {
        var k = Path.GetRelativePath(root, p).Replace('\\', '/');
        if (!ids.TryGetValue(k, out var i)) { ids[k] = i = ids.Count + 1; File.WriteAllText(idf, JsonSerializer.Serialize(ids)); }
        return i;
    }
}
string? At(string? v)
{
    if (!int.TryParse(v, out var i)) return null;
    lock (gate) { var k = ids.FirstOrDefault(e => e.Value == i).Key; return k == null ? null : Path.Combine(root, k); }
}
IResult E(int c, string m) => Results.Json(new { success = false, error_code = c, error_message = m }, statusCode: c);
IResult Ok(object o) => Results.Json(o);
async Task<IFormCollection> F(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
string Fn(IFormFile f) => Path.GetFileName(f.FileName.Replace('\\', '/'));
string? Name(IFormFile? f) { var n = f == null ? "" : Fn(f); return n == "" || n[0] == '.' ? null : n; }
async Task Save(IFormFile f, string p) { using var s = File.Create(p); await f.CopyToAsync(s); }
string? Key(string? e)
{
    var k = e?.Trim().ToLowerInvariant();
    return string.IsNullOrEmpty(k) || k[0] == '.' || k.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? null : k;
}
(int, string) Next(string kind)
{
    lock (gate)
    {
        var d = S(kind);
        Directory.CreateDirectory(d);
        var n = Directory.GetDirectories(d).Select(x => int.TryParse(Path.GetFileName(x), out var i) ? i : 0).DefaultIfEmpty().Max() + 1;
        return (n, Directory.CreateDirectory(Path.Combine(d, n + "")).FullName);
    }
}
bool Authed(string t) { lock (gate) return File.Exists(tf) && File.ReadLines(tf).Contains(t); }

app.Use(async (c, next) =>
{
    var t = c.Request.Headers.Authorization.ToString();
    if (c.Request.Path != "/oauth/token" && !(t.StartsWith("Bearer ") && Authed(t[7..].Trim())))
    { await E(401, "Unauthorized").ExecuteAsync(c); return; }
    await next(c);
});

app.MapPost("/oauth/token", () =>
{
    var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    lock (gate) File.AppendAllText(tf, t + "\n");
    return Ok(new { access_token = t });
});

app.MapPost("/listing", async (HttpRequest r) =>
{
    L? q;
    try { q = r.ContentLength == 0 ? null : await r.ReadFromJsonAsync<L>(); } catch { return E(400, "Bad request"); }
    var d = q?.FolderId is int i ? At(i + "") : root;
    if (d == null || !Directory.Exists(d)) return E(404, "Folder not found");
    IEnumerable<string> V(string[] x) => x.Select(Path.GetFileName).Where(n => n![0] != '.').Order(StringComparer.OrdinalIgnoreCase).Select(n => Path.Combine(d, n!));
    return Ok(new
    {
        success = true,
        listing = V(Directory.GetDirectories(d)).Select(p => new X(Id(p), Path.GetFileName(p), 1, null))
            .Concat(V(Directory.GetFiles(d)).Select(p => new X(Id(p), Path.GetFileName(p), 2, Path.GetExtension(p) is { Length: > 1 } e ? e[1..] : null)))
    });
});

app.MapPost("/portals/list", () => Ok(new
{
    success = true,
    portals = (Directory.Exists(S("portals")) ? Directory.GetDirectories(S("portals")) : []).Select(d =>
    {
        var p = JsonSerializer.Deserialize<P>(File.ReadAllText(Path.Combine(d, ".portal.json")))!;
        return new { id = Id(d), p.Name, p.Invites, p.Members };
    }).OrderBy(p => p.id)
}));

app.MapPost("/portals/sendfile", async (HttpRequest r) =>
{
    var f = await F(r);
    var k = Key(f["email"]);
    var file = f.Files["file"];
    var n = Name(file);
    if (k == null || n == null) return E(400, "Bad request");
    var d = S("portals", k);
    var m = Path.Combine(d, ".portal.json");
    lock (gate) if (!File.Exists(m)) { Directory.CreateDirectory(d); File.WriteAllText(m, JsonSerializer.Serialize(new P("Portal " + k, [new(k)], []))); }
    await Save(file!, Path.Combine(d, n));
    lock (gate) File.AppendAllText(Path.Combine(d, ".messages.txt"), JsonSerializer.Serialize(new { file = n, message = f["message"].ToString() }) + "\n");
    return Ok(new { success = true, url = $"{Base(r)}/portals/{Id(d)}" });
});

app.MapPost("/signing/request", async (HttpRequest r) =>
{
    var f = await F(r);
    var file = f.Files["file"];
    var n = Name(file);
    string[] to = [];
    try { to = JsonDocument.Parse(f["recipients"].ToString()).RootElement.EnumerateArray().Select(e => e.GetProperty("email_address").GetString()!).ToArray(); } catch { n = null; }
    if (n == null) return E(400, "Bad request");
    var (i, d) = Next("signing");
    await Save(file!, Path.Combine(d, n));
    File.WriteAllText(Path.Combine(d, ".request.json"), JsonSerializer.Serialize(new { action = f["action"].ToString(), file = n, recipients = to }));
    return Ok(new { success = true, signing_url = $"{Base(r)}/signing/{i}" });
});

app.MapPost("/file/upload", async (HttpRequest r) =>
{
    var f = await F(r);
    var file = f.Files["file"];
    var n = Name(file);
    var d = At(f["folder_id"]);
    if (d == null || !Directory.Exists(d)) return E(404, "Folder not found");
    if (n == null) return E(400, "Bad request");
    await Save(file!, Path.Combine(d, n));
    return Ok(new { success = true });
});

app.MapPost("/file/download", async (HttpRequest r) =>
{
    var p = At((await F(r))["file_id"]);
    return p != null && File.Exists(p) ? Results.File(p, "application/octet-stream", Path.GetFileName(p)) : E(404, "File not found");
});

app.MapPost("/email/encryption/send", async (HttpRequest r) =>
{
    var f = await F(r);
    var fs = f.Files.GetFiles("attachments");
    var (i, d) = Next("messages");
    for (var j = 0; j < fs.Count; j++) await Save(fs[j], Path.Combine(d, j + ""));
    File.WriteAllText(Path.Combine(d, ".message.json"), JsonSerializer.Serialize(new M(f["sender_email"].ToString(),
        f["recipient_email"].ToString(), f["subject"].ToString(), f["body"].ToString(), fs.Select(Fn).ToArray())));
    return Ok(new { success = true, email_url = $"{Base(r)}/email/encryption/message/{i}", sender_email_id = i + "" });
});

app.MapPost("/email/encryption/receive", async (HttpRequest r) =>
{
    var u = (await F(r))["email_url"].ToString().Split('?', '#')[0].TrimEnd('/');
    var d = int.TryParse(u[(u.LastIndexOf('/') + 1)..], out var i) ? S("messages", i + "") : "";
    var m = Path.Combine(d, ".message.json");
    if (d == "" || !File.Exists(m)) return E(404, "Message not found");
    var x = JsonSerializer.Deserialize<M>(File.ReadAllText(m))!;
    return Ok(new
    {
        success = true, x.Subject, x.Body,
        attachments = x.Names.Select((n, j) => new { name = n, content = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(d, j + ""))) })
    });
});

app.MapPost("/email/encryption/end-to-end/public-key/get", async (HttpRequest r) =>
{
    var k = Key((await F(r))["email"]);
    var p = S("keys", k + ".asc");
    return k != null && File.Exists(p) ? Ok(new { success = true, public_key = File.ReadAllText(p) }) : E(404, "Public key not found");
});

app.MapPost("/email/encryption/end-to-end/public-key/replace", async (HttpRequest r) =>
{
    var a = (await F(r))["public_key"].ToString();
    string? k;
    try
    {
        var u = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.UTF8.GetBytes(a))))
            .GetKeyRings().SelectMany(x => x.GetPublicKeys()).SelectMany(x => x.GetUserIds()).First();
        var mt = Regex.Match(u, "<([^>]*)>");
        k = Key(mt.Success ? mt.Groups[1].Value : u);
    }
    catch { k = null; }
    if (k == null) return E(400, "Invalid public key");
    Directory.CreateDirectory(S("keys"));
    File.WriteAllText(S("keys", k + ".asc"), a);
    return Ok(new { success = true });
});

app.Run();

record L(int? FolderId);
record X(int Id, string Name, int Type, string? Extension);
record Em(string Email);
record P(string Name, Em[] Invites, Em[] Members);
record M(string SenderEmail, string RecipientEmail, string Subject, string Body, string[] Names);
