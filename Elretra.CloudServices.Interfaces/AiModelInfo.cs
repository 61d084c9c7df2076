/*
 * Describes one AI model's capabilities and per-million-token pricing, as
 * IAiConfigApi.GetAiModelInformationAsync returns it.
 */
namespace Elretra.CloudServices.Interfaces
{
	public class AiModelInfo
	{
		public string Name { get; set; }
		public bool SupportsFunctions { get; set; }
		public bool SupportsJsonFormat { get; set; }
		/// <summary>
		/// Defaults to true, unlike the other flags.
		/// </summary>
		public bool UseTemperature { get; set; } = true;
		public double CostPer1mInput { get; set; }
		public double CostPer1mOutput { get; set; }
		public bool CanCalculateCost { get; set; }
	}
}
