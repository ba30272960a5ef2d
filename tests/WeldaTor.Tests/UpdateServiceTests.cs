/*
 * Runs UpdateService with a RenriRixUpdateChannel against a TestServer that plays the update
 * endpoint and the download path. Mutable fields shape each answer: _version, _hash and _size go
 * into the check's JSON, _failures makes downloads fail first and _checks counts requests to the
 * check endpoint. The constructor points WELDATOR_UPDATE_URL at this server, and Dispose puts back
 * every environment variable a test touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenriRix.Updates;
using Xunit;

namespace WeldaTor.Tests;

/// <summary>
/// UpdateService on a RenriRixUpdateChannel against a test update server; downloads land in a
/// temporary folder of the test's own (TMPDIR).
/// </summary>
public sealed class UpdateServiceTests : IDisposable
{
    /// <summary>
    /// Both the expected hash and the expected size are derived from these bytes, so a download
    /// matches unless a test changes _hash or _size.
    /// </summary>
    private static readonly byte[] Installer = Encoding.UTF8.GetBytes("WeldaTor installer bytes");
    private readonly string _temp = Directory.CreateTempSubdirectory("weldator-tests-").FullName;
    private readonly string? _oldTemp = Environment.GetEnvironmentVariable("TMPDIR");
    private readonly string? _oldPath = Environment.GetEnvironmentVariable("PATH");
    private readonly TestServer _server;
    /// <summary>
    /// A version above any installed build, so the first check reports an update.
    /// </summary>
    private string _version = "v99.0.0";
    private string _hash = Convert.ToHexString(SHA256.HashData(Installer)).ToLowerInvariant();
    private int _size = Installer.Length;
    /// <summary>
    /// Each download request while this is above zero gets a 503 and lowers it by one.
    /// </summary>
    private int _failures;
    private int _checks;

    public UpdateServiceTests()
    {
        _server = new TestServer(Serve);
        Environment.SetEnvironmentVariable("TMPDIR", _temp);
        Environment.SetEnvironmentVariable("WELDATOR_UPDATE_URL", _server.Url + "/api/installer-update.php");
    }

    private void Serve(HttpListenerContext context)
    {
        // Any other path is treated as a download of the installer.
        if (context.Request.Url!.AbsolutePath == "/api/installer-update.php")
        {
            _checks++;
            var data = new { version = _version, download_url = _server.Url + "/downloads/WeldaTor-99.0.0.msi", file_hash = _hash, file_size = _size, hash_algorithm = "SHA256" };
            TestServer.Write(context, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { success = true, message = "", data })));
        }
        else if (_failures-- > 0)
            context.Response.StatusCode = 503;
        else
            TestServer.Write(context, Installer);
    }

    /// <summary>
    /// Each call builds a fresh channel, so it reads WELDATOR_UPDATE_URL as it is at that moment.
    /// </summary>
    private static UpdateService NewService() => new UpdateService(new RenriRixUpdateChannel("test"));

    [Fact]
    public async Task Check_ReportsOnlyANewerVersion_AndNothingWhenTheServerFails()
    {
        var service = NewService();
        var statuses = new List<UpdateServiceStatus>();
        Update[]? announced = null;
        service.StatusChanged += statuses.Add;
        service.UpdatesAvailable += u => announced = u;

        Update update = Assert.Single(await service.CheckForUpdates());
        Assert.Equal(("WeldaTor", new Version(99, 0, 0), "WeldaTor-99.0.0.msi"), (update.Product, update.Version, update.Filename));
        Assert.Equal(_hash, update.ApiResponse.Data.HashCode);
        // CheckForUpdates stores the very array it announces, so the two references are the same.
        Assert.Same(service.AvailableUpdates, announced);
        // Status raises only on real changes, and AutoDownloadUpdates is off, so exactly Checking
        // then Idle are recorded.
        Assert.Equal(new[] { UpdateServiceStatus.Checking, UpdateServiceStatus.Idle }, statuses);

        // A version equal to the installed assembly's is not newer, so the check reports nothing.
        _version = "v" + typeof(RenriRixUpdateChannel).Assembly.GetName().Version;
        Assert.Empty(await service.CheckForUpdates());

        // With no listener the channel fails; CheckForUpdates logs it, returns an empty array and
        // still ends in Idle.
        Environment.SetEnvironmentVariable("WELDATOR_UPDATE_URL", $"http://127.0.0.1:{TestServer.FreePort()}/api/installer-update.php");
        service = NewService();
        Assert.Empty(await service.CheckForUpdates());
        Assert.Equal(UpdateServiceStatus.Idle, service.Status);
    }

    [Fact]
    public async Task Download_RetriesAfterA503_AndKeepsTheVerifiedFile()
    {
        // The first download request gets a 503, so success proves the channel retried.
        _failures = 1;
        var service = NewService();
        var progress = new List<int>();
        Update[]? announced = null;
        // Progress<int> may run its handler on another thread after the await returns, hence the
        // lock here and the wait below.
        service.UpdatesDownloadProgressChanged += p => { lock (progress) progress.Add(p); };
        service.UpdatesDownloaded += u => announced = u;

        Update update = Assert.Single(await service.DownloadUpdates(await service.CheckForUpdates()));

        Assert.True(update.IsDownloaded);
        Assert.Equal(Installer, File.ReadAllBytes(update.DownloadedFile));
        Assert.Equal(new[] { update }, announced);
        Assert.True(TestServer.WaitFor(() => { lock (progress) return progress.Count > 0; }));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Download_RejectsAFileWhoseChecksumOrSizeDiffers(bool badChecksum)
    {
        // A hash of a different value, or a size one byte too big, must both make the channel
        // reject the file.
        if (badChecksum)
            _hash = new string('0', 64);
        else
            _size = Installer.Length + 1;
        var service = NewService();
        Update[] updates = await service.CheckForUpdates();

        Assert.Empty(await service.DownloadUpdates(updates));
        Assert.False(updates[0].IsDownloaded);
        // A rejected file must not stay in the temporary folder.
        Assert.Empty(Directory.GetFiles(_temp, "*.msi"));
    }

    [Fact]
    public async Task Install_OpensTheDownloadedFileThroughTheShell()
    {
        string log = Path.Combine(_temp, "opened.log");
        // With UseShellExecute on Linux the file is handed to an opener program found on PATH; the
        // test expects the program in stubs to write the opened path to XDG_OPEN_LOG.
        Environment.SetEnvironmentVariable("PATH", TestServer.StubsFolder() + Path.PathSeparator + _oldPath);
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
        var service = NewService();
        Update[] downloaded = await service.DownloadUpdates(await service.CheckForUpdates());
        var statuses = new List<UpdateServiceStatus>();
        // Subscribing after the download means only InstallUpdates' own status changes are
        // recorded.
        service.StatusChanged += statuses.Add;

        await service.InstallUpdates(downloaded);

        // The trailing newline shows the opener has finished writing the path.
        Assert.True(TestServer.WaitFor(() => File.Exists(log) && File.ReadAllText(log).EndsWith('\n')));
        Assert.Equal(downloaded[0].DownloadedFile, File.ReadAllText(log).TrimEnd('\n'));
        Assert.Equal(new[] { UpdateServiceStatus.Installing, UpdateServiceStatus.Idle }, statuses);
    }

    [Fact]
    public async Task OnLaunchChecker_ChecksWhenRegistered_IsAddedOnce_AndUnregisters()
    {
        var service = NewService();
        var idle = new TaskCompletionSource();
        service.StatusChanged += s => { if (s == UpdateServiceStatus.Idle) idle.TrySetResult(); };
        var checker = new OnLaunchUpdateChecker();

        service.RegisterUpdateChecker(checker);
        // Registering the checker is expected to start a check; its final Idle completes this
        // task.
        await idle.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // A second, separate instance must count as already registered, so neither a new checker
        // nor a second check appears.
        service.RegisterUpdateChecker(new OnLaunchUpdateChecker());

        Assert.Single(service.AvailableUpdates);
        Assert.Single(service.UpdateCheckers);
        Assert.Equal(1, _checks);

        service.UnregisterUpdateChecker(checker);
        Assert.Empty(service.UpdateCheckers);
        // Unregistering is expected to clear the checker's link to the service.
        Assert.Null(checker.Service);
    }

    [Fact]
    public async Task SwitchChannel_SendsTheNextCheckToTheNewChannel()
    {
        var channel = new RenriRixUpdateChannel("test");
        // The channel above was built before this change, the service's own channel after,
        // pointing at a port with no listener.
        Environment.SetEnvironmentVariable("WELDATOR_UPDATE_URL", $"http://127.0.0.1:{TestServer.FreePort()}/api/installer-update.php");
        var service = NewService();

        service.SwitchChannel(channel);

        // Success, with one request on the test server, shows the check went through the
        // switched-in channel.
        Assert.Single(await service.CheckForUpdates());
        Assert.Equal(1, _checks);
    }

    [Fact]
    public async Task GetAvailableUpdates_KeepsOnlyThatProductsNewerUpdates()
    {
        var service = NewService();
        await service.CheckForUpdates();

        // 98.0 is below 99.0.0, so the update counts; 99.0.0 is not greater than itself, and a
        // different product name never matches.
        Assert.Single(service.GetAvailableUpdates(new Product("WeldaTor", new Version(98, 0))));
        Assert.Empty(service.GetAvailableUpdates(new Product("WeldaTor", new Version(99, 0, 0))));
        Assert.Empty(service.GetAvailableUpdates(new Product("Other", new Version(1, 0))));
    }

    public void Dispose()
    {
        _server.Dispose();
        Environment.SetEnvironmentVariable("TMPDIR", _oldTemp);
        Environment.SetEnvironmentVariable("PATH", _oldPath);
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
        Environment.SetEnvironmentVariable("WELDATOR_UPDATE_URL", null);
        Directory.Delete(_temp, true);
    }
}
