/*
 * Gets one device's usage-in-zone figures for a cycle, given the device's ICCID and a cycle start
 * date placed into the path and query. As in the customer lookup, any failure is traced and
 * returns null instead of throwing.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class DeviceUsageByZoneService
    {
        private const string DEVICE_USAGE_BY_ZONE_ENDPOINT = "rws/api/v1/devices/{0}/usageInZone?cycleStartDate={1}";

        private readonly CiscoHttpClient _httpClient;

        public DeviceUsageByZoneService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<DeviceUsageInZone> GetDeviceUsageByZoneAsync(string iccid, string cycleStartDate)
        {
            TraceWriter.Info($"GetDeviceUsageByZoneAsync({iccid}, {cycleStartDate})");
            // Neither value is URL-encoded, so the cycle start date is sent in whatever format the
            // caller passes.
            var url = string.Format(DEVICE_USAGE_BY_ZONE_ENDPOINT, iccid, cycleStartDate);
            try
            {
                HttpResponseMessage response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync();
                return Helper.DeserializeJsonResponse<DeviceUsageInZone>(json);
            } catch (Exception ex)
            {
                TraceWriter.Info($"Error getting device usage by zone for iccid {iccid} - {ex.Message}");
                return null;
            }
        }
    }
}
