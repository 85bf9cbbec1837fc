/*
 * Retrieves rate plans with one request. Its fields parameter limits each plan to name, id,
 * account, version, status, type, subscription charge and data usage. GetAllRatePlansAsync wraps
 * that single response and returns an empty list when the response holds no plans.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class RatePlanService
    {
        private const string RATEPLANS_ENDPOINT = "rws/api/v1/rateplans?fields=pageNumber,ratePlans/name,ratePlans/id,ratePlans/accountName,ratePlans/accountId,ratePlans/versionId,ratePlans/version,ratePlans/status,ratePlans/type,ratePlans/subscriptionCharge,ratePlans/subscriptionChargeUnit,ratePlans/dataUsage/*";

        private readonly CiscoHttpClient _httpClient;

        public RatePlanService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<RatePlan>> GetAllRatePlansAsync()
        {
            TraceWriter.Info($"GetAllRatePlansAsync()");
            var ratePlans = new List<RatePlan>();
            // One request supplies every plan this method returns.
            var pageResults = await GetRatePlansAsync();
            if (pageResults.RatePlans != null)
            {
                ratePlans.AddRange(pageResults.RatePlans);
            }

            return ratePlans;
        }        

        public async Task<GetRatePlansResponse> GetRatePlansAsync()
        {
            TraceWriter.Info($"GetRatePlansAsync()");
            try
            {
                HttpResponseMessage response = await _httpClient.GetAsync(RATEPLANS_ENDPOINT);
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync();
                return Helper.DeserializeJsonResponse<GetRatePlansResponse>(json);
            } catch (HttpRequestException ex)
            {
                TraceWriter.Info($"Error getting rate plans from url {RATEPLANS_ENDPOINT} - {ex.Message}");             
                throw;
            }
        }
    }
}
