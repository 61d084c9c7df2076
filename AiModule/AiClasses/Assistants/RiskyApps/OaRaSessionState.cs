/*
 * Drives the OpenAI session that asks which applications are hardware specific. A caller sets
 * RiskyApps on this state. PrepareUserPrompt ignores the user text and serializes that list as the
 * JSON user message. The initial instructions describe the reply as an 'Applications' array of
 * Name and Hardware entries, whose names are kept in RaTags. InitSessionState requests JSON
 * replies where supported and fixes temperature at zero.
 */
using System.Collections.Generic;
using System.Text.Json;
using OpenAI.Chat;
using PCmover.Infrastructure;
using Elretra.Tools.Helpers;
using AiModule.AiClasses.Libraries.OpenAi;

namespace AiModule.AiClasses.Assistants.RiskyApps
{
    internal class OaRaSessionState : OpenAiSessionState, IRaSessionState
    {
        /// <summary>
        /// Must be set before PrepareUserPrompt runs, because it enumerates the list directly.
        /// </summary>
        public IEnumerable<RiskyApp> RiskyApps { get; set; }

        public OaRaSessionState(IAiSession session) : base(session)
        {
        }

        public override void InitSessionState(IAiSessionState prevSessionState)
        {
            // If the model supports the Json format, then specify that we want it.
            if (Session.EngineModel.ModelInfo?.SupportsJsonFormat ?? false)
            {
                ResponseFormat = ChatResponseFormat.CreateJsonObjectFormat();
            }

            // Zero temperature keeps the yes/no hardware answers as repeatable as the model
            // allows.
            Temperature = 0;
            base.InitSessionState(prevSessionState);
        }

        /// <inheritdoc/>
        public override string GetSystemPrompt(SystemPromptType systemPromptType)
        {
            // On Initial instructions, this is it
            string systemPrompt = string.Empty;
            // Every other prompt type yields an empty string, which is still logged below.
            if (systemPromptType == SystemPromptType.InitialInstructions)
            {
                systemPrompt =
"You are an expert on hardware on Windows PCs. " +
"I am going to give you some JSON data containing a list of applications and the Windows Services that they implement. " +
"Please determine which of these applications are hardware specific for the motherboard or graphics card or network card on that machine.\n\n" +
"The JSON data I provide will be an array. Each entry includes the application name, publisher name, and a list of Windows Service names that it implements.\n\n" +
"You should return only JSON output.\n\n" +
"The JSON object you return should have a top level array called 'Applications'. Each entry of the array will have a 'Name' property, which contains the Name of each application, " +
"and a 'Hardware' property, which has a boolean value specifying whether that application is hardware specific or not.";

            }

            if (ModuleData.DoInternalLogging)
            {
                Ts.TraceInformation("RiskyApps InitialInstructions: " + systemPrompt);
            }

            return systemPrompt;
        }

        /// <inheritdoc/>
        public override string PrepareUserPrompt(string prompt)
        {
            // The ignored prompt argument is replaced by this list, serialized as compact JSON.
            List<AiAppInfo> aiData = new List<AiAppInfo>();
            foreach (var app in RiskyApps)
            {
                aiData.Add(new AiAppInfo(app));
            }

            string userPrompt = BinaryData.FromObjectAsJson(aiData).ToString();

            if (ModuleData.DoInternalLogging)
            {
                // Logs the compact form as sent, unlike the app component state, which logs an
                // indented copy.
                Ts.TraceInformation("RiskyApps UserPrompt: " + userPrompt);
            }
            return userPrompt;
        }
    }
}
