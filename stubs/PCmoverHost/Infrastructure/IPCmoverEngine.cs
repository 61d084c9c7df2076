// Stand-in for the PCmover application's engine interface (PCmover.Infrastructure): the migration
// that the modules read and customize. WizardModule.Engine.PcmoverEngine implements it.
using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;

namespace PCmover.Infrastructure
{
    public interface IPCmoverEngine
    {
        TransferStage TransferStage { get; }
        int CustomizeTaskHandle { get; }
        DefaultPolicy Policy { get; }
        PcmoverVersion Version { get; }

        /// <summary>The applications of the migration.</summary>
        IEnumerable<ApplicationInfo> ApplicationList { get; }
        /// <summary>The user mappings as last retrieved (RetrieveUsers).</summary>
        UserMappings Users { get; }
        /// <summary>The file filters as last retrieved (RetrieveDiskData).</summary>
        List<FileFilter> FileFilters { get; }
        /// <summary>The groups of folders of the file system that transfer.</summary>
        IList<GroupInfo> Groups { get; }

        List<ApplicationData> GetMachineApplications(int machineHandle, GetApplicationsParameters parameters);
        void ChangeApplicationInfo(ApplicationData app, bool selected, SelectedReason reason);
        void ChangeApplicationComponents(int machineHandle, ApplicationData app);
        CustomizationResultInfo ChangeUserMapping(UserMapping mapping);
        void AddFileFilter(FileFilter filter);
        void ChangeFileFilter(int index, FileFilter filter);
        void RetrieveUsers();
        void RetrieveDiskData();

        /// <summary>Runs the action; a lost connection to the engine is traced and gives false.</summary>
        bool CatchCommEx(Action action, string caller);
    }

    public class ApplicationInfo
    {
        public ApplicationInfo(ApplicationData data)
        {
            Data = data;
        }

        public ApplicationData Data { get; }
        public string AppName => Data.Name;
        public ulong Id => Data.Id;
    }

    public class PcmoverVersion
    {
        public Version CurrentVersion { get; set; }
    }

    /// <summary>An application that may not work on the new computer, with the Windows services it implements.</summary>
    public class RiskyApp
    {
        public ApplicationInfo App { get; set; }
        public IEnumerable<string> Services { get; set; }
    }
}
