/*
 * Fetches one customer's details from the REST API, and the fields query parameter limits the
 * response to name, account name, contacts and billing address. Any failure, whether an error
 * status, a transport fault or a JSON mapping error, is traced and turned into a null result, so
 * callers must check for null.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class CustomerService
    {
        private const string CUSTOMER_DETAILS_ENDPOINT = "rws/api/v1/customers/{0}?fields=name,accountName,contacts/*,billingAddress/*";

        private readonly CiscoHttpClient _httpClient;

        public CustomerService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<Customer> GetCustomerDetailsAsync(int customerId)
        {
            var uri = string.Format(CUSTOMER_DETAILS_ENDPOINT, customerId);
            try
            {
                HttpResponseMessage response = await _httpClient.GetAsync(uri);                
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync();
                return Helper.DeserializeJsonResponse<Customer>(json);
            } catch (Exception ex)
            {
                TraceWriter.Info($"Error getting customer details from {uri} - {ex.Message}");
                
                return null;
            }
        }
    }
}
