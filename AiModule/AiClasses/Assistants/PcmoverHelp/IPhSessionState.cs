/*
 * Exposes the help data items, so SetHelpData and a following session state can set and copy them.
 */
using AiModule.AiClasses.Assistants.PcmoverHelp.Data;

namespace AiModule.AiClasses.Assistants.PcmoverHelp
{
    internal interface IPhSessionState
    {
        PhDataManager DataManager { get; }
    }
}
