/*
 * Help data item that carries the telemetry JSON string into the session's system prompt, along
 * with an explanation of what that data shows.
 */
namespace AiModule.AiClasses.Assistants.PcmoverHelp.Data
{
    internal class PhTelemetryData : PhData
    {
        public override void Set(AiPcmoverHelpData data)
        {
            base.Set(data);
            SetString(data.TelemetryString);
        }

        protected override string GetSystemPromptExplanation(SystemPromptType systemPromptType)
        {
            return "This telemetry data, in JSON format, should tell you what screens have been displayed and the step of the transfer currently.";
        }
    }
}
