/*
 * Fetches AI settings from a cloud service over HTTP and turns the JSON replies into typed
 * objects. Each call builds a URL from BaseUrl, often adding a query string from the
 * IEditionsAndBuild that MakeEditionsAndBuild creates. It sets headers through SetHeadersAsync,
 * parses the body with JObject and reads fields dynamically. Model details live in a per-instance
 * dictionary guarded by a lock: GetAiAssistantConfigAsync can fill it from an assistant reply, and
 * GetAiModelInformationAsync reads it before asking the server. Most failures are logged and
 * answered with null or default values instead of being thrown.
 */
using Elretra.CloudServices.Interfaces;
using Elretra.Tools.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Client
{
    public class AiConfigClient : CloudServiceBase, IAiConfigApi
    {
        /// <summary>
        /// Static, so it is shared by every instance. It holds the most recent parsed /config reply
        /// and is overwritten by each successful GetConfigAsync.
        /// </summary>
        internal static object? AiConfig { get; set; }
        /// <summary>
        /// Keyed by model name and locked on itself for every access. Entries are added or replaced
        /// by AddModel and never removed, so a cached model is not fetched again for the life of
        /// this instance.
        /// </summary>
        private readonly Dictionary<string, AiModelInfo?> _modelConfigCache = new Dictionary<string, AiModelInfo?>();

        public AiConfigClient(string baseUrl, ITokenProvider tokenProvider, CloudServicesClient cloudServices)
        : base(baseUrl, tokenProvider, cloudServices)
        {
        }

        /// <summary>
        /// The response status is not checked, so whatever body comes back is parsed. If parsing
        /// fails or the call is cancelled, the failure is logged and null is returned.
        /// </summary>
        private async Task<object?> GetConfigAsync(IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            try
            {
                string url = $"{BaseUrl}/config?{editionsAndBuild.Query}";
                using var client = new HttpClient();
                await SetHeadersAsync(client, ct).ConfigureAwait(false);
                var response = await client.GetAsync(url, ct).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Checking cancellation before parsing keeps a cancelled call from replacing the
                // shared AiConfig.
                ct.ThrowIfCancellationRequested();
                AiConfig = JObject.Parse(content);
                return AiConfig;
            }
            catch (Exception e)
            {
                LogException(e, "GetConfigAsync");
            }

            return null;
        }

        public async Task<AIConfig?> GetAiConfigAsync(IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            try
            {
                // Null here means the fetch or parse already failed and was logged, so the method
                // falls through and returns null.
                dynamic? info = await GetConfigAsync(editionsAndBuild, ct);
                if (info != null)
                {
                    AIState state;
                    try
                    {
                        // A missing "AIState" key yields AIState.Unknown. A value that cannot be
                        // cast makes the catch below choose Enabled instead.
                        state = (AIState)(info["AIState"] ?? AIState.Unknown);
                    }
                    catch
                    {
                        state = AIState.Enabled;
                    }
                    // OpenAIProxyAuth comes from ServerConfig rather than from the reply. Reason
                    // is null when the reply has no "Reason" key.
                    AIConfig config = new AIConfig()
                    {
                        Build = info.Build,
                        ProxyServer = info.ProxyServer,
                        AIEngine = info.AIEngine,
                        OpenAIProxyAuth = ServerConfig.APISecret,
                        DatabaseType = info.Database,
                        State = state,
                        Reason = (string)info["Reason"]
                    };

                    return config;
                }
            }
            catch (Exception e)
            {
                LogException(e, "GetAiConfigAsync");
            }

            return null;
        }

        /// <summary>
        /// Returns null when the fetch fails or an exception occurs before the config is built. An
        /// exception after construction, for example while caching model info, is logged and the
        /// already built config is still returned.
        /// </summary>
        public async Task<AiAssistantConfig?> GetAiAssistantConfigAsync(string assistant, IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            AiAssistantConfig? assistantConfig = null;
            dynamic? info = await GetAiAssistantAsync(assistant, editionsAndBuild, ct);
            if (info != null)
            {
                try
                {
                    string model = info["Model"];
                    string? name = info["Name"];
                    dynamic enabled = info["Enabled"];
                    // A reply with no "Enabled" key treats the assistant as enabled.
                    if (enabled == null)
                    {
                        enabled = true;
                    }
                    string? api = info["Assistant"];
                    string? promptId = info["PromptId"];
                    string? versionId = info["PromptVersion"];
                    string? apiType = info["API"];
                    // The case-insensitive API type decides which identifiers are kept.
                    // "responses" clears the assistant name, "assistants" clears the prompt id,
                    // and "chat" clears both. Any other value, or no value, keeps both.
                    if (!string.IsNullOrEmpty(apiType))
                    {
                        switch (apiType.ToLowerInvariant())
                        {
                            case "responses":
                                api = null;
                                break;
                            case "assistants":
                                promptId = null;
                                break;
                            case "chat":
                                promptId = null;
                                api = null;
                                break;
                            default:
                                break;
                        }
                    }

                    assistantConfig = new AiAssistantConfig()
                    {
                        Name = name ?? assistant,
                        Enabled = (bool)enabled,
                        AssistantsApiName = api,
                        ModelName = model,
                        PromptId = promptId,
                        PromptVersion = versionId
                    };

                    // Options use the form "key=value;key=value". For example, "temp=0.2;top=1"
                    // adds two entries. A piece such as "bad" or "a=b=c" does not split into
                    // exactly two parts, so it is logged and skipped. A repeated key keeps the
                    // last value.
                    string options = info["Options"];
                    if (!string.IsNullOrEmpty(options))
                    {
                        foreach (string opt in options.Split(';'))
                        {
                            var parts = opt.Split('=');
                            if (parts.Length == 2)
                            {
                                assistantConfig.Options[parts[0]] = parts[1];
                            }
                            else
                            {
                                _ts?.TraceError($"Invalid option for {assistant}: {opt}");
                            }
                        }
                    }

                    // Model info is cached only when a model name is present, the reply carries
                    // "ModelInformation", and the model is not cached yet.
                    if (!string.IsNullOrEmpty(model))
                    {
                        dynamic modelInfo = info["ModelInformation"];
                        if (modelInfo != null)
                        {
                            bool doIt = true;
                            // The check and the later AddModel take the lock separately. Two
                            // concurrent calls may therefore both add the model, and the later
                            // write replaces the earlier one.
                            lock (_modelConfigCache)
                            {
                                if (_modelConfigCache.ContainsKey(assistantConfig.ModelName))
                                {
                                    doIt = false;
                                }
                            }

                            if (doIt)
                            {
                                AddModel(model, modelInfo);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogException(e, "GetAiAssistantConfigAsync");
                }
            }

            return assistantConfig;
        }

        /// <summary>
        /// Builds an AiModelInfo from the JSON and stores it under modelName, replacing any
        /// existing entry. It never returns null.
        /// </summary>
        private AiModelInfo? AddModel(string modelName, dynamic info)
        {
            AiModelInfo? ret = new AiModelInfo()
            {
                Name = modelName
            };

            if (info != null)
            {
                // Missing flags default to no function support, no JSON format support, and
                // temperature in use.
                ret.SupportsFunctions = (info["SupportsFunctions"] ?? false);
                ret.SupportsJsonFormat = (info["SupportsJsonFormat"] ?? false);
                ret.UseTemperature = (info["UseTemperature"] ?? true);
                dynamic perm = info["CostPer1mInput"];
                // CanCalculateCost becomes true when either cost is present. For example, a reply
                // with only CostPer1mInput = 2.5 sets that cost and the flag, and CostPer1mOutput
                // keeps the default of its type.
                if (perm != null)
                {
                    ret.CostPer1mInput = (double)perm;
                    ret.CanCalculateCost = true;
                }

                perm = info["CostPer1mOutput"];
                if (perm != null)
                {
                    ret.CostPer1mOutput = (double)perm;
                    ret.CanCalculateCost = true;
                }
            }

            lock (_modelConfigCache)
            {
                _modelConfigCache[modelName] = ret;
            }

            return ret;
        }

        /// <summary>
        /// The assistant name is placed into the path as given, with no escaping. Failures are
        /// logged and give null.
        /// </summary>
        private async Task<dynamic?> GetAiAssistantAsync(string assistant, IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            try
            {
                string url = $"{BaseUrl}/assistant/{assistant}?{editionsAndBuild.Query}";
                using var client = new HttpClient();
                await SetHeadersAsync(client, ct).ConfigureAwait(false);
                var response = await client.GetAsync(url, ct).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                return JObject.Parse(content);
            }
            catch (Exception e)
            {
                LogException(e, "GetAiAssistantAsync");
            }

            return null;
        }

        /// <summary>
        /// Null or empty names return null without any request. A cache hit is returned as stored,
        /// which can be null. Otherwise the whole /gptmodel reply is passed to AddModel, and that
        /// cached result is returned.
        /// </summary>
        public async Task<AiModelInfo?> GetAiModelInformationAsync(string model, CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(model))
            {
                return null;
            }

            lock (_modelConfigCache)
            {
                if (_modelConfigCache.ContainsKey(model))
                {
                    return _modelConfigCache[model];
                }
            }

            try
            {
                string url = $"{BaseUrl}/gptmodel?model={model}";
                using var client = new HttpClient();
                await SetHeadersAsync(client, ct);

                var response = await client.GetAsync(url, ct).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A failed or cancelled request caches nothing, so a later call for the same model
                // tries the server again.
                ct.ThrowIfCancellationRequested();

                dynamic info = JObject.Parse(content);
                return AddModel(model, info);
            }
            catch (Exception e)
            {
                LogException(e, "GetAiModelInformationAsync");
            }

            return null;
        }

        /// <summary>
        /// Never returns null. Any failure in the request, the parsing or the field conversion
        /// falls through to the 20/20 defaults at the end.
        /// </summary>
        public async Task<AiLimitations> GetAiLimitationsAsync(IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            try
            {
                string url = $"{BaseUrl}/limitations?{editionsAndBuild.Query}";
                using var client = new HttpClient();
                await SetHeadersAsync(client, ct);
                var response = await client.GetAsync(url, ct).ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                // This inner catch separates failures in parsing or reading the body from
                // transport failures, using a different log tag.
                try
                {
                    dynamic json = JObject.Parse(content);
                    return new AiLimitations()
                    {
                        Conversational = json["Conversational"],
                        Restricted = json["Restricted"],
                    };
                }
                catch (Exception e)
                {
                    LogException(e, "GetAiLimitationsAsync: content");
                }
            }
            catch (Exception e)
            {
                LogException(e, "GetAiLimitationsAsync");
            }

            return new AiLimitations()
            {
                Conversational = 20,
                Restricted = 20
            };
        }

        /// <summary>
        /// Builds the query-string holder that the config, assistant and limitations calls append
        /// to their URLs.
        /// </summary>
        public IEditionsAndBuild MakeEditionsAndBuild(string edition, string subEdition, string build)
        {
            return new AIEditionsAndBuild(edition, subEdition, build);
        }

        private class AIEditionsAndBuild : IEditionsAndBuild
        {
            /// <summary>
            /// A null edition becomes "Pro", and empty sub-edition or build values are left out.
            /// For example, ("Home", "", "123") gives "edition=Home&amp;build=123". The values are
            /// not URL-encoded.
            /// </summary>
            public AIEditionsAndBuild(string edition, string subEdition, string build)
            {
                _query = $"edition={edition ?? "Pro"}";
                if (!string.IsNullOrEmpty(subEdition))
                {
                    _query += $"&sub={subEdition}";
                }

                if (!string.IsNullOrEmpty(build))
                {
                    _query += $"&build={build}";
                }
            }

            private string _query;
            public string Query
            {
                get { return _query; }
            }
            private AIEditionsAndBuild()
            {
                _query = string.Empty;
            }
        }
    }
}
