/*
 * Wraps an HttpClient for GET calls. Its base address is decrypted from the connector's connection
 * string, and the stored password is sent as a Basic authorization header. GetAsync repeats a
 * request while the server answers 429 and counts calls for a trace written by the finalizer.
 * Dispose releases the client once, while the finalizer only sets the disposed flag.
 */
using Realisable.Utils;
using Realisable.Utils.DTO;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ObviNo.Connectors45.Cisco
{
    public class CiscoHttpClient : IDisposable
    {
        private const string AUTH_PREFIX = "Basic";
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Goes up once per GetAsync call, not once per retry, and is reported only by the
        /// finalizer.
        /// </summary>
        private int _requestCount = 0;

        public CiscoHttpClient(SystemConnectorDTO system)
        {
            if (string.IsNullOrEmpty(system.ConnectionString))
            {
                throw new Exception("Missing connection string");
            }
            if (string.IsNullOrEmpty(system.Password))
            {
                throw new Exception("Missing password");
            }
            _httpClient = new HttpClient { BaseAddress = new Uri(Encryption.DecryptString(system.ConnectionString, "")) };
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AUTH_PREFIX, system.Password);
            // This property is static, so it applies to the whole process, not just this instance.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing. The HttpClient is released only on the
            // explicit Dispose path.
            if (!disposed)
            {
                if (disposing)
                {
                    _httpClient.Dispose();
                }

                disposed = true;
            }
        }

        public async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            TraceWriter.Info($"GetAsync({requestUri})");

            _requestCount++;
            while (true)
            {
                HttpResponseMessage response = await _httpClient.GetAsync(requestUri);
                // A 429 response is disposed, and the same URI is fetched again after one second,
                // with no limit on attempts. Every other status, including errors, is returned to
                // the caller.
                if (response.StatusCode == (HttpStatusCode)429)
                {
                    TraceWriter.Info($"Too many requests to [{requestUri}], waiting 1 second...");
                    response.Dispose();
                    Thread.Sleep(1000);
                    continue;
                }
                return response;
            }
        }

        ~CiscoHttpClient()
        {
            TraceWriter.Info($"CiscoHttpClient destructed after completing {_requestCount} requests.");
            // Passing false leaves the HttpClient alone and only sets the flag.
            Dispose(false);
        }
    }
}
