/*
 * Describes one app as IRiskyApps.GetRiskyAppInfoAsync returns it, with report counts and a
 * RiskyAppState.
 */
namespace Elretra.CloudServices.Interfaces
{
	public enum RiskyAppState
	{
		/// <summary>
		/// Zero value, so an unset state is Unknown.
		/// </summary>
		Unknown,
		Safe,
		Dangerous
	}

	public class RiskyAppInfo
	{
		public string AppName { get; set; }
		public int ReportedDangerousCount { get; set; }
		public int ReportedSafeCount { get; set; }
		public RiskyAppState AppState { get; set; }
		public string AppId { get; set; } = string.Empty;
    }
}
