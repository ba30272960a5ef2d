// Stand-in for the WeldaTor portal and update server, so the program and its updater can be tried
// on this machine; it is not the real server. It serves DIR/domains.json and the installer of
// highest version in DIR/updates/ (named WeldaTor-<version>.<ext>), with its size and SHA256.
// Usage: dotnet run --project stubs/PortalServer -- --urls http://127.0.0.1:5080 [--data DIR]
using System.Security.Cryptography;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
string dataDir = Path.GetFullPath(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
string updatesDir = Path.Combine(dataDir, "updates");

app.MapGet("/", () => "WeldaTor portal stand-in");

app.MapGet("/api/domains", () => Results.File(Path.Combine(dataDir, "domains.json"), "application/json"));

app.MapGet("/api/installer-update.php", (HttpRequest request) =>
{
    var latest = Directory.EnumerateFiles(updatesDir)
        .Select(path => (path, match: Regex.Match(Path.GetFileName(path), @"^WeldaTor-(\d+(?:\.\d+){1,3})\.\w+$")))
        .Where(f => f.match.Success)
        .Select(f => (f.path, version: Version.Parse(f.match.Groups[1].Value)))
        .OrderByDescending(f => f.version)
        .FirstOrDefault();
    if (latest.path == null)
        return Results.Json(new { success = false, message = "No update is available.", data = (object?)null });

    var file = new FileInfo(latest.path);
    using var stream = file.OpenRead();
    return Results.Json(new
    {
        success = true,
        message = "",
        data = new
        {
            version = "v" + latest.version,
            download_url = $"{request.Scheme}://{request.Host}/downloads/{Uri.EscapeDataString(file.Name)}",
            file_hash = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant(),
            file_size = file.Length,
            file_exists = true,
            hash_algorithm = "SHA256",
            release_date = file.LastWriteTimeUtc.ToString("yyyy-MM-dd"),
            release_notes = ""
        }
    });
});

app.MapGet("/downloads/{name}", (string name) =>
{
    string path = Path.Combine(updatesDir, Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
});

app.Run();
