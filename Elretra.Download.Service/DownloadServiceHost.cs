/*
 * Hosts the given singleton service object through the base host, setting a contract namespace and
 * registering three endpoints that share one binding factory.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Download.Service
{
    public class DownloadServiceHost : LlServiceHostWithDiscovery
    {
        public DownloadServiceHost(object singletonInstance, LlTraceSource ts) : base(singletonInstance, ts)
        {
            this.ContractNamespace = "http://elretra.com/services/downloadcontracts/v2.0080";
            // One factory instance is passed to all three endpoints, so their bindings come from
            // the same source.
            ServiceBindingFactories_Framework sbf = new ServiceBindingFactories_Framework();
            base.Endpoints.Add(new DownloadQueryEndpoint(sbf));
            base.Endpoints.Add(new DownloadMonitorEndpoint(sbf));
            base.Endpoints.Add(new DownloadControlEndpoint(sbf));
        }
    }
}
