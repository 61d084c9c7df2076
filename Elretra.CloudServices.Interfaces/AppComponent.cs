/*
 * Shapes the data IAppComponents.ReportAppComponents sends: each parent app with an array of its
 * component apps.
 */
namespace Elretra.CloudServices.Interfaces
{
	public class AppComponentInfo
	{
		public string AppName { get; set; }
		public string AppId { get; set; }
		public string Publisher { get; set; }
    }

	public class ReportedAppComponent
    {
		public AppComponentInfo Parent { get; set; }
		public AppComponentInfo[] Components { get; set; }
    }
}
