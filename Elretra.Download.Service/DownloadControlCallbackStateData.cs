/*
 * Ties control-callback changes to a DownloadManager, which is asked to publish its status info
 * whenever the base class reports a replaced callback.
 */
using Elretra.Download.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Download.Service {
  public class DownloadControlCallbackStateData : ControlCallbackStateData<IDownloadControlCallback> {

    DownloadManager _manager;

    public DownloadControlCallbackStateData(DownloadManager manager) : base(manager) {
      _manager = manager;
    }

    protected override void OnControlCallbackChanged(IDownloadControlCallback oldVal, IDownloadControlCallback newVal) {
      // Both values are ignored, so any reported change refreshes status.
      _manager.NotifyStatusInfoChanged();
    }

  }
}
