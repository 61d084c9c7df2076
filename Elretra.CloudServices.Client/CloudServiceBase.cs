using Elretra.Tools.Helpers;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;

namespace Elretra.CloudServices.Client
{
    /// <summary>
    /// Base for the per-service clients; holds the URL, token source and trace source shared with
    /// the owning CloudServicesClient.
    /// </summary>
    public class CloudServiceBase
    {
        public CloudServiceBase(string baseUrl, ITokenProvider tokenProvider,
            CloudServicesClient cloudServices)
        {
            _cloudServices = cloudServices;
            // The trace source is captured once here, and a null cloudServices throws at this
            // point.
            _ts = _cloudServices.Ts;
            BaseUrl = baseUrl;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Gets or sets the base server URL 
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// Headers go into DefaultRequestHeaders, so calling this twice on one HttpClient gives
        /// each header a second value.
        /// </summary>
        public async Task SetHeadersAsync(HttpClient client, CancellationToken ct)
        {
            var auth = await _tokenProvider.GetTokenAsync();
            // GetTokenAsync takes no token, so cancellation is only checked once the token is
            // back.
            ct.ThrowIfCancellationRequested();
            client.DefaultRequestHeaders.Add(CloudServicesClient.LlProxyAuthHeaderName, $"Bearer {auth}");
            client.DefaultRequestHeaders.Add(CloudServicesClient.LlSessionHeaderName, _cloudServices.LlSessionId);
        }

        /// <summary>
        /// Logs an exception
        /// </summary>
        /// <param name="ex">The exception to trace</param>
        /// <param name="where">the name of the method where the exceptions arises </param> 
        public void LogException(Exception ex, string where)
        {
            var message = $"Exception ({where}): {ex.Message}";
            // Without a trace source, messages go to the console instead of being dropped.
            if (_ts != null)
                _ts.TraceError(message);
            else
                Console.WriteLine("{0}", message);
        }

        /// <summary>
        /// Logs an error
        /// </summary> <param name="error">the error to log</param>
        /// <param name="where">the name of the method where the error arises</param> 
        public void LogError(string error, string where)
        {
            var message = $"Error ({where}): {error}";
            if (_ts != null)
                _ts.TraceError(message);
            else
                Console.WriteLine("{0}", message);
        }

        public ITokenProvider _tokenProvider;
        protected LlTraceSource _ts;
        private CloudServicesClient _cloudServices;
    }
}
