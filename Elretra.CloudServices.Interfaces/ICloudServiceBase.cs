/*
 * Sets out what IAppComponents, ICloudTelemetry and IRiskyApps share: base URL, async HttpClient
 * header setup, exception logging.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Interfaces
{
	public interface ICloudServiceBase
	{
		string BaseUrl { get; set; }
		Task SetHeadersAsync(HttpClient client, CancellationToken ct);
		void LogException(Exception ex, string message);
	}
}
