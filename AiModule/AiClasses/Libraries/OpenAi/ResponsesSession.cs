/*
 * Answers a user query with one OpenAI Responses API request. The request carries the instructions
 * produced by the state, the user text, the model name, and the configured prompt id and version.
 * Usage is priced through a temporary GptEngineModel for the model the service reports, and the
 * response's output text becomes the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Responses;
using Elretra.CloudServices.Interfaces;
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using global::AiModule.Properties;

namespace AiModule.AiClasses.Libraries.OpenAi
{
    public class ResponsesSession : AiSessionBase<OpenAiSessionState>
    {
        private OpenAiLibrary _library;
        private IResponsesClient _responsesClient;

        /// <summary>
        /// Built on first use and kept for the session, because GetResponsesClient creates a new
        /// client each time it is called.
        /// </summary>
        private IResponsesClient Client => _responsesClient ?? (_responsesClient = _library.GetResponsesClient(EngineModel.Model.ModelName));

        public ResponsesSession(IAiEngineModel model, IAiAssistant assistant, IAiSession prevSession)
          : base(assistant, prevSession)
        {
            try
            {
                EngineModel = model;
                _library = (OpenAiLibrary)model.Library;
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, ".ctor");
                throw;
            }
        }
        public override async Task<IAiResult> ProcessUserInputAsync(string userText, CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                Trace($"Query: {userText}");
                OpenAiSessionState state = State;
                if (Assistant.QueryLimit.Remaining == 0)
                {
                    Trace("Query limit exceeded");
                    return CreateErrorData(AiRequestStatus.LimitExceeded);
                }

                Assistant.QueryLimit.Consume();
                // An empty prompt is passed because in Responses mode PrepareUserPrompt ignores it
                // and returns the instruction text; the user text is sent separately.
                string instructions = state.PrepareUserPrompt(string.Empty);

                Status = Resources.Status_WaitingForAiEngine;
                ResponseResult response = await Client.CreateResponseAsync(instructions, userText, EngineModel.Model.ModelName, state.PromptId, state.PromptVersion, cancellationToken);

                if (response != null)
                {
                    // Pricing is best effort: a failed model lookup or cost calculation is traced,
                    // and the reply is still returned.
                    try
                    {
                        AiModelInfo modelInfo = await _library.ModuleData.ConfigApi.GetAiModelInformationAsync(response.Model, cancellationToken);
                        GptEngineModel tempEngineModel = new GptEngineModel(new AiModelNameConfig() { ModelName = modelInfo.Name }, modelInfo, _library);
                        tempEngineModel.CalculateCost(response?.Usage?.InputTokenCount ?? 0, response?.Usage?.OutputTokenCount ?? 0);
                    }
                    catch (Exception ex)
                    {
                        Ts.TraceException(ex, "ProcessUserInputAsync");
                    }
                }
                Status = Resources.Status_ProcessingReplyFromAiEngine;
                string content = response?.GetOutputText();

                IAiResult result;
                // A null response or empty output text gives NoResponse.
                if (string.IsNullOrEmpty(content))
                {
                    result = CreateErrorData(AiRequestStatus.NoResponse);
                }
                else
                {
                    result = Assistant.CreateResult(content, this);
                    // Content is not passed through ProcessContent here; an incomplete response
                    // gives Length and any other gives Success.
                    result.Status = response.Status == ResponseStatus.Incomplete ? AiRequestStatus.Length : AiRequestStatus.Success;
                }
                Trace($"{result.Status} {result.ErrorMessage}\n{content}");
                return result;
            }
            catch (OperationCanceledException)
            {
                Ts.TraceError("Canceled GetChatCompletionsAsync");
                return CreateErrorData(AiRequestStatus.Canceled);
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, "ProcessUserInputAsync");
                return CreateErrorData(AiRequestStatus.Exception, ex.Message);
            }
        }
    }
}
