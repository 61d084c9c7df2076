using Elretra.Tools.Helpers;
using OpenAI.Responses;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.ClientModel.Primitives;
using System.ClientModel;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	/// <summary>
	/// Holds the ID of the last response and sends it as previous_response_id, so one instance
	/// carries one chained conversation. Use a new instance to start a fresh one.
	/// </summary>
	internal class ResponsesClientWrapper : IResponsesClient
	{
		private ResponsesClient _client;
		private string _responseId;
		LlTraceSource _ts;
		//--------------------------------------------------------------------------------------

		public ResponsesClientWrapper(ResponsesClient client, LlTraceSource ts)
		{
			_client = client;
			_ts = ts;
		}
		public async Task<ResponseResult> CreateResponseAsync(string instructions, string message,
			string model, string promptId, string promptVersion, CancellationToken ct = default)
		{
			try
			{
				// This anonymous object is serialized as the raw JSON request body, so its
				// property names must match the wire field names exactly. previous_response_id is
				// null on the first call.
				var data = new
				{
					model = model,
					instructions = instructions,
					previous_response_id = _responseId,

					// Check https://platform.openai.com/docs/guides/conversation-state?api-mode=responses to understand 
					// the item structure required here. This is hard-coded to some set of strings.
					input = new[] {
						new {
							role = "user",
							content = new[]
							{
								// Only able to handle text for now.
								new { type = "input_text", text = message }
							}
						}
					},
					prompt = new
					{
						// This assumes the prompt is in PCmover's Private OpenAI project.
						// It was created with Playground: chat.completions. table_writer
						// It pulls in the specified model, so we don't technically need to
						// include the model value in the prompt body.
						id = promptId,

						// It seems we do need to supply a version number too, or the prompt will not be fetched.
						// The prompt editor shows a timeline where we can switch between the current and previous versions.
						version = promptVersion
					},

					// Other options documented here: https://platform.openai.com/docs/api-reference/responses/create
				};

				// Just reading the content ourselves turns out to be much easier!
				var response = await _client.CreateResponseAsync(BinaryContent.Create(BinaryData.FromObjectAsJson(data)),
					new RequestOptions { CancellationToken = ct });
				// The raw response content is parsed into the typed result.
				var ai = ModelReaderWriter.Read<ResponseResult>(response.GetRawResponse().Content);

				// Keep the ID for next time. It's used to link the chained turns.
				_responseId = ai.Id;

				return ai;
			}
			catch (Exception ex)
			{
				_ts.TraceException(ex, nameof(CreateResponseAsync));
			}
			// Any failure, including cancellation, is traced and returns null. _responseId stays
			// unchanged, so the next call chains onto the last successful turn.
			return null;
		}
	}
}
