/*
 * One page of users from the users endpoint; UserService keeps requesting pages until IsLastPage
 * is true.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class GetAllUserDetailsResponse
    {
        [JsonProperty("users")]
        public List<User> Users { get; set; }

        [JsonProperty("lastPage")]
        public bool IsLastPage { get; set; }
    }
}
