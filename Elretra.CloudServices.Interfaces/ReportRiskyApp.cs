/*
 * One app verdict sent by IRiskyApps.ReportRiskyAppsAsync; AppId defaults to empty.
 */
namespace Elretra.CloudServices.Interfaces
{
	public class ReportRiskyApp
	{
		public string AppName { get; set; }
		public bool Dangerous { get; set; }
		public string AppId { get; set; } = string.Empty;
    }
}
