using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ObviNo.Connectors45.Cisco.Entities
{
    /// <summary>
    /// Data allowance of a rate plan, split by zone name.
    /// </summary>
    public class DataUsage
    {
        [JsonProperty("zones")]
        public Dictionary<string, DataUsageZone> Zones { get; set; }

        /// <summary>
        /// Sums the included data over all zones; throws if zones is missing from the response.
        /// </summary>
        public decimal TotalIncludedData => Zones.Sum(z => z.Value.IncludedData);
    }

    public class DataUsageZone
    {
        // This will default to zero if the value doesn't exist on the API response
        [JsonProperty("includedData")]
        public decimal IncludedData { get; set; }
    }
}
