/*
 * Logs in to obtain a bearer token, refreshes the service base URLs from the server's paths
 * endpoint, and lazily builds one cached client per cloud service, handing each the base URL, a
 * token provider and this instance. The per-service clients are created on first request and kept,
 * so their URL and token are fixed at that moment: a later UpdateUrlsAsync or SetSessionToken only
 * affects clients not yet created. Failures in Login and UpdateUrlsAsync are traced through Ts and
 * turned into a null or false result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;
using Elretra.Tools.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elretra.CloudServices.Client
{
    public class CloudServicesClient
    {
            /// <summary>
            /// These initializers can use AIApiSlot, declared further down, because static fields
            /// are initialized before any instance field initializer runs.
            /// </summary>
            private readonly string _loginUrl = ServerConfig.SetSlot($"{ServerConfig.APIServer}/llapi/1.0/login", AIApiSlot);
            private readonly string _tokenUrl = ServerConfig.SetSlot($"{ServerConfig.APIServer}/llapi/1.0/login/token", AIApiSlot);
            private readonly string _pathsUrl = ServerConfig.SetSlot($"{ServerConfig.APIServer}/llapi/1.0/paths", AIApiSlot);
            /// <summary>
            /// A configuration setting, when present, replaces the default URL, and the slot is
            /// applied afterwards. These four fields are not readonly because UpdateUrlsAsync may
            /// overwrite them.
            /// </summary>
            private string _aiBaseUrl = ServerConfig.SetSlot(ConfigHelper.GetStringSetting("AiBaseUrl", $"{ServerConfig.APIServer}/llapi/1.0/ai"), AIApiSlot);
            private string _riskyAppsBaseUrl = ServerConfig.SetSlot(ConfigHelper.GetStringSetting("RiskyAppsBaseUrl", $"https://aiapi.service.example/llapi/1.0/ai/riskyapps"), "LLRISKYAPPS_SLOT");
            private string _appComponentsBaseUrl = ServerConfig.SetSlot(ConfigHelper.GetStringSetting("AppComponentsBaseUrl", $"https://aiapi.service.example/llapi/1.0/ai/appcomponents"), "LLAPPCOMPONENTS_SLOT");
            private string _telemetryBaseUrl = ServerConfig.SetSlot(ConfigHelper.GetStringSetting("TelemetryBaseUrl", $"https://aiapi.service.example/llapi/1.0/telem/pcmover"), "LLTELEMETRY_SLOT");

            public static string LlProxyAuthHeaderName = "LLProxy-Authorization";
            public static string LlSessionHeaderName = "LLSession";
            /// <summary>
            /// Formatted with "N", the GUID is 32 hex digits without hyphens. It stays the same for
            /// the lifetime of this instance and is sent as the LLSession header by
            /// CloudServiceBase.SetHeadersAsync.
            /// </summary>
            public string LlSessionId { get; } = Guid.NewGuid().ToString("N");
            private IAiConfigApi _aiConfigApi;
            private IRiskyApps _riskyAppsClient;
            private IAppComponents _appComponentsClient;
            private ICloudTelemetry _telemetryClient;
            ITokenProvider _tokenProvider;
            private static readonly string AIApiSlot = "LLAIAPI_SLOT";

        public CloudServicesClient(LlTraceSource ts)
        {
            Ts = ts;
        }

        public LlTraceSource Ts { get; }

        /// <summary>
        /// Posts a compact JSON body with name and secret, null becoming an empty string, and wraps
        /// the returned token in a SharedSecret on HTTP 200. Any other status, unparsable body or
        /// exception yields null. Cancellation is also caught by the outer handler, so a cancelled
        /// login is traced and returns null instead of throwing.
        /// </summary>
        public async Task<ITokenProvider> Login(string userName, string password, CancellationToken ct)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var contentString = new JObject
                    {
                        ["name"] = userName ?? string.Empty,
                        ["secret"] = password ?? string.Empty
                    }.ToString(Formatting.None);
                    var contentData = new StringContent(contentString, Encoding.UTF8, "application/json");
                    var respMessage =
                        await httpClient.PostAsync(_loginUrl, contentData, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    if (respMessage.StatusCode == HttpStatusCode.OK)
                    {
                        var responseString = await respMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            var json = JObject.Parse(responseString);
                            // If the response has no "token" property, the cast gives null and a
                            // SharedSecret holding null is returned rather than null.
                            return new SharedSecret((string)json["token"]);
                        }
                        catch (Exception ex)
                        {
                            Ts?.TraceException(ex, "Login");
                        }
                    }
                    else
                        Ts?.TraceInformation("Login failed, status: {0}", respMessage.StatusCode);
                }
            }
            catch (Exception ex)
            {
                Ts?.TraceException(ex, "Login");
            }

            return null;
        }

        /// <summary>
        /// Returns true on HTTP 200 with a JSON object body, even if it names none of the four
        /// URLs. Each missing or empty entry keeps the current value, and fetched URLs are stored
        /// as given, without SetSlot. As in Login, cancellation is caught and reported as false.
        /// </summary>
        public async Task<bool> UpdateUrlsAsync(CancellationToken ct = new CancellationToken())
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var respMessage = await httpClient.GetAsync(_pathsUrl, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    if (respMessage.StatusCode == HttpStatusCode.OK)
                    {
                        var responseString = await respMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            var paths = JObject.Parse(responseString);
                            var url = (string)paths["aiBaseUrl"];
                            if (!string.IsNullOrEmpty(url))
                                _aiBaseUrl = url;
                            url = (string)paths["riskyAppsBaseUrl"];
                            if (!string.IsNullOrEmpty(url))
                                _riskyAppsBaseUrl = url;
                            url = (string)paths["appComponentsBaseUrl"];
                            if (!string.IsNullOrEmpty(url))
                                _appComponentsBaseUrl = url;
                            url = (string)paths["telemetryBaseUrl"];
                            if (!string.IsNullOrEmpty(url))
                                _telemetryBaseUrl = url;
                            return true;
                        }
                        catch (Exception ex)
                        {
                            Ts?.TraceException(ex, "UpdateUrls");
                        }
                    }
                    else
                        Ts?.TraceInformation("UpdateUrls failed, status: {0}", respMessage.StatusCode);
                }
            }
            catch (Exception ex)
            {
                Ts?.TraceException(ex, "UpdateUrls");
            }

            return false;
        }

        /// <summary>
        /// A null provider falls back to ServerConfig.APISecret. The method always returns true and
        /// does not replace clients that were already created.
        /// </summary>
        public bool SetSessionToken(ITokenProvider tokenProvider)
        {
            _tokenProvider = tokenProvider ?? new SharedSecret(ServerConfig.APISecret);
            return true;
        }

        /// <summary>
        /// The AI client falls back directly to ServerConfig.APISecret when no session token was
        /// set, whereas the other three clients first look for their own secret setting.
        /// </summary>
        public IAiConfigApi GetAIClient()
        {
            if (_aiConfigApi == null)
            {
                _aiConfigApi = new AiConfigClient(_aiBaseUrl,
                    _tokenProvider ?? new SharedSecret(ServerConfig.APISecret), this);
            }

            return _aiConfigApi;
        }

        public IRiskyApps GetRiskyAppsClient()
        {
            if (_riskyAppsClient == null)
            {
                // For example, with no token set and no RiskyAppsSecret setting, the client is
                // built with ServerConfig.APISecret.
                _riskyAppsClient = new RiskyAppsClient(_riskyAppsBaseUrl,
                    _tokenProvider ??
                    new SharedSecret(ConfigHelper.GetStringSetting("RiskyAppsSecret", ServerConfig.APISecret)), this);
            }

            return _riskyAppsClient;
        }

        public IAppComponents GetAppComponentsClient()
        {
            if (_appComponentsClient == null)
            {
                _appComponentsClient = new AppComponentsClient(_appComponentsBaseUrl,
                    _tokenProvider ??
                    new SharedSecret(ConfigHelper.GetStringSetting("AppComponentsSecret", ServerConfig.APISecret)),
                    this);
            }

            return _appComponentsClient;
        }

        /// <summary>
        /// After the first call, the same instance is returned even if the URL or token has changed
        /// since.
        /// </summary>
        public ICloudTelemetry GetTelemetryClient()
        {
            if (_telemetryClient == null)
            {
                _telemetryClient = new TelemetryClient(_telemetryBaseUrl,
                    _tokenProvider ??
                    new SharedSecret(ConfigHelper.GetStringSetting("TelemetrySecret", ServerConfig.APISecret)), this);
            }

            return _telemetryClient;
        }
    }
}
