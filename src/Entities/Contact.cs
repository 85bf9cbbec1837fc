/*
 * Holds one contact person's name, title, phone, mobile and email as strings mapped from JSON
 * keys; Customer keeps a list of these.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class Contact
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
