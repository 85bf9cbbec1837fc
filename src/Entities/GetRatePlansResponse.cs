/*
 * One page of rate plans, with lastPage mapped to IsLastPage to tell a caller whether more pages
 * follow.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class GetRatePlansResponse
    {
        [JsonProperty("ratePlans")]
        public List<RatePlan> RatePlans { get; set; }

        [JsonProperty("lastPage")]
        public bool IsLastPage { get; set; }
    }
}
