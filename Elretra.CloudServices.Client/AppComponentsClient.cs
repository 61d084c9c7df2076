/*
 * Posts a batch of app components as JSON to the service's "/add" endpoint and returns whether the
 * server replied with a "success" message. Headers are set by SetHeadersAsync before the request
 * goes out, and any failure (network, cancellation or an unparseable reply) is logged and becomes
 * false rather than an exception.
 */
using Elretra.CloudServices.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Client {
    public class AppComponentsClient : CloudServiceBase, IAppComponents {
        #region Constructor
        public AppComponentsClient(string baseUrl, ITokenProvider tokenProvider, CloudServicesClient cloudServices)
            :base(baseUrl, tokenProvider, cloudServices) {
        }
        #endregion

        public async Task<bool> ReportAppComponents(System.Collections.Generic.IEnumerable<ReportedAppComponent> apps, CancellationToken ct = default) {
            try {
                string requestUri = BaseUrl + "/add";
                using (HttpClient client = new HttpClient()) {
                    await SetHeadersAsync(client, ct).ConfigureAwait(false);

                    var payload = new ReportAppComponentsRequest { Applications = apps.ToArray() };
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(requestUri, content, ct).ConfigureAwait(false);
                    // Checking the token after each await lets the outer handler catch a
                    // cancellation, log it and return false instead of passing it on.
                    ct.ThrowIfCancellationRequested();

                    string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    try {
                        dynamic result = JObject.Parse(responseContent);
                        // The HTTP status code is not checked; only the body's message decides the
                        // result, and any other or missing message is logged as an error.
                        if (result.message == "success") {
                            return true;
                        } else {
                            LogError(result.message, "ReportAppComponents");
                        }
                    } catch (Exception e) {
                        LogException(e, "ReportAppComponents: response content");
                    }
                }
            } catch (Exception x) {
                LogException(x, "ReportAppComponents");
            }
            return false;
        }

        /// <summary>
        /// Wraps the array so the JSON body has a single Applications property holding the
        /// components.
        /// </summary>
        private class ReportAppComponentsRequest {
            public ReportedAppComponent[] Applications { get; set; }
        }
    }
}
