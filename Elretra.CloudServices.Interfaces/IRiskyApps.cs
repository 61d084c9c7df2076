using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Interfaces
{
	/// <summary>
	/// interface for interacting with the risky apps cloud service
	/// </summary>
	public interface IRiskyApps : ICloudServiceBase
	{
		/// <summary>
		/// checks for risky apps
		/// </summary>
		/// <param name="appnames"> the app name, if available, else the executable path </param>
		/// <param name="ct"> cancellation token </param>
		Task<IEnumerable<CheckRiskyAppReturn>> CheckForRiskyAppsAsync(IEnumerable<string> appnames, CancellationToken ct = default);

		/// <summary>
		/// reports a list of risky apps
		/// </summary>
		Task<bool> ReportRiskyAppsAsync(IEnumerable<ReportRiskyApp> apps, CancellationToken ct = default);

		/// <summary>
		/// sets an explicit state per app, unlike ReportRiskyAppsAsync, which sends only a
		/// Dangerous flag.
		/// </summary>
		Task<bool> SetRiskyAppStatesAsync(IEnumerable<SetRiskyAppState> apps, CancellationToken ct = default);

		/// <summary>
		/// lookup by name only; the returned AppId defaults to empty, not null.
		/// </summary>
		Task<RiskyAppInfo> GetRiskyAppInfoAsync(string appName, CancellationToken ct = default);
	}
}
