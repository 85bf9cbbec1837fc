/*
 * Holds one rate-plan zone's usage for a billing cycle, as built by DeviceUsageInZone. Counts read
 * from JSON are nullable, and computed properties turn missing counts into zero and add up totals.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class DeviceCycleUsageInZoneData
    {
        [JsonProperty("ratePlan")]
        public string RatePlan { get; set; }

        [JsonProperty("ratePlanVersion")]
        public string RatePlanVersion { get; set; }

        [JsonProperty("zone")]
        public string Zone { get; set; }

        /// <summary>
        /// Kept nullable so a missing or null dataUsage stays distinct from a real zero;
        /// DataUsageValue maps null to 0.
        /// </summary>
        [JsonProperty("dataUsage")]
        public long? DataUsage { get; set; }

        [JsonProperty("dataUsageUnit")]
        public string DataUsageUnit { get; set; }

        [JsonProperty("voiceMTUsage")]
        public int? VoiceMTUsage { get; set; }

        [JsonProperty("voiceMTUsageUnit")]
        public string VoiceMTUsageUnit { get; set; }

        [JsonProperty("voiceMOUsage")]
        public int? VoiceMOUsage { get; set; }

        [JsonProperty("voiceMOUsageUnit")]
        public string VoiceMOUsageUnit { get; set; }

        /// <summary>
        /// The JSON keys for the SMS counts are all lowercase, unlike the camelCase voice keys.
        /// </summary>
        [JsonProperty("smsmtusage")]
        public int? SmsMTUsage { get; set; }

        [JsonProperty("smsmousage")]
        public int? SmsMOUsage { get; set; }

        /// <summary>
        /// Goes through Helper.ConvertBytesToMBs, so DataUsage is treated as bytes; a null count is
        /// converted as 0 bytes.
        /// </summary>
        public decimal DataUsageInMB => Helper.ConvertBytesToMBs(DataUsageValue);

        public long DataUsageValue => DataUsage ?? 0;

        public int VoiceMTCount => VoiceMTUsage ?? 0;
        public int VoiceMOCount => VoiceMOUsage ?? 0;
        /// <summary>
        /// Example: VoiceMTUsage 3 and VoiceMOUsage null give 3 + 0 = 3.
        /// </summary>
        public int TotalVoiceUsage => VoiceMTCount + VoiceMOCount;

        public int SmsMTCount => SmsMTUsage ?? 0;
        public int SmsMOCount => SmsMOUsage ?? 0;
        public int TotalSMSUsage => SmsMTCount + SmsMOCount;
    }
}
