/*
 * Maps a rate plan from JSON, including its per-zone data allowances, and derives display strings
 * from its account name and type text.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class RatePlan
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("versionId")]
        public int VersionId { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("subscriptionCharge")]
        public decimal SubscriptionCharge { get; set; }

        [JsonProperty("subscriptionChargeUnit")]
        public string SubscriptionChargeUnit { get; set; }

        [JsonProperty("dataUsage")]
        public DataUsage DataUsage { get; set; }

        // computed properties
        public bool IsShared => AccountName == "Shared";
        /// <summary>
        /// The unit text goes directly before the amount with no space; for example, unit "$" and
        /// charge 10 give "$10".
        /// </summary>
        public string SubscriptionChargeWithCurrency => $"{SubscriptionChargeUnit}{SubscriptionCharge}";

        public string PaymentType
        {
            get
            {
                // Only the start of Type is checked, so a type that begins with neither word
                // yields an empty string.
                if (Type.StartsWith("Monthly"))
                {
                    return "Monthly";
                }
                else
                if (Type.StartsWith("Prepaid"))
                {
                    return "Prepaid";
                }
                return "";
            }
        }
        /// <summary>
        /// Like PaymentType, this reads Type, which must be set before any of these computed
        /// properties is read.
        /// </summary>
        public bool IsPooled => Type.Contains("Pool");
        /// <summary>
        /// Example: a pooled monthly type gives "Monthly - Pooled", while a non-pooled one gives
        /// "Monthly - " with a trailing separator.
        /// </summary>
        public string SMSIncludedMode => IsPooled ? PaymentType + " - Pooled" : PaymentType + " - ";
        /// <summary>
        /// This works the other way round from SMS: a shared plan gets the bare "Prepaid - " form,
        /// and any other plan gets "Prepaid - Per Sim".
        /// </summary>
        public string VoiceIncludedMode => IsShared ? PaymentType + " - " : PaymentType + " - Per Sim";
    }
}
