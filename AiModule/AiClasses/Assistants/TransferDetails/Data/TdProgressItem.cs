namespace AiModule.AiClasses.Assistants.TransferDetails.Data
{
  /// <summary>
  /// The progress of a running transfer, as the host last published it.
  /// </summary>
  internal class TdProgressItem : TdData
  {
    private readonly TdProgressData _progressData;

    public TdProgressItem(TdProgressData progressData)
    {
      _progressData = progressData;
    }

    /// <summary>
    /// Reads the progress again whenever the data changes, because the mode decides whether
    /// progress is shown.
    /// </summary>
    public override void Set(AiTransferDetailsData data)
    {
      base.Set(data);
      Refresh();
    }

    /// <summary>
    /// Progress is only shown while the tense is Present. Nothing tells this item when new progress
    /// arrives, so it must be called again to pick it up.
    /// </summary>
    public void Refresh()
    {
      SetString(Data?.Mode.Tense == AiTense.Present ? _progressData?.Progress : null);
    }

    protected override string GetSystemPromptExplanation(SystemPromptType systemPromptType)
    {
      return "This is the progress of the running transfer.";
    }
  }
}
