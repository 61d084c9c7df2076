/*
 * Declares the transfer details state contract, which exposes its data manager. Also declares
 * enums for tense, customized item kind, customized action and transfer stage.
 */
using AiModule.AiClasses.Assistants.TransferDetails.Data;

namespace AiModule.AiClasses.Assistants.TransferDetails
{
    internal interface ITdSessionState
    {
        public TdDataManager DataManager { get; }
    }

    public enum AiTense
    {
        Future,
        Present,
        Past
    }

    public enum AiCustomizedType
    {
        Application,
        File,
        User,
    }

    public enum AiCustomizedAction
    {
        None,
        Deselect,
        Transfer,
    }

    public enum AiDetailsStage
    {
        NoTransfer,
        Minimal,
        Full,
        TransferComplete
    }
}
