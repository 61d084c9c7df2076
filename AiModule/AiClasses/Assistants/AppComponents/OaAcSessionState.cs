/*
 * Drives the OpenAI session for the app component query. The assistant creates this state, fills
 * ListedApps and UnlistedApps, then sends empty user input. PrepareUserPrompt ignores that input
 * and serializes both lists as the JSON user message. GetSystemPrompt supplies fixed instructions
 * that describe the reply's shape. InitSessionState requests JSON output where the model supports
 * it, and sets temperature to zero before the base setup runs.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using OpenAI;
using OpenAI.Chat;
using AiModule.AiClasses.Libraries.OpenAi;

namespace AiModule.AiClasses.Assistants.AppComponents
{
    internal class OaAcSessionState : OpenAiSessionState, IAcSessionState
    {
        /// <summary>
        /// Both lists must be set before PrepareUserPrompt runs, because it enumerates them
        /// directly.
        /// </summary>
        public IEnumerable<ApplicationData> ListedApps { get; set; }
        public IEnumerable<ApplicationData> UnlistedApps { get; set; }

        public OaAcSessionState(IAiSession session) : base(session)
        {
        }

        public override void InitSessionState(IAiSessionState prevSessionState)
        {
            // If the model supports the Json format, then specify that we want it.
            if (Session.EngineModel.ModelInfo?.SupportsJsonFormat ?? false)
            {
                // Asks for a JSON object reply. When the model info is missing or lacks JSON
                // support, the format is left as is, and only the prompt's wording asks for JSON.
                ResponseFormat = ChatResponseFormat.CreateJsonObjectFormat();
            }

            // Zero temperature keeps the component matching as repeatable as the model allows.
            Temperature = 0;
            base.InitSessionState(prevSessionState);
        }

        /// <inheritdoc/>
        public override string GetSystemPrompt(SystemPromptType systemPromptType)
        {
            // On Initial instructions, this is it
            string systemPrompt = string.Empty;
            // Only the initial instructions carry text; every other prompt type returns an empty
            // string.
            if (systemPromptType == SystemPromptType.InitialInstructions)
            {
                // The reply shape described here ('Applications' array with 'Component' and
                // 'Parent') must stay in step with AcTags, which AiAppComponentsResult uses to
                // parse it. The 'Confidence' property is requested but that parser never reads it.
                systemPrompt =
"You are an expert on Windows Application installations. " +
"I am going to give you some JSON data containing an array of Listed applications and their publishers. " +
"I will then give you some JSON data containing an array of Unlisted applications, most of which I believe really are components of a Listed application. " +
"Please help me determine the most likely Listed application that each Unlisted application may be a component of. " +
"You should return only JSON output.\n\n" +
"The JSON object you return should have a top level array called 'Applications'. Each entry of the array will have a 'Component' property, which contains the Name of an Unlisted application, " +
"a 'Parent' property, which has the Name of the Listed application it is likely a component of, and a 'Confidence' property, which gives a percentage " +
"estimate of how likely you think it is. You do not need to return data if the Confidence is under 50% or if it has no Listed application.";

            }

            // Logging happens for every prompt type, so calls for other types log an empty
            // instruction block.
            if (ModuleData.DoInternalLogging)
            {
                Ts.TraceInformation("AppComponents InitialInstructions:\n" + systemPrompt);
            }

            return systemPrompt;
        }

        /// <inheritdoc/>
        public override string PrepareUserPrompt(string prompt)
        {
            // Generate the app/publisher lists
            AiAppComponentInfo data = new AiAppComponentInfo();
            foreach (var app in ListedApps)
            {
                data.ListedApps.Add(new AppNp(app));
            }

            foreach (var app in UnlistedApps)
            {
                data.UnlistedApps.Add(new AppNp(app));
            }

            // Serialized without indentation to keep the prompt compact, e.g.
            // {"ListedApps":[{"Name":"...","Publisher":"..."}],"UnlistedApps":[...]}.
            string userPrompt = BinaryData.FromObjectAsJson(data).ToString();

            if (ModuleData.DoInternalLogging)
            {
                // This indented copy is built only for the log, so the prompt actually sent stays
                // compact.
                var jsonOptions = new System.Text.Json.JsonSerializerOptions() { WriteIndented = true };
                string jsonString = BinaryData.FromObjectAsJson<AiAppComponentInfo>(data, jsonOptions).ToString();
                Ts.TraceInformation($"AppComponents UserPrompt:\n{jsonString}");
            }
            return userPrompt;
        }
    }
}
