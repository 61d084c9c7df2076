using System.Threading;
using System.Threading.Tasks;
using OpenAI.Responses;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap;

/// <summary>Interface wrapping <c>OpenAI.Responses.ResponsesClient</c>; allows one to mock it out when testing.</summary>
internal interface IResponsesClient
{
    /// <summary>Creates a Responses API non-streaming response using a prompt ID.</summary>
    Task<ResponseResult> CreateResponseAsync(string instructions, string message, string model, string promptId,
        string promptVersion, CancellationToken ct = default);
}
