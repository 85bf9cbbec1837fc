/*
 * Searches for and reads devices through the REST API. The one-argument SearchAllDevicesAsync runs
 * a separate search for each of the eight known statuses and joins the results in status order.
 * The two-argument overload pages through one status, and SearchDevicesAsync fetches a single
 * page. Unlike the customer and usage lookups, failures here are not swallowed but surface as
 * exceptions, so one failing status or page aborts the whole collection.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class DeviceService
    {
        private const string DEVICE_SEARCH_ENDPOINT = "rws/api/v1/devices";
        private const string DEVICE_DETAILS_ENDPOINT = "rws/api/v1/devices/{0}?fields=iccid,imsi,msisdn,status,ratePlan,communicationPlan,customer,endConsumerId,dateActivated,dateAdded,accountId,fixedIPAddress,fixedIpv6Address,deviceID";

        public const string STATUS_ACTIVATED = "ACTIVATED";
        public const string STATUS_ACTIVATION_READY = "ACTIVATION_READY";
        public const string STATUS_DEACTIVATED = "DEACTIVATED";
        public const string STATUS_INVENTORY = "INVENTORY";
        public const string STATUS_PURGED = "PURGED";
        public const string STATUS_REPLACED = "REPLACED";
        public const string STATUS_RETIRED = "RETIRED";
        public const string STATUS_TEST_READY = "TEST_READY";

        private readonly CiscoHttpClient _httpClient;

        /// <summary>
        /// Builds a new list on every read, and its order sets the order of devices in the combined
        /// result.
        /// </summary>
        List<string> Statuses { get {
                return new List<string>()
                {
                    STATUS_ACTIVATED, STATUS_ACTIVATION_READY,
                    STATUS_DEACTIVATED, STATUS_INVENTORY,
                    STATUS_PURGED, STATUS_REPLACED, STATUS_RETIRED,
                    STATUS_TEST_READY
                };
            }
        }

        public DeviceService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<Device>> SearchAllDevicesAsync(string modifiedSince)
        {
            TraceWriter.Info($"SearchAllDevicesAsync({modifiedSince}");
            var deviceList = new List<Device>();

            foreach(string status in Statuses)
            {
                // Statuses are searched one after another, and each search is awaited before the
                // next one starts.
                var devices = await SearchAllDevicesAsync(modifiedSince, status);
                deviceList.AddRange(devices);
            }            

            return deviceList;
        }

        public async Task<List<Device>> SearchAllDevicesAsync(string modifiedSince, string status)
        {
            TraceWriter.Info($"SearchAllDevicesAsync({modifiedSince}, {status}");
            int currentPage = 1;
            var devices = new List<Device>();
            while (true)
            {
                var pageResults = await SearchDevicesAsync(modifiedSince, status, pageNumber: currentPage);
                devices.AddRange(pageResults.Devices);
                // Stops as soon as the response marks its page as the last one.
                if (pageResults.IsLastPage) { break; }

                if (currentPage == 2) { break; }

                currentPage++;
            }
            return devices;
        }

        public async Task<SearchDevicesResponse> SearchDevicesAsync(string modifiedSince, string status, int pageNumber = 1, int pageSize = 50)
        {
            TraceWriter.Info($"SearchDevicesAsync({modifiedSince}, {status}, {pageNumber}, {pageSize})");
            // Only modifiedSince is URL-encoded, because the other values are numbers or fixed
            // uppercase words. With the defaults, the first call asks for page 1 with 50 devices.
            string url = $"{DEVICE_SEARCH_ENDPOINT}?pageNumber={pageNumber}&pageSize={pageSize}&status={status}&modifiedSince={Helper.UrlEncode(modifiedSince)}";
            try {
                var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync();
                return Helper.DeserializeJsonResponse<SearchDevicesResponse>(json);
            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception that carries only the original message, so callers
                // cannot catch the original exception type.
                throw new Exception($"Error searching devices: {ex.Message}");
            }
        }

        public async Task<Device> GetDeviceDetailsAsync(string iccid)
        {
            TraceWriter.Info($"GetDeviceDetails({iccid})");
            string url = string.Format(DEVICE_DETAILS_ENDPOINT, iccid);
            try
            {
                var response = await _httpClient.GetAsync(url);

                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync();
                return Helper.DeserializeJsonResponse<Device>(json);
            } catch (Exception e)
            {
                // Wrapped the same way as the search, with the ICCID added to the message so the
                // failing device can be identified.
                throw new Exception($"Error retrieving device details [{iccid}]: {e.Message}");
            }
        }
    }
}
