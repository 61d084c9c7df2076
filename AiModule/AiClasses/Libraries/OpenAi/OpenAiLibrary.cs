/*
 * Creates the OpenAI clients, engine models and sessions for the module. The shared client used by
 * chat and assistants sessions is built lazily, once, as either a mock or a real API-key client,
 * and the real client may be pointed at a proxy endpoint. Responses clients are built fresh on
 * each request. Engine models and sessions follow the same precedence: Responses API first, then
 * Assistants API, then chat. This way each session type receives the engine model kind it expects.
 */
using Elretra.CloudServices.Interfaces;
using OpenAI;
using System;
using OpenAI.Responses;
using OpenAI.Chat;
using System.ClientModel;
using System.Threading.Tasks;
using OpenAI.Assistants;
using OpenAI.Files;
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using AiModule.AiClasses.Libraries.OpenAi.Mock;

namespace AiModule.AiClasses.Libraries.OpenAi
{
    public class OpenAiLibrary : AiLibraryBase
    {
        /// <summary>
        /// Null until OpenAiClient is first read; after that it is reused by every session of this
        /// library.
        /// </summary>
        private IOpenAiClient _openAiClient;

        internal IOpenAiClient OpenAiClient
        {
            get
            {
                if (_openAiClient == null)
                {
                    // With MockAi set, a mocker replaces the real client and neither the key nor
                    // the proxy settings are read.
                    if (ModuleData.MockAi)
                    {
                        _openAiClient = new OpenAIClientMocker();
                    }
                    else
                    {
                        ApiKeyCredential cred = new ApiKeyCredential(ModuleData.OpenAIKey);
                        OpenAIClientOptions options;
                        // In proxy mode, requests go to the /v1 path of the configured proxy host,
                        // and the options are also passed to RedirectPipeline.Redirect together
                        // with the module data.
                        if (ModuleData.UseOpenAIProxy)
                        {
                            options = new OpenAIClientOptions()
                            {
                                UserAgentApplicationId = "PCmover",
                                Endpoint = new Uri($"https://{ModuleData.AIConfig.ProxyServer}/v1")
                            };
                            RedirectPipeline.Redirect(options, ModuleData);
                        }
                        else
                        {
                            options = new OpenAIClientOptions()
                            {
                                UserAgentApplicationId = "PCmover",
                            };
                        }
                        // Construction failures are traced and rethrown. The field stays null, so
                        // the next access tries again.
                        try
                        {
                            OpenAIClient client = new OpenAIClient(cred, options);
                            _openAiClient = new OpenAiClientWrapper(client, Ts);
                        }
                        catch (Exception ex)
                        {
                            Ts.TraceException(ex, "OpenAiClient");
                            throw;
                        }
                    }
                }
                return _openAiClient;
            }
        }

        /// <summary>
        /// Unlike OpenAiClient, this builds a new client on every call and has no mock path;
        /// ResponsesSession keeps the returned client for its lifetime.
        /// </summary>
        internal ResponsesClientWrapper GetResponsesClient(string model)
        {
            ResponsesClientWrapper resp = null;
            if (ModuleData.MockAi)
            {
                throw new NotImplementedException("Mock ResponsesClient not implemented");
            }
            else
            {
                ApiKeyCredential cred = new ApiKeyCredential(ModuleData.OpenAIKey);
                OpenAIClientOptions options;
                if (ModuleData.UseOpenAIProxy)
                {
                    options = new OpenAIClientOptions()
                    {
                        UserAgentApplicationId = "PCmover",
                        Endpoint = new Uri($"https://{ModuleData.AIConfig.ProxyServer}/v1"),
                    };
                    RedirectPipeline.Redirect(options, ModuleData);
                }
                else
                {
                    options = new OpenAIClientOptions()
                    {
                        UserAgentApplicationId = "PCmover",
                    };
                }
                ResponsesClient client = new ResponsesClient(cred, options);
                resp = new ResponsesClientWrapper(client, Ts);
            }
            return resp;
        }

        public OpenAiLibrary(AiModuleData aiModuleData) : base(aiModuleData)
        {            
            LibraryType = AiLibraryType.OpenAi;
            Name = "OpenAi";
        }

        public override async Task<IAiEngineModel> CreateEngineModelAsync(AiModelNameConfig modelNameConfig)
        {
            // There is no information about Assistants APIs from the CService
            if (modelNameConfig.UsesResponsesApi)
            {
                // Responses and Assistants models get a plain AiEngineModel with an empty
                // AiModelInfo and no config lookup. A model flagged for both APIs is treated as
                // Responses.
                return new AiEngineModel(modelNameConfig, new AiModelInfo(), this);
            }

            if (modelNameConfig.UsesAssistantsApi)
            {
                return new AiEngineModel(modelNameConfig, new AiModelInfo(), this);
            }

            // Only chat models fetch model information and get a GptEngineModel, which
            // ChatSession's constructor requires.
            AiModelInfo info = await ModuleData.ConfigApi.GetAiModelInformationAsync(modelNameConfig.ModelName);
            return new GptEngineModel(modelNameConfig, info, this);
        }

        public override IAiSession CreateSession(IAiEngineModel model, IAiAssistant assistant, IAiSession prevSession)
        {
            // Rejects null models and models that belong to another library instance; for a null
            // model the message shows an empty library name.
            if (model?.Library != this)
            {
                string errMessage = $"AzureAiOpenAiLibrary.CreateSession: Invalid Library {model?.Library?.Name}";
                ModuleData.Ts.TraceError(errMessage);
                throw new ArgumentException(errMessage, "model");
            }

            // Same precedence as CreateEngineModelAsync and OpenAiSessionState: Responses wins
            // over Assistants, and everything else becomes a chat session.
            if (model.Model.UsesResponsesApi)
            {
                return new ResponsesSession(model, assistant, prevSession);
            }

            if (model.Model.UsesAssistantsApi)
            {
                return new AssistantsSession(model, assistant, prevSession);
            }

            return new ChatSession(model, assistant, prevSession);
        }
    }
}
