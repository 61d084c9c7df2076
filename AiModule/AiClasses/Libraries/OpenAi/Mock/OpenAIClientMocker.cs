/*
 * Entry point for offline runs. It hands out the assistants and chat fakes, but asking for a
 * responses client throws NotImplementedException.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using System;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	public class OpenAIClientMocker : IOpenAiClient
	{
		IAssistantsClient IOpenAiClient.GetAssistantsClient() => new AssistantsClientMocker();
		IChatClient IOpenAiClient.GetChatClient(string modelName) => new ChatClientMocker(modelName);
		IResponsesClient IOpenAiClient.GetResponsesClient(string modelName, string openAiKey) => throw new NotImplementedException();
	}
}
