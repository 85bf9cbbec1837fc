/*
 * One page of Device records from a device search, with lastPage mapped to IsLastPage for paging.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class SearchDevicesResponse
    {
        [JsonProperty("devices")]
        public List<Device> Devices { get; set; }

        [JsonProperty("lastPage")]
        public bool IsLastPage { get; set; }
    }
}
