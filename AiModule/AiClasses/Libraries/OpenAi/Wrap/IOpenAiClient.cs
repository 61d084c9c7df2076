/*
 * Entry point to the wrapped OpenAI clients: chat and responses clients per model name, plus an
 * assistants client.
 */
namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
    internal interface IOpenAiClient
    {
        IChatClient GetChatClient(string modelName);
        IAssistantsClient GetAssistantsClient();
        IResponsesClient GetResponsesClient(string modelName, string openAiKey);
    }
}
