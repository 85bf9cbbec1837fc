/*
 * Maps a device's cycle-to-date data usage, SMS count and overage flag; DataUsageValue reads a
 * null data count as 0.
 */
using Newtonsoft.Json;
using Realisable.Utils;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class DeviceUsage
    {
        [JsonProperty("ctdDataUsage")]
        public long? DataUsage { get; set; }

        [JsonProperty("ctdSMSUsage")]
        public int SMSUsage { get; set; }

        [JsonProperty("overageLimitReached")]
        public bool OverageLimitReached { get; set; }

        public long DataUsageValue => DataUsage ?? 0;
    }
}
