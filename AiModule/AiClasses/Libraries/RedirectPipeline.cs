/*
 * Pipeline policy for the OpenAI client that, when the module uses the OpenAI proxy, adds a proxy
 * authorization header with a bearer token and a session header to every outgoing request.
 * Redirect registers it per call on the client options. When no proxy is used, Redirect returns
 * null and leaves the options untouched. The credential is either supplied by the caller or built
 * from the configured proxy auth string. The sync and async paths add the same headers and then
 * hand the message on.
 */
using AiModule.AiClasses;
using Azure.Core;
using Elretra.CloudServices.Client;
using OpenAI;
using System;
using System.Collections.Generic;
using System.ClientModel.Primitives;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries
{
	/// <summary>
	/// Licensing proxy puts actual openAi key in the headers, so lets repurpose the Authorization header
	/// in order to pass the openAi access token to the proxy.
	/// </summary>
	internal class RedirectPipeline : PipelinePolicy
	{
		public static RedirectPipeline Redirect(
			OpenAIClientOptions options,
			AiModuleData moduleData,
			TokenCredential proxyCredential)
		{
			RedirectPipeline result = null;

			// Without the proxy setting the result stays null, so callers cannot assume a policy
			// was added.
			if (moduleData.UseOpenAIProxy)
			{
				result = new RedirectPipeline(proxyCredential, moduleData);
				options.AddPolicy(result, PipelinePosition.PerCall);
			}

			return result;
		}


		public static RedirectPipeline Redirect(
	OpenAIClientOptions options,
	AiModuleData moduleData)
		{
			// Wraps the configured proxy auth string in a credential before registering.
			return Redirect(options, moduleData, CreateDelegatedToken(moduleData.AIConfig.OpenAIProxyAuth));
		}


		/// <summary>
		/// Exposed for testing.
		/// </summary>
		internal TokenCredential ProxyCredential
		{
			get;
		}

		private static TokenCredential CreateDelegatedToken(string token)
		{
			// 180 days would work on any plan I think
			AccessToken accessToken = new AccessToken(token, DateTimeOffset.Now.AddDays(180));
			// The same token is returned for every request; the only check made is for
			// cancellation.
			return DelegatedTokenCredential.Create((TokenRequestContext _, CancellationToken cancellationToken) =>
			{
				cancellationToken.ThrowIfCancellationRequested();
				return accessToken;
			});
		}

		public RedirectPipeline(TokenCredential proxyCredential, AiModuleData moduleData)
		{
			ProxyCredential = proxyCredential;
			_aiModuleData = moduleData;
		}

		public override void Process(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
		{
			// With no credential or no headers, the message passes through unchanged to the next
			// policy.
			if (ProxyCredential != null && message?.Request?.Headers != null)
			{
				var context = new TokenRequestContext(Array.Empty<string>());
				AccessToken token = ProxyCredential.GetToken(context, message.CancellationToken);

				message.Request.Headers.Add(CloudServicesClient.LlProxyAuthHeaderName, GetAuthHeaderValue(token));
				message.Request.Headers.Add(CloudServicesClient.LlSessionHeaderName, _aiModuleData.CloudServicesClient.LlSessionId);
			}

			ProcessNext(message, pipeline, currentIndex);
		}

		public override async ValueTask ProcessAsync(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
		{
			if (ProxyCredential != null && message?.Request?.Headers != null)
			{
				var context = new TokenRequestContext(Array.Empty<string>());
				AccessToken token = await ProxyCredential.GetTokenAsync(context, message.CancellationToken);

				message.Request.Headers.Add(CloudServicesClient.LlProxyAuthHeaderName, GetAuthHeaderValue(token));
				message.Request.Headers.Add(CloudServicesClient.LlSessionHeaderName, _aiModuleData.CloudServicesClient.LlSessionId);
			}

			await ProcessNextAsync(message, pipeline, currentIndex);
		}

		internal static string GetAuthHeaderValue(AccessToken accessToken)
		{
			// For example, a token abc produces the header value Bearer abc.
			return "Bearer " + accessToken.Token;
		}
		private readonly AiModuleData _aiModuleData;
	}
}
