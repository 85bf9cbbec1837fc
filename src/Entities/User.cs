/*
 * Maps one user account record from the users endpoint, holding identity, account, operator,
 * customer, role, login and password details. Numeric ids and flags are nullable, so a missing or
 * null value stays null instead of becoming 0 or false. Dates stay as raw strings.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class User
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Null here means the response carried no usable userId, so callers must check HasValue
        /// before using it.
        /// </summary>
        [JsonProperty("userId")]
        public int? UserId { get; set; }

        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("accountId")]
        public int? AccountId { get; set; }

        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }

        [JsonProperty("operatorId")]
        public int? OperatorId { get; set; }

        [JsonProperty("roleName")]
        public string RoleName { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Has three states: true, false, or null when the key is absent or null.
        /// </summary>
        [JsonProperty("userLocked")]
        public bool? UserLocked { get; set; }

        [JsonProperty("accessType")]
        public string AccessType { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Kept as the raw string from the response; no time zone conversion is done here.
        /// </summary>
        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }

        [JsonProperty("customerId")]
        public int? CustomerId { get; set; }

        [JsonProperty("customerGroup")]
        public string CustomerGroup { get; set; }

        [JsonProperty("accountGroup")]
        public string AccountGroup { get; set; }

        /// <summary>
        /// Like the other date fields, this is left unparsed, so sorting by it compares text, not
        /// time.
        /// </summary>
        [JsonProperty("lastLogin")]
        public string LastLogin { get; set; }

        [JsonProperty("lastPasswordResetDate")]
        public string LastPasswordResetDate { get; set; }

        /// <summary>
        /// A count of days exactly as sent, or null when it is not given.
        /// </summary>
        [JsonProperty("passwordExpirationInDays")]
        public int? PasswordExpirationInDays { get; set; }

        [JsonProperty("liveUpdateEnabled")]
        public bool? LiveUpdateEnabled { get; set; }

        [JsonProperty("dateAdded")]
        public string DateAdded { get; set; }

        [JsonProperty("dateModified")]
        public string DateModified { get; set; }

    }
}
