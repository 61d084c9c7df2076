/*
 * Implements the configuration API with fixed in-memory answers and makes no remote calls. The
 * assistant is always enabled, and the AI config is enabled with an OpenAI engine behind a proxy
 * host. Risky-app checks return no matches, and reports and state updates always succeed. Callers
 * build an edition and build descriptor with MakeEditionsAndBuild and pass it to the other
 * methods, which ignore it along with their cancellation tokens.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;

namespace AiModule.AiClasses.Config;

public class MockConfigApi : IAiConfigApi
{
	public IEditionsAndBuild MakeEditionsAndBuild(string edition, string subEdition, string build)
	{
		return new MockEditionsAndBuild(edition, subEdition, build);
	}

	public Task<AiAssistantConfig> GetAiAssistantConfigAsync(
		string assistant,
		IEditionsAndBuild editionsAndBuild,
		CancellationToken ct = default)
	{
		return Task.FromResult(new AiAssistantConfig
		{
			Enabled = true,
			Name = "mock_assistant"
		});
	}

	public Task<AIConfig> GetAiConfigAsync(
		IEditionsAndBuild editionsAndBuild,
		CancellationToken ct = default)
	{
		return Task.FromResult(new AIConfig
		{
			Build = "Mock",
			ProxyServer = "aiproxy.example",
			AIEngine = "OpenAI",
			OpenAIProxyAuth = "none",
			DatabaseType = "MySQL",
			State = AIState.Enabled,
			Reason = null
		});
	}

	public Task<AiModelInfo> GetAiModelInformationAsync(
		string name,
		CancellationToken ct = default)
	{
		return Task.FromResult(new AiModelInfo
		{
			Name = name
		});
	}

	public Task<IEnumerable<CheckRiskyAppReturn>> CheckForRiskyAppsAsync(
		IEnumerable<string> appnames,
		CancellationToken ct = default)
	{
		return Task.FromResult<IEnumerable<CheckRiskyAppReturn>>(new List<CheckRiskyAppReturn>());
	}

	public Task<RiskyAppInfo> GetRiskyAppInfoAsync(
		string appName,
		CancellationToken ct = default)
	{
		// Every app name gets the same canned report counts and the Unknown state, whatever name
		// is passed.
		return Task.FromResult(new RiskyAppInfo
		{
			AppName = appName,
			AppId = string.Empty,
			ReportedDangerousCount = 42,
			ReportedSafeCount = 0,
			AppState = RiskyAppState.Unknown
		});
	}

	public Task<bool> ReportRiskyAppsAsync(
		IEnumerable<ReportRiskyApp> apps,
		CancellationToken ct = default)
	{
		return Task.FromResult(true);
	}
	
	public Task<bool> SetRiskyAppStatesAsync(
		IEnumerable<SetRiskyAppState> apps,
		CancellationToken ct = default)
	{
		return Task.FromResult(true);
	}
	
	
	public Task<AiLimitations> GetAiLimitationsAsync(
		IEditionsAndBuild editionsAndBuild,
		CancellationToken ct = default)
	{
		// Both limits are fixed at 20 regardless of the edition and build passed in.
		return Task.FromResult(new AiLimitations
		{
			Conversational = 20,
			Restricted = 20,
		});
	}

	private class MockEditionsAndBuild : IEditionsAndBuild
	{
		public MockEditionsAndBuild(string edition, string subEdition, string build)
		{
			// Only a null edition falls back to Pro; null or empty sub-edition and build are
			// omitted, so edition null, sub empty and build 12 give edition=Pro&build=12.
			_query = "edition=" + (edition ?? "Pro");
			if (!string.IsNullOrEmpty(subEdition))
			{
				_query += "&sub=" + subEdition;
			}

			if (!string.IsNullOrEmpty(build))
			{
				_query += "&build=" + build;
			}
		}

		public string Query => _query;

		private MockEditionsAndBuild()
		{
			_query = string.Empty;
		}

		private string _query;
	}
}
