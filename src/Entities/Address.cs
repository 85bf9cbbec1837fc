/*
 * Holds a postal address as six string fields, each bound to a camelCase JSON key by
 * Newtonsoft.Json attributes; Customer uses it for its billing address.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class Address
    {
        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("addressLine2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }
    }
}
