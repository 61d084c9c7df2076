/*
 * Declares a cloud service that sends ReportedAppComponent entries and answers with a bool, on top
 * of ICloudServiceBase.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Interfaces
{
	public interface IAppComponents : ICloudServiceBase
    {
		Task<bool> ReportAppComponents(IEnumerable<ReportedAppComponent> applications, CancellationToken ct = default);
    }
}
