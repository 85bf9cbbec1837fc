/*
 * Maps a customer JSON object to its name, its account name, a list of Contact records and an
 * Address for billing, all through Newtonsoft.Json key attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class Customer
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("contacts")]
        public List<Contact> Contacts { get; set; }

        [JsonProperty("billingAddress")]
        public Address BillingAddress { get; set; }
    }
}
