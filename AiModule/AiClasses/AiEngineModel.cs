/*
 * Bundles a model's name config and info with the library that produced it, and delegates session
 * creation to that library, passing itself in as the engine model.
 */
using Elretra.CloudServices.Interfaces;
using Elretra.Tools.Helpers;
using OpenAI.Chat;

namespace AiModule.AiClasses
{
	public class AiEngineModel : IAiEngineModel
	{
		/// <summary>
		/// Shared by all instances; GptEngineModel.CalculateCost adds each computed request cost to
		/// this running total.
		/// </summary>
		public static double TotalCost { get; set; } = 0;

		public AiModelNameConfig Model { get; }
		public AiModelInfo ModelInfo { get; }
		public IAiLibrary Library { get; protected set; }

		protected LlTraceSource Ts => Library.Ts;

		public AiEngineModel(
			AiModelNameConfig model,
			AiModelInfo modelInfo,
			IAiLibrary library)
		{
			Model = model;
			ModelInfo = modelInfo;
			Library = library;
		}

		public IAiSession CreateSession(IAiAssistant assistant, IAiSession prevSession)
		{
			return Library.CreateSession(this, assistant, prevSession);
		}
	}
}
