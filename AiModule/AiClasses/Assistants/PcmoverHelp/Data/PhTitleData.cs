namespace AiModule.AiClasses.Assistants.PcmoverHelp.Data
{
    internal class PhTitleData : PhData
    {
        public override void Set(AiPcmoverHelpData data)
        {
            base.Set(data);
            SetString(data.TitleOfCurrentPage);
        }

        /// <summary>
        /// This is the Ai data for the screen we are showing.
        /// </summary>
        public override string GetSystemPrompt(SystemPromptType systemPromptType)
        {
            // A null or empty title still produces this sentence, with empty quotes.
            return $"The current PCmover screen is called \"{_dataString}\". ";
        }
    }
}
