/*
 * Assistant that describes a transfer and, when the mode allows customization, parses JSON
 * customization requests instead of plain text. Each session's state holds a TdDataManager.
 * SetTransferDetailsData and RejectCustomization write into it, and CreateResult reads its Mode to
 * pick the result type. The constructor registers the two file-system query functions only when an
 * engine is supplied.
 */
using AiModule.AiClasses.Assistants.TransferDetails.Data;
using AiModule.AiClasses.Assistants.TransferDetails.Functions;
using AiModule.AiClasses.Libraries.OpenAi;
using PCmover.Infrastructure;
using AiModule.AiClasses.Assistants.String;

namespace AiModule.AiClasses.Assistants.TransferDetails
{
  public class AiTransferDetailsAssistant : AiAssistantBase
  {
    private bool _undisplayedApps;
    public bool UndisplayedApps => _undisplayedApps;

    public AiTransferDetailsAssistant(AiModuleData aiModuleData, IPCmoverEngine pcmoverEngine) : base(AiAssistantType.TransferDetails, aiModuleData)
    {
      if (pcmoverEngine != null)
      {
        Functions.Add(new GetGroupInfo(pcmoverEngine, Ts));
        Functions.Add(new GetFolderInfo(pcmoverEngine, Ts));
      }

      if (AssistantInfo.AssistantConfig.Options.TryGetValue("UndisplayedApps", out string uap))
      {
        // A missing or unparsable option leaves the flag false, since TryParse writes false on
        // failure.
        bool.TryParse(uap, out _undisplayedApps);
      }
    }

    private TdDataManager GetDataManager(IAiSession session) => GetDataManager(session.SessionState);
    /// <summary>
    /// A direct cast, so it throws InvalidCastException unless the state implements
    /// ITdSessionState; the TdOASessionState allocated below does implement it.
    /// </summary>
    private TdDataManager GetDataManager(IAiSessionState state) => ((ITdSessionState)state).DataManager;

    public void SetTransferDetailsData(AiTransferDetailsData transferDetailsData, IAiSession session)
    {
      Ts.TraceCaller(transferDetailsData?.Mode.ToString());

      GetDataManager(session).Set(transferDetailsData);
    }

    public void RejectCustomization(AiCustomizedItem item, IAiSession session)
    {
      GetDataManager(session).RejectedCustomizations.Reject(item);
    }

    public override IAiResult CreateResult(string content, IAiSession session)
    {
      if(GetDataManager(session).Mode.CanCustomize)
      {
        // Customization returns a list of selections to apply to the file, folder, or user selections,
        // as Json
        return new AiTransferDetailsCustomizeResult(content, session);
      }

      // Normal content update returns the summary of activity, handled as simple text
      return new AiStringResult(content, session);
    }

    protected override OpenAiSessionState AllocateOpenAiSessionState(IAiSession session)
    {
      return new TdOASessionState(session);
    }
  }

  /// <summary>
  /// Input for the data manager: Mode fixes the stage and whether customization is allowed, and the
  /// text fields are filled by the caller.
  /// </summary>
  public class AiTransferDetailsData
  {
    public AiDetailsMode Mode { get; }
    public string Applications { get; set; }
    public string Summary { get; set; }
    public string Users { get; set; }

    public AiTransferDetailsData(AiDetailsMode mode)
    {
      Mode = mode;
    }
  }
}
