/*
 * Starts the AI module on demand and can be called again after a failure. The first call creates a
 * trace source writing PcmoverAi.log in the wizard's log folder. The same call creates
 * AiModuleData and registers it, two assistant types and the AI pane view with the container. Each
 * call then runs AiModuleData.Init, so later calls reuse the same log and data and only re-run
 * initialization. Any exception is logged and reported as false.
 */
using AiModule.AiClasses.Assistants.AppComponents;
using AiModule.AiClasses.Assistants.RiskyApps;
using AiModule.Views;
using Elretra.Tools.Helpers;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using Prism.Regions;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WizardModule;

namespace AiModule
{
    public class AiModuleModule : IAiModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        private LlTraceSource _ts;

        private AiModuleData _data;

        public AiModuleModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public async Task<bool> DeferredInitializeAsync()
        {
            var wizardParameters = _container.Resolve<IWizardParameters>();

            // The trace source is created once and reused on later calls.
            if (_ts == null)
            {
                _ts = new LlTraceSource("PCmover AI")
                {
                    EnabledSettingName = "AiLoggingEnabled",
                    PreviousLogFileSettingName = "AiPreviousLogFile"
                };

                _ts.InitLogging(Path.Combine(wizardParameters.LogFolder, "PcmoverAi.log"));
            }

            if (!await InitAi(wizardParameters))
            {
                _ts.TraceInformation($"InitAi() returned false.");
                return false;
            }

            return true;
        }

        private async Task<bool> InitAi(IWizardParameters wizardParameters)
        {
            try
            {
                CancellationToken ct = CancellationToken.None;

                // Only create and register AIModuleData if it does not already exist.
                if (_data == null)
                {
                    _ts.TraceInformation($"Creating AiModuleData instance.");
                    // Registration happens before Init, so it stays in place even when Init fails;
                    // a retry skips this block and only calls Init again.
                    _data = new AiModuleData(_ts, wizardParameters.CloudServices, _container, wizardParameters.MockAi);
                    _ts.TraceInformation($"AiModuleData initialization succeeded.");

                    ct.ThrowIfCancellationRequested();

                    _ts.TraceInformation($"Registering AiModuleData with container.");
                    _container.RegisterInstance(_data);

                    _ts.TraceInformation($"Registering AiRiskyAppsAssistant with container.");
                    // ContainerControlledLifetimeManager gives one shared instance of each
                    // assistant per container.
                    _container.RegisterType<IAiRiskyApps, AiRiskyAppsAssistant>(new ContainerControlledLifetimeManager());
                    _ts.TraceInformation($"Registering AiAppComponentsAssistant with container.");
                    _container.RegisterType<IAiAppComponents, AiAppComponentsAssistant>(new ContainerControlledLifetimeManager());

                    _ts.TraceInformation($"Registering AIPane view.");
                    // The pane is resolved through the factory only when the region asks for it.
                    _regionManager.RegisterViewWithRegion(RegionNames.AiRegion, () => _container.Resolve<AiPane>());
                }

                // Initialize AIModuleData
                _ts.TraceInformation($"Initializing AiModuleData.");
                if (!await _data.Init(ct))
                {
                    _ts.TraceError($"AiModuleData initialization failed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; any exception, including cancellation, becomes a
                // false result.
                _ts.TraceError("Exception loading AI configuration: " + ex.Message);
                return false;
            }

            _ts.TraceInformation($"InitAi succeeded.");
            return true;
        }
    }
}
