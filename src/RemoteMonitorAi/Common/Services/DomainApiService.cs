using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RemoteMonitorAi.Common.Entities;

namespace RemoteMonitorAi.Common.Services
{
    /// <summary>
    /// Reads the list of domains from the portal's /api/domains.
    /// </summary>
    public class DomainApiService
    {
        private const string PORTAL_URL = "https://portal.vendor.example";

        /// <summary>
        /// Gets the domains; WELDATOR_PORTAL_URL, when set, replaces the portal address. A failed
        /// request throws.
        /// </summary>
        public async Task<List<DomainItem>> GetDomainsAsync()
        {
            string portal = Environment.GetEnvironmentVariable("WELDATOR_PORTAL_URL") ?? PORTAL_URL;

            using (var client = new HttpClient())
            {
                string json = await client.GetStringAsync(portal.TrimEnd('/') + "/api/domains");
                return JsonConvert.DeserializeObject<List<DomainItem>>(json)!;
            }
        }
    }
}
