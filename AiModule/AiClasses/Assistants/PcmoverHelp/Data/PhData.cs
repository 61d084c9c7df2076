/*
 * Binds the shared data item base to the help assistant's data type.
 */
namespace AiModule.AiClasses.Assistants.PcmoverHelp.Data
{
    internal class PhData : AiData<AiPcmoverHelpData>
    {
    }
}
