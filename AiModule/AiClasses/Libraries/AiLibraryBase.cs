/*
 * Base for AI libraries: it keeps the module data given at construction and takes its trace source
 * from it. Engine model and session creation are left to subclasses, which also set the library
 * type and name.
 */
using Elretra.CloudServices.Interfaces;
using Elretra.Tools.Helpers;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries
{
	public abstract class AiLibraryBase : IAiLibrary
	{
		public AiLibraryType LibraryType { get; protected set; }
		public string Name { get; protected set; }
		public LlTraceSource Ts => ModuleData.Ts;

		public abstract IAiSession CreateSession(IAiEngineModel engineModel, IAiAssistant assistant, IAiSession prevSession);

		internal AiModuleData ModuleData { get; }

		public abstract Task<IAiEngineModel> CreateEngineModelAsync(AiModelNameConfig modelNameConfig);

		public AiLibraryBase(AiModuleData aiModuleData)
		{
			ModuleData = aiModuleData;
		}
	}
}
