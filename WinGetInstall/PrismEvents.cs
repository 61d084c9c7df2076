/*
 * Declares AppendOutput, a Prism pub-sub event whose payload is a string.
 */
using Prism.Events;

namespace WinGetInstall
{
    public class PrismEvents
    {
        public class AppendOutput : PubSubEvent<string> { }
    }
}
