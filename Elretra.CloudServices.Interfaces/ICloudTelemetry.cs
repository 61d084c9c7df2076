using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Interfaces
{
	/// <summary>
	/// interface to send telemetry to the cloud
	/// </summary>
	public interface ICloudTelemetry : ICloudServiceBase
	{
		/// <summary>
		/// send telemetry to the cloud asynchronously
		/// </summary>
		Task<bool> SendTelemetryAsync(string data, bool isJSON = true, CancellationToken ct = default);
	}
}
