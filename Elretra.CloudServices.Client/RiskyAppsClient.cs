/*
 * Calls a remote risky-app service over HTTP, with one batch check, one single-app lookup, and two
 * batch posts that report or set app states. Each method builds its URL from BaseUrl, creates its
 * own HttpClient, calls SetHeadersAsync on it and then parses the JSON reply with Newtonsoft.
 * Failures, including cancellation, are caught and passed to LogException. The methods then return
 * null or false instead of throwing, so callers learn of a failure only through those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elretra.CloudServices.Client
{
    public class RiskyAppsClient : CloudServiceBase, IRiskyApps
    {
        public RiskyAppsClient(string baseUrl, ITokenProvider tokenProvider, CloudServicesClient cloudServices) : base(baseUrl, tokenProvider, cloudServices) { }

        /// <summary>
        /// Sends the names as a JSON array of strings and expects a JSON array back with one object
        /// per app. The result is null if the request or the top-level parse fails. Otherwise it is
        /// a list that can be shorter than the input, because elements that fail to convert are
        /// logged and skipped.
        /// </summary>
        public async Task<IEnumerable<CheckRiskyAppReturn>> CheckForRiskyAppsAsync(IEnumerable<string> appNames, CancellationToken ct = default)
        {
            try
            {
                // The path is appended directly, so a BaseUrl ending in a slash produces a double
                // slash in the request URL.
                string url = this.BaseUrl + "/check";
                using (var client = new HttpClient())
                {
                    // The headers belong to this new client only, so every method repeats this
                    // call before it sends.
                    await SetHeadersAsync(client, ct).ConfigureAwait(false);
                    var content = new StringContent(JsonConvert.SerializeObject(appNames.ToArray()), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(url, content, ct).ConfigureAwait(false);
                    // The OperationCanceledException raised here is caught by the outer handler,
                    // so a cancelled call ends in null rather than an exception.
                    ct.ThrowIfCancellationRequested();

                    string responseContent = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    // A body that is not a JSON array, such as a single error object, makes Parse
                    // throw, and the method returns null.
                    var joResponse = JArray.Parse(responseContent);

                    var ret = new List<CheckRiskyAppReturn>();

                    // With dynamic, AppName and Dangerous are converted at runtime. A missing or
                    // mistyped field throws inside the inner try and drops only that element.
                    foreach (dynamic jObject in joResponse)
                    {
                        try
                        {
                            var item = new CheckRiskyAppReturn() { AppName = jObject.AppName };
                            RiskyAppState state = jObject.Dangerous;
                            // A state other than Safe or Dangerous leaves Dangerous unassigned, so
                            // it keeps the value CheckRiskyAppReturn starts with.
                            if (state == RiskyAppState.Safe)
                            {
                                item.Dangerous = false;
                            }
                            else if (state == RiskyAppState.Dangerous)
                            {
                                item.Dangerous = true;
                            }

                            ret.Add(item);
                        }
                        catch (Exception e)
                        {
                            LogException(e, $"CheckForRiskyApps: content");
                        }
                    }

                    return ret;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "CheckForRiskyApps");
            }

            return null;
        }

        /// <summary>
        /// A null name is sent as an empty string. EscapeDataString percent-encodes the rest, so "a
        /// b&amp;c" becomes "a%20b%26c". The method returns null when the body is empty, when no
        /// entry is found, or on any failure.
        /// </summary>
        public async Task<RiskyAppInfo> GetRiskyAppInfoAsync(string appName, CancellationToken ct = default)
        {
            try
            {
                string url = this.BaseUrl + "?appname=" + Uri.EscapeDataString(appName ?? string.Empty);
                using (var client = new HttpClient())
                {
                    await SetHeadersAsync(client, ct).ConfigureAwait(false);
                    var res = await client.GetAsync(url, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    string content = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        if (!string.IsNullOrEmpty(content))
                        {
                            var riskyApps = new JArray();
                            // Two reply shapes are accepted: a bare array, or an object holding a
                            // "riskyApps" array. If that property is missing or is not an array,
                            // the list stays empty and the method returns null.
                            if (content.StartsWith("["))
                            {
                                riskyApps = JArray.Parse(content);
                            }
                            else
                            {
                                var jObject = JObject.Parse(content);
                                var token = jObject["riskyApps"];
                                if (token != null && token.Type == JTokenType.Array)
                                {
                                    riskyApps = (JArray)token;
                                }
                            }
                            if (riskyApps.Count > 0)
                            {
                                // Only the first entry is read, and any further entries are
                                // ignored.
                                dynamic jObject = riskyApps[0];
                                // Dangerous may arrive as a string or as a number. A numeric token
                                // is converted to int before the enum cast, while a string token
                                // is cast as it stands.
                                var state = (RiskyAppState)(jObject.Dangerous.Type == JTokenType.String ? jObject.Dangerous : (int)jObject.Dangerous);
                                var item = new RiskyAppInfo
                                {
                                    AppName = jObject.AppName,
                                    AppId = jObject.AppId,
                                    ReportedDangerousCount = jObject.ReportedDangerousCount,
                                    ReportedSafeCount = jObject.ReportedSafeCount,
                                    AppState = state
                                };
                                return item;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogException(e, $"GetRiskyAppInfo: content");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "GetRiskyAppInfo");
            }

            return null;
        }

        /// <summary>
        /// Posts the apps as a JSON array to the report endpoint. The result is true only when the
        /// reply is a JSON object whose message equals "success". A non-object body, a missing
        /// message or any other value gives false.
        /// </summary>
        public async Task<bool> ReportRiskyAppsAsync(IEnumerable<ReportRiskyApp> apps, CancellationToken ct = default)
        {
            try
            {
                string url = this.BaseUrl + "/report";
                using (var client = new HttpClient())
                {
                    await SetHeadersAsync(client, ct).ConfigureAwait(false);
                    var content = new StringContent(JsonConvert.SerializeObject(apps.ToArray()), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(url, content, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    string responseContent = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    try
                    {
                        // JObject.Parse throws on an array or non-JSON body, and that case is
                        // logged here before falling through to false.
                        dynamic jObject = JObject.Parse(responseContent);

                        return jObject.message == "success";
                    }
                    catch (Exception e)
                    {
                        LogException(e, $"SetRiskyAppStates: content");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "ReportRiskyApps");
            }

            return false;
        }

        /// <summary>
        /// Follows the same flow as ReportRiskyAppsAsync, but sends SetRiskyAppState items to the
        /// set endpoint. It likewise returns true only for a "success" message.
        /// </summary>
        public async Task<bool> SetRiskyAppStatesAsync(IEnumerable<SetRiskyAppState> apps, CancellationToken ct = default)
        {
            try
            {
                string url = this.BaseUrl + "/set";
                using (var client = new HttpClient())
                {
                    await SetHeadersAsync(client, ct).ConfigureAwait(false);
                    var content = new StringContent(JsonConvert.SerializeObject(apps.ToArray()), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(url, content, ct).ConfigureAwait(false);
                    // Cancellation observed here or after reading the body is logged by the outer
                    // handler, and the method returns false.
                    ct.ThrowIfCancellationRequested();

                    string responseContent = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    try
                    {
                        dynamic jObject = JObject.Parse(responseContent);

                        return jObject.message == "success";
                    }
                    catch (Exception e)
                    {
                        LogException(e, $"SetRiskyAppStates: content");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "SetRiskyAppStates");
            }

            // This point is reached after any logged failure, and also when the reply parses but
            // its message is not "success" does not reach here (that returns false directly).
            return false;
        }

    }
}
