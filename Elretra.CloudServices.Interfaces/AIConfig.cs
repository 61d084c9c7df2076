/*
 * Carries the AI settings that IAiConfigApi.GetAiConfigAsync returns, with an AIState value and a
 * Reason string beside it.
 */
namespace Elretra.CloudServices.Interfaces
{
	public class AIConfig
	{
		public string Build { get; set; }
        public string ProxyServer{ get; set; }
		public string AIEngine { get; set; }
		public string OpenAIProxyAuth { get; set; }
        public string DatabaseType { get; set; }
		public AIState State { get; set; }
		public string Reason { get; set; }
    }
}
