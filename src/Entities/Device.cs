/*
 * Maps one device record from JSON into fourteen string properties, and SearchDevicesResponse
 * carries a page of these. Dates, status and plan names stay as raw strings, so any parsing or
 * comparison is left to the caller.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class Device
    {
        [JsonProperty("iccid")]
        public string ICCID { get; set; }

        [JsonProperty("imsi")]
        public string IMSI { get; set; }

        [JsonProperty("msisdn")]
        public string MSISDN { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("ratePlan")]
        public string RatePlan { get; set; }

        [JsonProperty("communicationPlan")]
        public string CommunicationPlan { get; set; }

        /// <summary>
        /// This is a plain string read from the JSON, not the Customer entity class.
        /// </summary>
        [JsonProperty("customer")]
        public string Customer { get; set; }

        [JsonProperty("endConsumerId")]
        public string EndConsumerId { get; set; }

        [JsonProperty("dateActivated")]
        public string DateActivated { get; set; }

        [JsonProperty("dateAdded")]
        public string DateAdded { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("fixedIPAddress")]
        public string FixedIPAddress { get; set; }

        [JsonProperty("fixedIpv6Address")]
        public string FixedIpv6Address { get; set; }

        [JsonProperty("deviceID")]
        public string DeviceID { get; set; }
    }
}
