// Stand-in for the PCmover application's transfer progress event (PCmover.Infrastructure.Events): the
// host publishes how far a running transfer has come; the AI module keeps the last one for its prompt.
using Prism.Events;

namespace PCmover.Infrastructure.Events
{
    public class TransferProgress
    {
        public int Percent { get; set; }
        /// <summary>What the transfer is doing now, e.g. the application or folder being transferred.</summary>
        public string Activity { get; set; }
    }

    public class TransferProgressEvent : PubSubEvent<TransferProgress> { }
}
