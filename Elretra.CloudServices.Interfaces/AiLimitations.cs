namespace Elretra.CloudServices.Interfaces
{
	/// <summary>
	/// token thresholds from GetAiLimitationsAsync; each stays zero until assigned.
	/// </summary>
	public class AiLimitations
	{
		/// <summary>
		/// the max tokens until conversational
		/// </summary>
		public int Conversational { get; set; }

		/// <summary>
		/// the max tokens until rejected
		/// </summary>
		public int Restricted { get; set; }
	}
}
