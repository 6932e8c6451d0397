// Stand-in for the update service (SrvUpdateService) that updmanager_cli talks to; the real one can't be had here.
// It answers <address>/SrvUpdateService/Update.mvc/Execute?<method>, where <method> is Base64 of the TripleDES
// (the key and IV of UpdateServiceProvider) encrypted UTF-16 call, for the three methods the client calls:
//   FileUpload_New (POST, the body is the file), DeleteForVerBuild_New, GetLastVersion.
// Packages are kept as files under <store>/<db>/<type>/<version>/<build>/<packageType>/<id>/<name>;
// <store> is set with --store DIR, a temp folder by default.
using System.Security.Cryptography;
using System.Text;

var app = WebApplication.CreateBuilder(args).Build();
var store = app.Configuration["store"] ?? Path.Combine(Path.GetTempPath(), "UpdateService");
Directory.CreateDirectory(store);
app.Logger.LogInformation("Packages are kept in {Store}", store);

var des = TripleDES.Create();
des.Key = Convert.FromBase64String("S0VZX1BMQUNFSE9MREVSXw==");
des.IV = Convert.FromBase64String("SVZfUExBQ0U=");

app.Map("/SrvUpdateService/Update.mvc/Execute", async (HttpContext ctx) =>
{
    // the client does not URL-encode the Base64 text, so the raw query string is read
    var cipher = Convert.FromBase64String(ctx.Request.QueryString.Value!.TrimStart('?'));
    var call = Encoding.Unicode.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length)).Split('?', 2);
    var p = (call.Length > 1 ? call[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries)
        .Select(x => x.Split('=', 2)).ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : "");
    var db = p.GetValueOrDefault("db", "0");
    switch (call[0])
    {
        case "FileUpload_New":
            var dir = Path.Combine(store, db, p["type"], p["version"], p["build"], p["packageType"], p["id"]);
            Directory.CreateDirectory(dir);
            await using (var file = File.Create(Path.Combine(dir, p["name"])))
                await ctx.Request.Body.CopyToAsync(file);
            return Results.Text("1");
        case "DeleteForVerBuild_New":
            var build = Path.Combine(store, db, p["type"], p["version"], p["build"]);
            if (Directory.Exists(build))
                Directory.Delete(build, true);
            return Results.Text("1");
        case "GetLastVersion":
            var major = p.GetValueOrDefault("majorVersion");
            var last = Directory.GetDirectories(store).Select(d => Path.Combine(d, p["type"])).Where(Directory.Exists)
                .SelectMany(Directory.GetDirectories).SelectMany(Directory.GetDirectories)
                .Select(b => (Version: Path.GetFileName(Path.GetDirectoryName(b))!, Build: Path.GetFileName(b)))
                .Where(v => Version.TryParse(v.Version, out _) && (major == null || v.Version.Split('.')[0] == major))
                .OrderBy(v => Version.Parse(v.Version)).ThenBy(v => v.Build, StringComparer.Ordinal)
                .LastOrDefault();
            return Results.Text(last.Version == null ? "" : last.Version + "." + last.Build);
        default:
            return Results.BadRequest("Unknown method " + call[0]);
    }
});

app.Run();
