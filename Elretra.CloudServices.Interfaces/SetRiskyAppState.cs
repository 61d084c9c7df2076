/*
 * One app and target state passed to IRiskyApps.SetRiskyAppStatesAsync.
 */
namespace Elretra.CloudServices.Interfaces
{
	public class SetRiskyAppState
	{
		public string AppName { get; set; }
		public RiskyAppState AppState { get; set; }
		public string AppId { get; set; } = string.Empty;
    }
}
