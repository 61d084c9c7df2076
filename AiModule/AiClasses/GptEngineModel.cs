/*
 * Extends the engine model with per-request cost accounting based on the model's per-million-token
 * prices. It also logs the model name and system fingerprint whenever either differs from the last
 * pair seen.
 */
using AiModule.AiClasses;
using Elretra.CloudServices.Interfaces;

namespace AiModule.AiClasses
{
	public class GptEngineModel : AiEngineModel
	{
		public GptEngineModel(
			AiModelNameConfig model,
			AiModelInfo modelInfo,
			IAiLibrary library)
			: base(model, modelInfo, library)
		{
		}

		public double CalculateCost(int promptTokens, int completionTokens)
		{
			double cost = 0;
			// Without model info or pricing, the cost stays 0, nothing is added to the shared
			// total, and only the token counts are traced.
			if (ModelInfo != null && ModelInfo.CanCalculateCost)
			{
				var inputCost = ModelInfo.CostPer1mInput * promptTokens / 1000000;
				var outputCost = ModelInfo.CostPer1mOutput * completionTokens / 1000000;
				cost = inputCost + outputCost;
				AiEngineModel.TotalCost += cost;

				Ts.TraceInformation($"{promptTokens} prompt tokens, {completionTokens} completion tokens, ${cost}, total: ${AiEngineModel.TotalCost}");
			}
			else
			{
				Ts.TraceInformation($"{promptTokens} prompt tokens, {completionTokens} completion tokens, cannot calculate cost");
			}

			return cost;
		}

		/// <summary>
		/// OpenAI api for debugging.
		/// If model or fingerprint has changed, lets log it.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="fingerprint"></param>
		public void LogModelAndFingerprint(string model, string fingerprint)
		{
			// The last-seen values are static, so a change is logged once across all instances
			// rather than once per request.
			if (fingerprint != GptEngineModel._openAiFingerprint || model != GptEngineModel._openAiModel)
			{
				GptEngineModel._openAiFingerprint = fingerprint;
				GptEngineModel._openAiModel = model;
				Ts.TraceInformation("OpenAi Model: " + GptEngineModel._openAiModel + ", SystemFingerprint: " + GptEngineModel._openAiFingerprint);
			}
		}

		private static string _openAiFingerprint;
		private static string _openAiModel;
	}
}
