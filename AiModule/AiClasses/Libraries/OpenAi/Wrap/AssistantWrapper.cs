/*
 * Wraps a fetched OpenAI assistant, exposing its id and model and resolving file ids to file names
 * through the file client. Lookups are cached in static collections shared by every wrapper: found
 * names go in one dictionary, and ids whose fetch failed go in a set. Both are guarded by one lock
 * on the dictionary. The network call runs outside the lock, so two callers asking for the same
 * unseen id may both fetch it, and the second write stores the same name again.
 */
using Elretra.Tools.Helpers;
using OpenAI.Assistants;
using OpenAI.Files;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class AssistantWrapper : IAssistant
	{
		OpenAI.Assistants.Assistant _assistant;
		OpenAIFileClient _fileClient;
		LlTraceSource _ts;
		//--------------------------------------------------------------------------------------
		public AssistantWrapper(OpenAI.Assistants.Assistant assistant, OpenAIFileClient fileClient, LlTraceSource ts)
		{
			_assistant = assistant;
			_fileClient = fileClient;
			_ts = ts;
		}

		//--------------------------------------------------------------------------------------
		public string AssistantId => _assistant.Id;
		public string Model => _assistant.Model;
		//--------------------------------------------------------------------------------------

		// This is a cache of API calls since reading a file is not necessary
		// if we don't need its name. No need to keep doing the same function call over and over.
		private static Dictionary<string, string> _knownFiles = new Dictionary<string, string>();
		/// <summary>
		/// Holds ids whose fetch threw ClientResultException. Nothing ever removes them, so they
		/// are not retried.
		/// </summary>
		private static HashSet<string> _unknownFiles = new HashSet<string>();
		public async Task<string> GetFileNameAsync(string fileId, CancellationToken ct = default)
		{
			string fileName;
			lock (_knownFiles)
			{
				// A previously failed id returns null at once, without a request.
				if (_unknownFiles.Contains(fileId)) return null;
				if (_knownFiles.TryGetValue(fileId, out fileName))
				{
					return fileName;
				}
			}
			OpenAIFile file;
			try
			{
				// Only ClientResultException is caught. Cancellation or other exceptions
				// propagate, and nothing is cached for that id.
				file = (await _fileClient.GetFileAsync(fileId, ct)).Value;
			}
			catch (System.ClientModel.ClientResultException ex)
			{
				_ts?.TraceException(ex, LlTraceSource.ExceptionDetails.AllExceptionDetail,
					nameof(GetFileNameAsync));
				file = null;
			}

			lock (_knownFiles)
			{
				if (file == null)
				{
					_unknownFiles.Add(fileId);
				}
				else
				{
					fileName = file.Filename;
					_knownFiles[fileId] = fileName;
				}
			}
			// On failure, fileName is still null from the failed TryGetValue.
			return fileName;
		}
	}
}
