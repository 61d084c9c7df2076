/*
 * Posts a telemetry payload to the service's base URL and reports whether the service accepted it.
 * Headers come from the shared base class before the body is sent. Only a 200 response whose JSON
 * body has a message of "success" yields true. Every other outcome, including thrown errors, ends
 * in false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elretra.Tools.Helpers;

namespace Elretra.CloudServices.Client
{
    public class TelemetryClient : CloudServiceBase, ICloudTelemetry
    {
        public TelemetryClient(string baseUrl, ITokenProvider tokenProvider, CloudServicesClient cloudServices) : base(baseUrl, tokenProvider, cloudServices)
        {
        }

        public async Task<bool> SendTelemetryAsync(string data, bool isJSON = true, CancellationToken ct = default(CancellationToken))
        {
            try
            {
                var url = BaseUrl;
                using (var httpClient = new HttpClient())
                {
                    await SetHeadersAsync(httpClient, ct).ConfigureAwait(false);
                    // The payload is sent as UTF-8, typed application/json when isJSON is true and
                    // application/xml otherwise.
                    var content = new StringContent(data,Encoding.UTF8, isJSON? "application/json": "application/xml");
                    var responseMessage = await httpClient.PostAsync(url, content, ct).ConfigureAwait(false);
                    // A cancellation raised here is caught by the outer handler, so the method
                    // logs it and returns false instead of throwing.
                    ct.ThrowIfCancellationRequested();
                    // Only 200 counts as success, so any other status code, even another 2xx code,
                    // takes the traced failure path.
                    if (responseMessage.StatusCode == HttpStatusCode.OK)
                    {
                        var rsp = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            dynamic json = JObject.Parse(rsp);
                            return (bool)(json.message == "success");
                        }
                        catch (Exception e)
                        {
                            LogException(e, "SendTelemetryAsync: content");
                        }
                    }
                    else
                    {
                        // The null-conditional skips tracing when no trace source is set.
                        _ts?.TraceError("SendTelemetryAsync failed, status: {0}", responseMessage.StatusCode);
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e, "SendTelemetryAsync");
            }

            return false;
        }
    }
}
