/*
 * Holds a transfer stage and whether customization is allowed, and derives from them a coarser AI
 * stage and the tense the assistant's text uses. The extension method checks stages in priority
 * order: complete, then full details, then merely defined, and otherwise no transfer.
 */
using Elretra.Pcmover.Contracts;


namespace AiModule.AiClasses.Assistants.TransferDetails
{
  public struct AiDetailsMode
  {
    public AiDetailsMode(TransferStage transferStage, bool canCustomize)
    {
      TransferStage = transferStage;
      CanCustomize = canCustomize;

      AiStage = transferStage.ToAiStage();

      switch(AiStage)
      {
        case AiDetailsStage.Full:
          // A running transfer with full details gives Present and other full-detail stages give
          // Future; Minimal and NoTransfer also fall to Future.
          Tense = TransferStage == TransferStage.RunningTransfer ? AiTense.Present : AiTense.Future;
          break;
        case AiDetailsStage.TransferComplete:
          Tense = AiTense.Past;
          break;
        default:
          Tense = AiTense.Future;
          break;
      }
    }

    public TransferStage TransferStage { get; }
    public bool CanCustomize { get; }

    public AiDetailsStage AiStage { get; }

    public AiTense Tense { get; }

    public override string ToString()
    {
      return $"{TransferStage} {AiStage} CanCustomize: {CanCustomize}";
    }
  }

  public static class TransferStageAiExtensions
  {
    public static AiDetailsStage ToAiStage(this TransferStage stage)
    {
      if (stage.IsTransferComplete())
      {
        return AiDetailsStage.TransferComplete;
      }

      if (stage.HasFullDetails())
      {
        return AiDetailsStage.Full;
      }

      if (stage.IsTransferDefined())
      {
        return AiDetailsStage.Minimal;
      }

      return AiDetailsStage.NoTransfer;
    }
  }
}
