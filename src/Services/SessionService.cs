/*
 * Fetches a device's current session details by ICCID through the shared CiscoHttpClient and
 * deserializes the JSON into a Session. Any failure is logged and returned as null.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class SessionService
    {
        private const string SESSION_DETAILS_ENDPOINT = "rws/api/v1/devices/{0}/sessionInfo";
        private readonly CiscoHttpClient _httpClient;

        public SessionService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<Session> GetSessionDetailsAsync(string iccid)
        {
            TraceWriter.Info($"GetSessionDetails({iccid})");
            // The ICCID is inserted into the path exactly as given.
            var url = string.Format(SESSION_DETAILS_ENDPOINT, iccid);

            try
            {
                var response = await _httpClient.GetAsync(url);
                // A non-success status throws here and lands in the catch below.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                TraceWriter.Info($"Response: [{json}]");
                return Helper.DeserializeJsonResponse<Session>(json);
            }
            catch (Exception e)
            {
                // Every exception type is caught here, unlike in the usage and user services, so
                // callers get null instead of an error and must check for it.
                TraceWriter.Info($"Error retrieving session details [{iccid}]: {e.Message}");
                return null;
            }
        }
    }
}
