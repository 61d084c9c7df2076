/*
 * Answers a user query through the OpenAI Assistants API. The user text becomes a message on a
 * thread that is kept for the session's lifetime, and a run of the configured assistant is started
 * on it and polled until it leaves the queued and in-progress states. Token usage from the run
 * steps is priced through a temporary GptEngineModel built for the model in use. The first message
 * returned from the thread becomes the result text, with annotation spans cut out.
 * OpenAiSessionState supplies the prompt preparation and the run options, and PrepareUserPrompt
 * may change those options before the run is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using global::AiModule.Properties;
using OpenAI;
using OpenAI.Assistants;
using Elretra.CloudServices.Interfaces;
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using AiModule.AiClasses.Libraries.OpenAi.Mock;

namespace AiModule.AiClasses.Libraries.OpenAi
{
    /// <summary>
    /// OpenAI Assistants have a fundamentally different structure than messages for a chat (ChatSession). This represents 
    /// the various calls necessary to find or create an assistant, handle input or file context, start a run, and get the assistants response.
    /// </summary>
    public class AssistantsSession : AiSessionBase<OpenAiSessionState>
    {
        private OpenAiLibrary _library;
        private IAssistantsClient _assistantsClient;
        /// <summary>
        /// Null until the first query creates a thread. After that, every query of this session
        /// posts to the same thread, so earlier turns stay in the assistant's context.
        /// </summary>
        private string _threadId;

        /// <summary>
        /// Created on first use and cached, so every call on this session shares one assistants
        /// client obtained from the library's shared OpenAI client.
        /// </summary>
        private IAssistantsClient Client => _assistantsClient ?? (_assistantsClient = _library.OpenAiClient.GetAssistantsClient());
        private string AssistantId => EngineModel.Model.AssistantsApiName;

        public AssistantsSession(IAiEngineModel model, IAiAssistant assistant, IAiSession prevSession)
          : base(assistant, prevSession)
        {

            try
            {
                EngineModel = model;
                // The cast throws when the model belongs to another library; the exception is
                // traced and rethrown, so no session is built.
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
                // Only a query that passes this check consumes from the limit; a rejected query
                // leaves the count unchanged.
                if (Assistant.QueryLimit.Remaining == 0)
                {
                    Trace("Query limit exceeded");
                    return CreateErrorData(AiRequestStatus.LimitExceeded);
                }
                Assistant.QueryLimit.Consume();
                // The assistant is fetched again on every query. Its own model is used for pricing
                // only when the configured ModelName is empty. The run itself receives its model
                // through State.RunOptions.
                IAssistant assistant = await Client.GetAssistantAsync(EngineModel.Model.AssistantsApiName);
                // The model we planned to use, to initialize GptEngineModel.
                string assistantModel = string.IsNullOrEmpty(EngineModel.Model.ModelName) ? assistant.Model : EngineModel.Model.ModelName;
                AiModelInfo modelInfo = await _library.ModuleData.ConfigApi.GetAiModelInformationAsync(assistantModel, cancellationToken);
                GptEngineModel engineModel = new GptEngineModel(new AiModelNameConfig() { ModelName = assistantModel }, modelInfo, _library);

                if (_threadId == null)
                {
                    Trace($"Model: {assistantModel}");
                    Status = Resources.Status_CreatingAssistantsThread;
                    ThreadCreationOptions threadOptions = new ThreadCreationOptions();
                    _threadId = await Client.CreateThreadAsync(threadOptions, cancellationToken);
                }
                // Must happen before the run is created: in Assistants mode it may replace
                // RunOptions.AdditionalInstructions, which CreateRunAsync then sends.
                userText = State.PrepareUserPrompt(userText);
                Status = Resources.Status_CreatingAssistantsMessage;
                MessageCreationOptions msgOptions = new MessageCreationOptions();
                await Client.CreateMessageAsync(_threadId, MessageRole.User, new List<MessageContent>() { MessageContent.FromText(userText) }, msgOptions, cancellationToken);

                Status = Resources.Status_CreatingAssistantsRun;
                IThreadRun run = await Client.CreateRunAsync(_threadId, AssistantId, State.RunOptions, cancellationToken);
                Status = Resources.Status_WaitingForAssistantsRunToComplete;

                // The do-while re-reads the run at least once, even if it had already finished
                // when it was created. Each pass waits one second, so a run that takes five
                // seconds costs about five status requests.
                do
                {
                    // Only states other than in-progress are logged (such as queued), which keeps
                    // the verbose trace short during long runs.
                    if (run.Status != RunStatus.InProgress)
                    {
                        Ts.TraceVerbose($"Polling Run: {run.Status}");
                    }
                    await Task.Delay(TimeSpan.FromMilliseconds(1000));
                    run = await Client.GetRunAsync(_threadId, run.Id, cancellationToken);

                } while (run.Status == RunStatus.Queued || run.Status == RunStatus.InProgress);

                // An incomplete run still yields its partial reply, marked Length below. Any other
                // state besides completed, such as failed or cancelled, ends the query as a
                // failure without reading messages.
                if (run.Status == RunStatus.Incomplete)
                {
                    Trace($"Run was incomplete {run.IncompleteReason}");
                }
                else if (run.Status != RunStatus.Completed)
                {
                    Trace($"Run terminated unexpectedly: {run.Status}");
                    return CreateErrorData(AiRequestStatus.Failure);
                }

                // Cost is added for each run step that reports usage, so a run with two such steps
                // is priced as two separate input/output token pairs.
                IEnumerable<IRunStep> runSteps = await Client.GetRunStepsAsync(_threadId, run.Id, cancellationToken);
                if (runSteps != null)
                {
                    foreach (IRunStep step in runSteps)
                    {
                        if (step.Usage != null)
                        {
                            engineModel.CalculateCost(step.Usage.InputTokenCount, step.Usage.OutputTokenCount);
                        }
                    }
                }

                Status = Resources.Status_ProcessingResponse;
                IReadOnlyList<IThreadMessage> messages = await Client.GetMessagesAsync(_threadId, cancellationToken);
                if (messages.Any() == false)
                {
                    return CreateErrorData(AiRequestStatus.NoResponse);
                }

                // Only the first message in the list returned by GetMessagesAsync is used as the
                // reply.
                IThreadMessage msg = messages.First();
                string content = string.Empty;
                string rawContent = string.Empty;
                int contentIndex = 0;
                // Text parts are concatenated into content. rawContent keeps the unedited text
                // plus a numbered marker for each part without text, and it is used only in the
                // trace.
                foreach (MessageContent part in msg.Content)
                {
                    string partText = part.Text;
                    if (!string.IsNullOrEmpty(partText))
                    {
                        rawContent += partText;
                        if (part.TextAnnotations != null && part.TextAnnotations.Any())
                        {
                            // Spans are cut from the highest start index down so that earlier
                            // indices stay valid. For a 10-character part with spans [2,4) and
                            // [6,8), removing [6,8) first leaves [2,4) where it was. Removing
                            // [2,4) first would shift the other span to [4,6).
                            IEnumerable<TextAnnotation> orderedAnnotations = part.TextAnnotations.OrderByDescending(m => m.StartIndex);
                            foreach (TextAnnotation annotation in orderedAnnotations)
                            {
                                // The file name is resolved only for the trace line; when the
                                // lookup gives nothing, the file id is logged instead.
                                string fileName = await assistant.GetFileNameAsync(annotation.InputFileId);
                                if (string.IsNullOrEmpty(fileName))
                                {
                                    fileName = annotation.InputFileId;
                                }

                                Trace($"{contentIndex} Annotation InputFileId {annotation.InputFileId}: {fileName} {annotation.TextToReplace}");
                                partText = partText.Substring(0, annotation.StartIndex) + partText.Substring(annotation.EndIndex);
                            }
                        }
                        content += partText;

                    }
                    else
                    {
                        rawContent += $"{contentIndex} Unexpected content";
                    }
                    contentIndex++;
                }

                IAiResult result = Assistant.CreateResult(content, this);
                // A truncated run gets Length without content processing; a completed run lets the
                // result's ProcessContent choose the status.
                if (run.Status == RunStatus.Incomplete)
                {
                    result.Status = AiRequestStatus.Length;
                }
                else
                {
                    result.Status = result.ProcessContent();
                }
                Trace($"{result.Status} {result.ErrorMessage}\n{rawContent}");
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
