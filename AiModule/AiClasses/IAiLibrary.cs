/*
 * Defines the chain from an AI library to a live session. A library builds an engine model from a
 * model name configuration, and the model creates sessions for an assistant. Each session holds a
 * session state that supplies system prompts and turns user text into the prompt that is sent.
 */
using AiModule.AiClasses.Assistants;
using Elretra.CloudServices.Interfaces;
using Elretra.Tools.Helpers;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses
{
    public interface IAiLibrary
    {
        public AiLibraryType LibraryType { get; }
        public string Name { get; }
        public LlTraceSource Ts { get; }
        public Task<IAiEngineModel> CreateEngineModelAsync(AiModelNameConfig modelNameConfig);
        IAiSession CreateSession(IAiEngineModel engineModel, IAiAssistant assistant, IAiSession prevSession);
    }

    public interface IAiEngineModel
    {
        public AiModelNameConfig Model { get; }
        public AiModelInfo ModelInfo { get; }
        public IAiLibrary Library { get; }
        /// <summary>
        /// prevSession lets a new session carry data over; the help state, for example, copies the
        /// previous state's data items in InitSessionState.
        /// </summary>
        IAiSession CreateSession(IAiAssistant assistant, IAiSession prevSession);
    }

    public interface IAiSession
    {
        IAiEngineModel EngineModel { get; }
        IAiAssistant Assistant { get; }
        IAiSessionState SessionState { get; }
        string Status { get; set; }
        Task<IAiResult> ProcessUserInputAsync(string userText, CancellationToken cancellationToken = default);
        Task<bool> RollBackInputAsync(CancellationToken cancellationToken = default);

    }

    public interface IAiSessionState
    {
        IAiSession Session { get; }
        void InitSessionState(IAiSessionState prevSession);
        string PrepareUserPrompt(string prompt);
        string GetSystemPrompt(SystemPromptType systemPromptType);
    }
}
