using Elretra.Tools.Helpers;
using PCmover.Infrastructure.Events;
using Prism.Events;

namespace AiModule.AiClasses.Assistants.TransferDetails.Data
{
  /// <summary>
  /// Keeps the transfer progress that the host publishes, for the transfer details prompt.
  /// </summary>
  internal class TdProgressData
  {
    private readonly LlTraceSource _ts;

    public TdProgressData(IEventAggregator eventAggregator, LlTraceSource ts)
    {
      _ts = ts;
      eventAggregator.GetEvent<TransferProgressEvent>().Subscribe(OnTransferProgress);
    }

    /// <summary>
    /// The last progress published, as text, or null before the transfer runs.
    /// </summary>
    public string Progress { get; private set; }

    /// <summary>
    /// A null event clears the progress. For example, 40 percent with activity "Copying files"
    /// gives "40% done: Copying files".
    /// </summary>
    private void OnTransferProgress(TransferProgress progress)
    {
      Progress = progress == null ? null : $"{progress.Percent}% done: {progress.Activity}";
      _ts.TraceVerbose("Transfer progress: " + Progress);
    }
  }
}
