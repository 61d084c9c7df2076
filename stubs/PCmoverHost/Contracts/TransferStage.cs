// Stand-in for the PCmover engine's transfer stage (Elretra.Pcmover.Contracts) and the tests on it
// that the AI module makes.
namespace Elretra.Pcmover.Contracts
{
    /// <summary>How far the migration has come, in order.</summary>
    public enum TransferStage
    {
        NotDefined,
        /// <summary>Both computers and the transfer type are known.</summary>
        Defined,
        /// <summary>The old computer is analyzed: applications, users and files are known and can be customized.</summary>
        Analyzed,
        RunningTransfer,
        TransferComplete,
    }

    public static class TransferStageExtensions
    {
        public static bool IsTransferDefined(this TransferStage stage) => stage >= TransferStage.Defined;

        public static bool HasFullDetails(this TransferStage stage) => stage >= TransferStage.Analyzed;

        public static bool IsTransferComplete(this TransferStage stage) => stage == TransferStage.TransferComplete;
    }
}
