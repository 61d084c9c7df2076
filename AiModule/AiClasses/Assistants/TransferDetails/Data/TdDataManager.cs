namespace AiModule.AiClasses.Assistants.TransferDetails.Data
{
  /// <summary>
  /// This class manages the AiData items of the transfer details assistant and connects them to the caller.
  /// </summary>
  internal class TdDataManager : AiDataManager<AiTransferDetailsData, TdData>
  {
    private readonly TdProgressItem _progress;

    public TdDataManager(AiModuleData moduleData)
    {
      // The order of adding is the order in which items appear in the prompt.
      Add(new TdInstructionsData());
      Add(new TdReportData(d => d.Applications, "This XML report lists the applications of the old computer and whether each one is selected for the transfer."));
      Add(new TdReportData(d => d.Users, "This XML report lists the users of the old computer and the user each one is mapped to on the new computer."));
      Add(new TdReportData(d => d.Summary, "This XML report summarizes the transfer."));
      // The progress and rejected items are kept in fields so they can be refreshed and reached
      // from outside.
      Add(_progress = new TdProgressItem(moduleData.ProgressData));
      Add(RejectedCustomizations = new TdRejectedData());
    }

    /// <summary>
    /// Without data, the mode is the enum's default value.
    /// </summary>
    public AiDetailsMode Mode => Data?.Mode ?? default;

    public TdRejectedData RejectedCustomizations { get; }

    public override string GetSystemPrompt(SystemPromptType systemPromptType)
    {
      // The progress of a running transfer changes between queries.
      _progress.Refresh();
      // The refresh runs first so that the prompt built here uses the current progress.
      return base.GetSystemPrompt(systemPromptType);
    }
  }
}
