/*
 * Answers a user query through OpenAI chat completions, keeping the conversation in State.Messages
 * so that each request sends the full history. On the first query the initial system prompt is
 * added, then the prepared user text. The request is repeated for as long as the model finishes
 * with function tool calls, whose results come from the assistant and are appended to the history.
 * A Stop or Length finish with exactly one content part produces the result. Every round trip
 * records the returned model, fingerprint and cost through the GptEngineModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using OpenAI;
using Elretra.CloudServices.Interfaces;
using OpenAI.Chat;
using OpenAI.Files;
using global::AiModule.Properties;
using AiModule.AiClasses.Assistants;
using AiModule.AiClasses.Libraries.OpenAi.Wrap;

namespace AiModule.AiClasses.Libraries.OpenAi
{
    public class ChatSession : AiSessionBase<OpenAiSessionState>
    {
        /// <summary>
        /// Requires a GptEngineModel; the constructor cast throws for other engine models.
        /// OpenAiLibrary creates this kind only for plain chat models.
        /// </summary>
        private readonly GptEngineModel _engineModel;

        private OpenAiLibrary _library;
        public override IAiEngineModel EngineModel => _engineModel;
        private IChatClient _chatClient;

        /// <summary>
        /// Built on first use for the configured model name and reused for the rest of the session.
        /// </summary>
        private IChatClient Client => _chatClient ?? (_chatClient = _library.OpenAiClient.GetChatClient(EngineModel.Model.ModelName));
        public ChatSession(IAiEngineModel model, IAiAssistant assistant, IAiSession prevSession)
          : base(assistant, prevSession)
        {
            try
            {
                _engineModel = (GptEngineModel)model;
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
            Trace($"Query: {userText}");

            IAiResult result = null;
            // When the limit is used up, no request is sent, but the closing trace still runs.
            if (Assistant.QueryLimit.Remaining == 0)
            {
                result = CreateErrorData(AiRequestStatus.LimitExceeded);
            }
            else
            {
                Assistant.QueryLimit.Consume();

                // This is the state's own list object, so everything added here stays in the
                // history for later queries of the session.
                List<ChatMessage> messages = State.Messages;
                // The initial system prompt is added only while the history is empty, which means
                // on the first query; an empty prompt adds nothing.
                if (!messages.Any())
                {
                    string sysMessage = State.GetSystemPrompt(SystemPromptType.InitialInstructions);
                    if (!string.IsNullOrEmpty(sysMessage))
                    {
                        messages.Add(new SystemChatMessage(sysMessage));
                    }
                }
                // Called after the initial prompt, so any addon system message that
                // PrepareUserPrompt appends lands between it and this user message.
                userText = State.PrepareUserPrompt(userText);
                messages.Add(new UserChatMessage(userText));

                // retry starts true to enter the loop and is cleared on each pass; only a fully
                // handled round of tool calls sets it again.
                bool retry = true;
                try
                {
                    while (retry)
                    {
                        retry = false;

                        Status = Resources.Status_WaitingForAiEngine;
                        IChatCompletion response = await Client.CompleteChatAsync(messages, State.ChatOptions, cancellationToken);

                        Status = Resources.Status_ProcessingReplyFromAiEngine;
                        _engineModel.LogModelAndFingerprint(response.Model, response.SystemFingerprint);
                        // Usage is priced on every round trip, so a query with one tool round is
                        // charged for two completions.
                        _engineModel.CalculateCost(response.Usage.InputTokenCount, response.Usage.OutputTokenCount);
                        IReadOnlyList<ChatMessageContentPart> content = response.Content;

                        switch (response.FinishReason)
                        {
                            case ChatFinishReason.Length:
                            case ChatFinishReason.Stop:
                                // Exactly one content part is accepted. Zero parts give NoResponse
                                // and two or more give MultipleResponses, and in those cases the
                                // reply is not added to the history.
                                if (content.Count == 1)
                                {
                                    // The reply joins the history so that the next query sees it.
                                    messages.Add(response.CreateAssistantChatMessage());
                                    string text = content[0].Text;
                                    result = Assistant.CreateResult(text, this);
                                    if (response.FinishReason == ChatFinishReason.Length)
                                    {
                                        result.Status = AiRequestStatus.Length;
                                    }
                                    else
                                    {
                                        result.Status = result.ProcessContent();
                                    }
                                }
                                else
                                {
                                    result = CreateErrorData(content.Count == 0 ? AiRequestStatus.NoResponse : AiRequestStatus.MultipleResponses);
                                }
                                break;

                            case ChatFinishReason.ToolCalls:
                                if (response.ToolCalls == null || response.ToolCalls.Count == 0)
                                {
                                    result = CreateErrorData(AiRequestStatus.Failure, "No tool calls");
                                }
                                else
                                {
                                    // Each tool call sets bProcessed, and the first failure breaks
                                    // the loop, so later calls in the same response are not run.
                                    bool bProcessed = true;
                                    string errorMessage = null;

                                    Status = Resources.Status_ExecutingToolsForAiEngine;
                                    List<ChatMessage> toolMessages = new List<ChatMessage>();
                                    // The assistant message that requested the tools must come
                                    // before their results, so both are collected in a separate
                                    // list first.
                                    toolMessages.Add(response.CreateAssistantChatMessage());
                                    foreach (ChatToolCall toolCall in response.ToolCalls)
                                    {
                                        if (toolCall.Kind == ChatToolCallKind.Function)
                                        {
                                            Trace($"Calling function {toolCall.FunctionName} with {toolCall.FunctionArguments}");
                                            // A null task from the assistant is replaced by a
                                            // completed null result and treated like a failed
                                            // function.
                                            string functionResult = await (Assistant.ProcessFunctionCallAsync(toolCall.FunctionName, toolCall.FunctionArguments, this, cancellationToken) ?? Task.FromResult<string>(null));

                                            if (functionResult == null)
                                            {
                                                bProcessed = false;
                                                errorMessage = "Failure processing function " + toolCall.FunctionName;
                                            }
                                            else
                                            {
                                                // Function output is traced only when internal
                                                // logging is on; otherwise only the fact that it
                                                // returned is logged.
                                                if (ModuleData.DoInternalLogging)
                                                {
                                                    Trace($"Function returned: {functionResult}");
                                                }
                                                else
                                                {
                                                    Trace($"Function returned");
                                                }
                                                toolMessages.Add(new ToolChatMessage(toolCall.Id, functionResult));
                                                bProcessed = true;
                                            }
                                        }
                                        else
                                        {
                                            bProcessed = false;
                                            errorMessage = "Unexpected non-function tool call " + toolCall.GetType().Name;
                                        }

                                        if (!bProcessed)
                                        {
                                            break;
                                        }
                                    }
                                    // The history grows only when every call succeeded. For
                                    // example, two calls add three messages: the assistant request
                                    // plus two tool results. On failure, nothing from this round
                                    // is appended and the query ends with Failure.
                                    if (bProcessed)
                                    {
                                        messages.AddRange(toolMessages);
                                        retry = true;
                                    }
                                    else
                                    {
                                        result = CreateErrorData(AiRequestStatus.Failure, errorMessage);
                                    }
                                    errorMessage = null;
                                }
                                break;

                            // Any other finish reason, such as a content filter, ends the query as
                            // a failure.
                            default:
                                result = CreateErrorData(AiRequestStatus.Failure, $"Unexpected finish reason: {response.FinishReason}");
                                break;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Ts.TraceError("Canceled GetChatCompletionsAsync");
                    result = CreateErrorData(AiRequestStatus.Canceled);
                }
                catch (System.Exception ex)
                {
                    Ts.TraceException(ex, "ProcessUserInputAsync");
                    result = CreateErrorData(AiRequestStatus.Exception, ex.Message);
                }
            }
            // By this point result has been set by the limit branch, a finish case or a catch.
            Trace($"{result.Status} {result.ErrorMessage}\n{result.RawContent}");
            return result;
        }
    }
}
