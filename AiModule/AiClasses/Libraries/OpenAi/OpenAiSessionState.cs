/*
 * Holds per-session request settings for the three OpenAI session kinds, plus the chat history
 * that ChatSession uses. The constructor fixes the mode from the engine model, with Responses
 * taking precedence over Assistants. InitSessionState then builds only that mode's settings: run
 * options, prompt id and version, or chat completion options with seed, temperature and function
 * tools. PrepareUserPrompt is called on every query and changes the state or the prompt according
 * to the same mode.
 */
using System.Collections.Generic;
using OpenAI.Assistants;
using OpenAI.Chat;
using System.Text.Json;
using AiModule.AiClasses.Assistants;

namespace AiModule.AiClasses.Libraries.OpenAi
{
    public class OpenAiSessionState : AiSessionStateBase, IAiSessionState
    {
        /// <summary>
        /// Fixed seed sent with every chat completion, so repeated requests can be sampled the same
        /// way where the service honors seeds.
        /// </summary>
        protected const int OPENAI_SEED = 32159;
        public ChatCompletionOptions ChatOptions { get; protected set; }
        /// <summary>
        /// Read only when the chat options are first built, so derived states must set this and
        /// ResponseFormat before InitSessionState.
        /// </summary>
        protected float? Temperature { get; set; }
        protected ChatResponseFormat ResponseFormat { get; set; }
        internal List<ChatMessage> Messages { get; } = new List<ChatMessage>();
        public RunCreationOptions RunOptions { get; set; }
        protected bool IsAssistantsApi { get; }
        protected bool IsResponsesApi { get; }
        public OpenAiSessionState(IAiSession session)
          : base(session)
        {
            IsResponsesApi = Session.EngineModel.Model.UsesResponsesApi;
            // A model flagged for both APIs counts only as Responses, so exactly one mode branch
            // applies below.
            IsAssistantsApi = Session.EngineModel.Model.UsesAssistantsApi && !IsResponsesApi;
        }

        public string PromptId { get; set; }
        public string PromptVersion { get; set; }

        /// <summary>
        /// Assistants run options and chat options are created only while still null, so a repeated
        /// call keeps the existing settings. The Responses prompt id and version are copied again
        /// on every call.
        /// </summary>
        public virtual void InitSessionState(IAiSessionState prevSession)
        {
            if (IsAssistantsApi)
            {
                if (RunOptions == null)
                {
                    // Allows overriding the assistants model with the configured model name
                    RunOptions = new RunCreationOptions() { ModelOverride = Session.EngineModel.Model.ModelName };
                }
            }
            else if (IsResponsesApi)
            {
                PromptId = Session.EngineModel.Model.PromptId;
                PromptVersion = Session.EngineModel.Model.PromptVersion;
            }
            else if (ChatOptions == null)
            {
                ChatOptions = new ChatCompletionOptions()
                {
                    ResponseFormat = ResponseFormat,
                    Seed = OPENAI_SEED,
                    EndUserId = Session.Assistant.Name
                };

                // Temperature is sent only when the model info explicitly allows it; missing model
                // info counts as not allowed.
                if (Session.EngineModel.ModelInfo?.UseTemperature == true)
                {
                    ChatOptions.Temperature = Temperature;
                }

                AddFunctions(ChatOptions);
            }
        }

        protected void AddFunctions(ChatCompletionOptions chatOptions)
        {
            // Tools are added only when the model info says functions are supported; a null
            // function yields a null tool and is skipped.
            if (Session.EngineModel.ModelInfo?.SupportsFunctions == true)
            {
                foreach (AiFunction fn in Session.Assistant.Functions)
                {
                    ChatTool tool = CreateFunctionTool(fn);
                    if (tool != null)
                    {
                        chatOptions.Tools.Add(tool);
                    }
                }
            }
        }

        public static ChatTool CreateFunctionTool(AiFunction f)
        {
            ChatTool tool = null;
            if (f != null)
            {
                tool = ChatTool.CreateFunctionTool(f.Name, f.Description, f.Parameters);
            }
            return tool;
        }

        /// <summary>
        /// In Assistants mode this must come after InitSessionState, because it writes to
        /// RunOptions.
        /// </summary>
        public virtual string PrepareUserPrompt(string prompt)
        {
            const string NotOnTopicUserPromptV1 = "You may only answer questions directly related to PCmover or Elretra Software. If the user asks about anything else, reply with exactly this sentence and nothing else: I'm sorry, but I can only answer questions related to PCmover.";
            string instructions;
            if (IsAssistantsApi)
            {
                instructions = GetSystemPrompt(SystemPromptType.ReplacementAdditionalInstructions);
                if (string.IsNullOrEmpty(instructions) == false)
                {
                    // Replaces the assistant AdditionalInstructions with the configured content.
                    RunOptions.AdditionalInstructions = instructions;
                }
            }
            else if (IsResponsesApi)
            {
                // In Responses mode the incoming prompt is discarded. The result is a fixed
                // topic-restriction instruction, followed by a new line and the replacement
                // instructions when those are configured. ResponsesSession sends this text as
                // instructions.
                prompt = NotOnTopicUserPromptV1;
                instructions = GetSystemPrompt(SystemPromptType.ReplacementAdditionalInstructions);
                if (string.IsNullOrEmpty(instructions) == false)
                {
                    prompt += System.Environment.NewLine + instructions;
                }
            }
            else
            {
                // In chat mode the addon system message is appended to the history on every call,
                // so each query adds one more system message before its user message. The prompt
                // itself is returned unchanged.
                instructions = GetSystemPrompt(SystemPromptType.AddonSystemMessage);
                if (string.IsNullOrEmpty(instructions) == false)
                {
                    Messages.Add(new SystemChatMessage(instructions));
                }
            }
            return prompt;
        }
    }
}
