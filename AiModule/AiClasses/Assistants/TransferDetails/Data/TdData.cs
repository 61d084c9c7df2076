/*
 * Gives the transfer-details data items a common base, and a report item whose text a delegate
 * picks out of the data.
 */
namespace AiModule.AiClasses.Assistants.TransferDetails.Data
{
  internal class TdData : AiData<AiTransferDetailsData>
  {
  }

  /// <summary>
  /// One of the reports (applications, users, summary) that the data carries.
  /// </summary>
  internal class TdReportData : TdData
  {
    private readonly System.Func<AiTransferDetailsData, string> _report;
    private readonly string _explanation;

    public TdReportData(System.Func<AiTransferDetailsData, string> report, string explanation)
    {
      _report = report;
      _explanation = explanation;
    }

    public override void Set(AiTransferDetailsData data)
    {
      base.Set(data);
      // Null data clears the text without calling the delegate, so the selector never receives
      // null.
      SetString(data == null ? null : _report(data));
    }

    protected override string GetSystemPromptExplanation(SystemPromptType systemPromptType)
    {
      return _explanation;
    }
  }
}
