// Stand-in for the PCmover application's module contracts (PCmover.Infrastructure): the region names
// of its shell, the base of view-models that use the engine, the interfaces by which the host calls
// the AI module, and the edition data that an edition module hands to the host.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Mvvm;

namespace PCmover.Infrastructure
{
    public static class RegionNames
    {
        public const string AiRegion = "AiRegion";
        public const string AiTabRegion = "AiTabRegion";
        public const string AiAppInfoRegion = "AiAppInfoRegion";
        // The screens are named by their view types, which the AI pane compares.
        public const string AiCustomizeAndDetailsScreen = "CustomizeAndDetails";
        public const string AiPcmoverHelpScreen = "PcmoverHelp";
    }

    public abstract class BindablePcmoverEngineBase : BindableBase
    {
        protected IUnityContainer container;
        protected IEventAggregator eventAggregator;
        protected IPCmoverEngine pcmoverEngine;

        protected BindablePcmoverEngineBase(IUnityContainer container, IEventAggregator eventAggregator, IPCmoverEngine pcmoverEngine)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.pcmoverEngine = pcmoverEngine;
        }
    }

    public interface IAiModule
    {
        Task<bool> DeferredInitializeAsync();
    }

    public interface IAiAppComponents
    {
        /// <summary>Finds components among the machine's unlisted applications, adds them to their parents and reports them.</summary>
        Task AskAboutAppComponentsAsync(IPCmoverEngine pcmoverEngine, int machineHandle, CancellationToken cancellationToken = default);
    }

    public interface IAiRiskyApps
    {
        /// <summary>Asks the AI which of the risky applications are hardware specific; returns those.</summary>
        Task<IEnumerable<RiskyApp>> AskAboutRiskyAppsAsync(IEnumerable<RiskyApp> riskyApps, CancellationToken cancellationToken = default);
    }

    public interface IEditionData
    {
        PcmoverEditionId EditionId { get; }
    }

    public abstract class BaseEditionData : IEditionData
    {
        /// <summary>The host's container that the module was made with.</summary>
        protected IUnityContainer _originalContainer;

        public PcmoverEditionId EditionId { get; protected set; } = new PcmoverEditionId(PcmoverEdition.PCMOVER);
    }
}
