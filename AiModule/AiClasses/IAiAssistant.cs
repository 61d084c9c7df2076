/*
 * Defines the assistant and result contracts. An assistant allocates a session state and creates a
 * result object from each reply's content. ProcessContent turns that content into parsed data and
 * returns an AiRequestStatus, which callers check for Success before using the parsed data.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;

namespace AiModule.AiClasses
{
    public enum AiRequestStatus
    {
        /// <summary>
        /// The app component caller uses results only when the status is Success. ParsingError is
        /// what a result returns when a reply item lacks a required property.
        /// </summary>
        Processing, Success, Failure, Canceled, Exception, NoResponse, MultipleResponses, NotFormatted, ParsingError, Length, LimitExceeded
    }

    /// <summary>
    /// The assistant that the session is operating.
    /// </summary>
    public interface IAiAssistant
    {
        AiAssistantInfo AssistantInfo { get; }
        AiModuleData ModuleData { get; }
        string Name { get; }
        List<Assistants.AiFunction> Functions { get; }
        AiQueryLimit QueryLimit { get; }
        IAiSessionState AllocateSessionState(IAiSession session);
        IAiResult CreateResult(string content, IAiSession session);
        Task<IAiSession> CreateSessionAsync();
        IAiSession CreateChildSession(IAiSession session);
        Task<string> ProcessFunctionCallAsync(string functionName, BinaryData arguments, IAiSession session, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The result of a single user query.
    /// </summary>
    public interface IAiResult
    {
        AiRequestStatus Status { get; set; }
        string ErrorMessage { get; set; }
        string RawContent { get; }
        string TextContent { get; }
        AiRequestStatus ProcessContent();
    }
}
