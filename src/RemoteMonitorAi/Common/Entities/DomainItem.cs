using Newtonsoft.Json;

namespace RemoteMonitorAi.Common.Entities
{
    /// <summary>
    /// A domain served by the portal; property names map to snake_case keys via JsonProperty.
    /// </summary>
    public class DomainItem
    {
        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("login_url")]
        public string LoginUrl { get; set; }
    }
}
