/*
 * Checks that GetDomainsAsync requests /api/domains at the address in WELDATOR_PORTAL_URL and maps
 * the snake_case keys in order, then that an address with no listener makes it throw; a TestServer
 * answers with fixed JSON and records the requested path.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RemoteMonitorAi.Common.Services;
using Xunit;

namespace WeldaTor.Tests;

public class DomainApiServiceTests
{
    [Fact]
    public async Task GetDomainsAsync_ReadsThePortalsListInOrder_AndThrowsWhenThePortalIsDown()
    {
        // The second entry has an empty login_url, which must come back as an empty string, not
        // null.
        const string json = "[{\"display_name\":\"Clinic\",\"url\":\"https://clinic.example\",\"login_url\":\"https://clinic.example/login\"},"
            + "{\"display_name\":\"Lab\",\"url\":\"https://lab.example\",\"login_url\":\"\"}]";
        string? requested = null;
        using var server = new TestServer(c => { requested = c.Request.Url!.AbsolutePath; TestServer.Write(c, Encoding.UTF8.GetBytes(json)); });
        try
        {
            Environment.SetEnvironmentVariable("WELDATOR_PORTAL_URL", server.Url);
            var domains = await new DomainApiService().GetDomainsAsync();

            Assert.Equal("/api/domains", requested);
            Assert.Equal(2, domains.Count);
            Assert.Equal(("Clinic", "https://clinic.example", "https://clinic.example/login"), (domains[0].DisplayName, domains[0].Url, domains[0].LoginUrl));
            Assert.Equal(("Lab", "https://lab.example", ""), (domains[1].DisplayName, domains[1].Url, domains[1].LoginUrl));

            // FreePort hands back a port that was just released, so the connection is refused and
            // GetStringAsync throws HttpRequestException.
            Environment.SetEnvironmentVariable("WELDATOR_PORTAL_URL", $"http://127.0.0.1:{TestServer.FreePort()}");
            await Assert.ThrowsAsync<HttpRequestException>(() => new DomainApiService().GetDomainsAsync());
        }
        finally
        {
            // Clearing the variable lets later tests use the built-in portal address.
            Environment.SetEnvironmentVariable("WELDATOR_PORTAL_URL", null);
        }
    }
}
