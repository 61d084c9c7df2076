using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.CloudServices.Interfaces
{
	/// <summary>
	/// interface for AI configuration API provided by cloud services
	/// 
	/// usage:
	///    1. call MakeEditionsAndBuild to create an IEditionsAndBuild object
	///    2. call GetAiConfigAsync or GetAiAssistantConfigAsync with the edition and build object
	/// </summary>
	public interface IAiConfigApi
	{
		/// <summary>
		/// make an edition and build object use as a parameter for the other calls
		/// </summary>
		IEditionsAndBuild MakeEditionsAndBuild(string edition, string subEdition, string build);



		/// <summary>
		/// get the current ai config from the cloud
		/// </summary>
		Task<AIConfig> GetAiConfigAsync(IEditionsAndBuild editionsAndBuild, CancellationToken ct = default);

		/// <summary>
		/// get the current ai config for a specific assistant
		/// </summary>
		Task<AiAssistantConfig> GetAiAssistantConfigAsync(string assistant, IEditionsAndBuild editionsAndBuild, CancellationToken ct = default);

		/// <summary>
		/// takes only a model name, with no edition and build, unlike the config calls around it.
		/// </summary>
		Task<AiModelInfo> GetAiModelInformationAsync(string model, CancellationToken ct = default);

		/// <summary>
		/// limits depend on edition and build, so make that object with MakeEditionsAndBuild first.
		/// </summary>
		Task<AiLimitations> GetAiLimitationsAsync(IEditionsAndBuild editionsAndBuild, CancellationToken ct = default);
	}
}
