/*
 * Reads the users list from the users endpoint page by page. GetAllUsersAsync calls GetUsersAsync
 * with page numbers starting at 1 and a fixed size of 50, appending each page until a response
 * reports that it is the last page. An HTTP error on any page aborts the whole read.
 */
using ObviNo.Connectors45.Cisco.Entities;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco.Services
{
    public class UserService
    {
        private const string USERS_ENDPOINT = "rws/api/v1/users";
        private readonly CiscoHttpClient _httpClient;

        public UserService(CiscoHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<User>> GetAllUsersAsync()
        {
            TraceWriter.Info($"GetAllUsersAsync()");
            int currentPage = 1;
            List<User> users = new List<User>();
            // The loop ends only on IsLastPage, so a response that never sets lastPage keeps
            // further pages being requested.
            while(true)
            {
                GetAllUserDetailsResponse pageResults = await GetUsersAsync(currentPage,50);
                // Example: three pages of 50, 50 and 12 users give one list of 112, in page order.
                users.AddRange(pageResults.Users);
                if (pageResults.IsLastPage)
                {
                    break;
                }
                currentPage++;
            }
            return users;
        }

        public async Task<GetAllUserDetailsResponse> GetUsersAsync(int pageNumber = 1, int pageSize = 50)
        {
            TraceWriter.Info($"GetUsersAsync({pageNumber}, {pageSize})");
            // Page numbers are 1-based, and GetAllUsersAsync starts at 1.
            var url = $"{USERS_ENDPOINT}?pageNumber={pageNumber}&pageSize={pageSize}";

            try
            {
                var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                TraceWriter.Info($"Response: [{json}]");
                return Helper.DeserializeJsonResponse<GetAllUserDetailsResponse>(json);
            }
            catch (HttpRequestException ex)
            {
                TraceWriter.Info($"Error getting users from {url} - {ex.Message}");
                // Rethrown, so GetAllUsersAsync fails and the users already collected from earlier
                // pages are lost.
                throw;
            }
        }
    }
}
