/*
 * Gets a device's cycle-to-date usage by ICCID through the shared CiscoHttpClient and deserializes
 * it into DeviceUsage. HTTP failures are logged and then rethrown, not swallowed.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class UsageService
    {
        private const string USAGE_ENDPOINT = "rws/api/v1/devices/{0}/ctdUsages";
        private readonly CiscoHttpClient _httpClient;

        public UsageService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<DeviceUsage> GetDeviceUsageAsync(string iccid)
        {
            TraceWriter.Info($"GetDeviceUsageAsync({iccid})");
            var url = string.Format(USAGE_ENDPOINT, iccid);

            try
            {
                var response = await _httpClient.GetAsync(url);
                // Throws HttpRequestException on a non-success status, which the catch logs before
                // rethrowing.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                TraceWriter.Info($"Response: [{json}]");
                return Helper.DeserializeJsonResponse<DeviceUsage>(json);
            }
            catch (HttpRequestException ex)
            {
                TraceWriter.Info($"Error getting usage for ICCID {iccid} - {ex.Message}");
                // A bare throw keeps the original stack trace; exceptions of other types skip this
                // log line and propagate unchanged.
                throw;
            }
        }
    }
}
