// Stand-in for the PCmover engine (WizardModule.Engine): one migration kept in memory, read from a
// JSON file that the running program names (SampleMigration.json beside this stand-in shows the form).
// Like the engine behind its connection, it hands out copies of users and file filters, which the
// Retrieve calls refresh, and changes its own data only through its Change and Add calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PCmover.Infrastructure;

namespace WizardModule.Engine
{
    /// <summary>The content of a migration file.</summary>
    public class MigrationData
    {
        /// <summary>The handle of the old computer, whose applications these are.</summary>
        public int MachineHandle { get; set; }
        public int CustomizeTaskHandle { get; set; }
        public TransferStage TransferStage { get; set; }
        public PcmoverVersion Version { get; set; } = new PcmoverVersion();
        public DefaultPolicy Policy { get; set; } = new DefaultPolicy();
        public List<ApplicationData> Applications { get; set; } = new List<ApplicationData>();
        public UserMappings Users { get; set; } = new UserMappings();
        public List<FileFilter> FileFilters { get; set; } = new List<FileFilter>();
        public List<GroupInfo> Groups { get; set; } = new List<GroupInfo>();
    }

    public class PcmoverEngine : IPCmoverEngine
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new VersionConverter() },
        };

        private readonly MigrationData _migration;
        private readonly List<ApplicationInfo> _applicationList;

        public PcmoverEngine(string migrationFile)
        {
            _migration = JsonConvert.DeserializeObject<MigrationData>(File.ReadAllText(migrationFile), JsonSettings);
            _applicationList = _migration.Applications.Select(a => new ApplicationInfo(a)).ToList();
            foreach (var folder in _migration.Groups.SelectMany(g => g.Folders))
                folder.SetPaths();
            RetrieveUsers();
            RetrieveDiskData();
        }

        public int MachineHandle => _migration.MachineHandle;
        public TransferStage TransferStage => _migration.TransferStage;
        public int CustomizeTaskHandle => _migration.CustomizeTaskHandle;
        public DefaultPolicy Policy => _migration.Policy;
        public PcmoverVersion Version => _migration.Version;
        public IEnumerable<ApplicationInfo> ApplicationList => _applicationList;
        public UserMappings Users { get; private set; }
        public List<FileFilter> FileFilters { get; private set; }
        public IList<GroupInfo> Groups => _migration.Groups;

        public List<ApplicationData> GetMachineApplications(int machineHandle, GetApplicationsParameters parameters)
        {
            return machineHandle == MachineHandle ? Copy(_migration.Applications) : null;
        }

        public void ChangeApplicationInfo(ApplicationData app, bool selected, SelectedReason reason)
        {
            FindApplication(app.Id).Selected = selected;
        }

        public void ChangeApplicationComponents(int machineHandle, ApplicationData app)
        {
            if (machineHandle != MachineHandle)
                throw new ArgumentException($"No machine {machineHandle}", nameof(machineHandle));
            FindApplication(app.Id).ComponentIds = app.ComponentIds?.ToList();
        }

        public CustomizationResultInfo ChangeUserMapping(UserMapping mapping)
        {
            var users = _migration.Users;
            var current = users.Mappings.FirstOrDefault(m => SameAccount(m.Old, mapping.Old));
            if (current == null)
                return Failed($"{mapping.Old?.AccountName} is not a user of the old computer.");

            var other = mapping.New == null ? null : users.Mappings.FirstOrDefault(m => m != current && SameAccount(m.New, mapping.New));
            if (other != null)
                return Failed($"{mapping.New.AccountName} is already the new user of {other.Old.AccountName}.");

            // An existing user of the new computer that is left goes back to the unused ones; one that is taken leaves them.
            if (current.New != null && !current.Create && !SameAccount(current.New, mapping.New))
                users.UnusedOnNew.Add(current.New);
            if (mapping.New != null && !mapping.Create)
                users.UnusedOnNew.RemoveAll(u => SameAccount(u, mapping.New));

            current.New = mapping.New == null ? null : Copy(mapping.New);
            current.Create = mapping.New != null && mapping.Create;
            RetrieveUsers();
            return new CustomizationResultInfo { Result = CustomizationResult.Success };
        }

        public void AddFileFilter(FileFilter filter)
        {
            _migration.FileFilters.Add(Copy(filter));
            RetrieveDiskData();
        }

        public void ChangeFileFilter(int index, FileFilter filter)
        {
            _migration.FileFilters[index] = Copy(filter);
            RetrieveDiskData();
        }

        public void RetrieveUsers()
        {
            Users = Copy(_migration.Users);
        }

        public void RetrieveDiskData()
        {
            FileFilters = Copy(_migration.FileFilters);
        }

        public bool CatchCommEx(Action action, string caller)
        {
            try
            {
                action();
                return true;
            }
            catch (CommunicationException ex)
            {
                System.Diagnostics.Trace.TraceError($"{caller}: lost the engine: {ex.Message}");
                return false;
            }
        }

        private ApplicationData FindApplication(ulong id)
        {
            return _migration.Applications.FirstOrDefault(a => a.Id == id) ?? throw new ArgumentException($"No application {id}");
        }

        private static bool SameAccount(UserDetail a, UserDetail b)
        {
            return a != null && b != null && string.Equals(a.AccountName, b.AccountName, StringComparison.OrdinalIgnoreCase);
        }

        private CustomizationResultInfo Failed(string message)
        {
            RetrieveUsers();
            return new CustomizationResultInfo { Result = CustomizationResult.Failed, Message = message };
        }

        private static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, JsonSettings), JsonSettings);
        }
    }
}
