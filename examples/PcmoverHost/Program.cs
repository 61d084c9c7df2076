// Plays the PCmover host's part for the AI module: builds the container as the host does, starts the
// edition and AI modules, then hands each typed line to the view-model or assistant a PCmover screen would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AiModule;
using AiModule.ViewModels;
using EditionModule.Default;
using Elretra.CloudServices.Client;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Events;
using Prism.Regions;
using WizardModule;
using WizardModule.Engine;

/// <summary>
/// Main takes the first argument not starting with -- as the migration file, so --mock may come
/// before or after it. It exits with 2 when no file is given, 1 when the AI module does not start,
/// and 0 once standard input ends.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        bool mock = args.Contains("--mock");
        string migrationFile = args.FirstOrDefault(a => !a.StartsWith("--"));
        if (migrationFile == null)
        {
            Console.Error.WriteLine("usage: PcmoverHostExample.exe [--mock] MIGRATION.json   (then lines: help Q | appinfo APP REASON | ask Q | apply | remove N | reset | components | risky)");
            return 2;
        }

        // The instances registered below sit in the one container that the edition and AI modules
        // are given, and every view-model is later resolved from it.
        var engine = new PcmoverEngine(migrationFile);
        var container = new UnityContainer();
        var eventAggregator = new EventAggregator();
        var logFolder = Path.Combine(Path.GetTempPath(), "PcmoverHostExample");
        Directory.CreateDirectory(logFolder);
        var cloud = new CloudServicesClient(new LlTraceSource("Cloud"));
        // With --mock the cloud URLs are never fetched. Otherwise .Result blocks until the fetch
        // ends, and a failed fetch is only reported while start-up goes on.
        if (!mock && !cloud.UpdateUrlsAsync().Result)
            Console.WriteLine("The cloud service did not answer; see the README to start stubs/CloudApi.");

        container.RegisterInstance<IPCmoverEngine>(engine);
        container.RegisterInstance<IEventAggregator>(eventAggregator);
        container.RegisterInstance<IRegionManager>(new RegionManager(container));
        container.RegisterInstance<IMigrationDefinition>(new MigrationDefinition { IsAiEnabled = true });
        container.RegisterInstance(new PcmoverTelemetry());
        container.RegisterInstance<IWizardParameters>(new WizardParameters { LogFolder = logFolder, MockAi = mock, CloudServices = cloud });

        var edition = new DefaultEditionModule(container);
        edition.DeferredInitialize(container);
        edition.InitData(engine.Policy);
        Console.WriteLine($"Edition: {edition.Data.EditionId.Edition}");
        var aiModule = new AiModuleModule(container, container.Resolve<IRegionManager>());
        // .Result blocks the main thread until the asynchronous start ends. A false result ends
        // the program before any line is read, and the message points at the log in the folder
        // made above.
        bool started = aiModule.DeferredInitializeAsync().Result;
        if (!started)
        {
            Console.WriteLine($"AI module did not start; see {Path.Combine(logFolder, "PcmoverAi.log")}.");
            return 1;
        }
        var data = container.Resolve<AiModuleData>();
        // Only enabled assistants are listed, and a missing model name shows as no model.
        Console.WriteLine($"AI module started: state {data.AIConfig.State}, proxy {data.AIConfig.ProxyServer}, query limits {data.SessionConversationLimit.Max}/{data.SessionRestrictedLimit.Max}, " +
            "assistants " + string.Join(", ", data.Assistants.Where(a => a.AssistantConfig.Enabled).Select(a => $"{a.AssistantName} ({a.AssistantConfig.ModelName ?? "no model"})")) + ".");

        var host = new Host(container, engine, eventAggregator);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0)
                continue;
            Console.WriteLine("> " + line);
            // Each line is bracketed by two snapshots. Lines present only before print as "was"
            // and lines present only after print as "now", so a toggled application shows as a
            // pair such as selected=True then selected=False. A line that throws still gets this
            // diff, showing what changed before the failure.
            var before = Snapshot(engine);
            try
            {
                host.Run(line);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
            // Except is a set difference, so identical snapshot lines collapse. Only items whose
            // text changed, appeared or vanished are printed.
            foreach (var change in before.Except(Snapshot(engine)))
                Console.WriteLine("  engine was: " + change);
            foreach (var change in Snapshot(engine).Except(before))
                Console.WriteLine("  engine now: " + change);
        }
        return 0;
    }

    /// <summary>What the AI may change in the engine, one line per item.</summary>
    static List<string> Snapshot(PcmoverEngine engine)
    {
        // A null component list prints as [], so null and empty look the same in the diff.
        var lines = engine.ApplicationList.Select(a => $"application \"{a.AppName}\" selected={a.Data.Selected} components=[{string.Join(",", a.Data.ComponentIds ?? new ulong[0])}]").ToList();
        // Users and disk data are fetched again on every snapshot before Users and FileFilters are
        // read. A user with no new account prints as (not transferred).
        engine.RetrieveUsers();
        lines.AddRange(engine.Users.Mappings.Select(m => $"user {m.Old.AccountName} -> {m.New?.AccountName ?? "(not transferred)"} create={m.Create}"));
        engine.RetrieveDiskData();
        lines.AddRange(engine.FileFilters.Select(f => $"file filter \"{f.filter}\" type \"{f.perceivedType}\" transfer={f.transfer}"));
        return lines;
    }
}

/// <summary>The screens of the host, reduced to the calls they make.</summary>
class Host
{
    private readonly IUnityContainer _container;
    private readonly PcmoverEngine _engine;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Both view-models are made on first use and kept for the whole session, so the conversation
    /// history and pending changes carry over from line to line.
    /// </summary>
    private PcmoverHelpViewModel _help;
    private CustomizeAndDetailsViewModel _details;

    public Host(IUnityContainer container, PcmoverEngine engine, IEventAggregator eventAggregator)
    {
        _container = container;
        _engine = engine;
        _eventAggregator = eventAggregator;
    }

    public void Run(string line)
    {
        // The verb is the text before the first space, and the rest is trimmed: "remove  2" gives
        // verb remove and rest 2. A line without a space gives an empty rest.
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        switch (verb)
        {
            case "help":
                Help(rest);
                break;
            case "appinfo":
                AppInfo(rest);
                break;
            case "ask":
                Ask(rest);
                break;
            case "apply":
                // As on the screen, Apply is offered only while changes are pending.
                if (!(Details.PendingCustomizations.CustomizationItems?.Count > 0))
                    throw new ArgumentException("no pending changes to apply");
                // After applying, the applied text is printed, then the remaining pending list and
                // the migration definition's two flags through PrintPending.
                Details.ApplyCustomizations.Execute();
                Console.WriteLine("Applied:\n" + Details.AppliedCustomizations);
                PrintPending();
                break;
            case "remove":
                var items = Details.PendingCustomizations.CustomizationItems;
                // Numbers are 1-based as PrintPending shows them, so remove 2 with three pending
                // items removes items[1]. A non-number, zero, a number past the count or a null
                // list throws, which Main prints as an error.
                if (!int.TryParse(rest, out int n) || items == null || n < 1 || n > items.Count)
                    throw new ArgumentException($"remove takes the number of a pending change (1 to {items?.Count ?? 0})");
                Details.RemoveItem.Execute(items[n - 1]);
                PrintPending();
                break;
            case "reset":
                Details.Reset.Execute();
                // Reset's reply is read from the last conversation entry, as the replies of the
                // two Ask paths are.
                Console.WriteLine(Details.ConversationData.Last().Response);
                break;
            case "components":
                // Wait blocks until the task ends. Nothing is printed here, so any change shows
                // only in the engine diff that Main prints.
                _container.Resolve<IAiAppComponents>().AskAboutAppComponentsAsync(_engine, _engine.MachineHandle).Wait();
                break;
            case "risky":
                // Every application not marked Safe is sent, each with an empty service list. The
                // names printed after are the ones the call returns.
                var risky = _engine.ApplicationList.Where(a => a.Data.Safety != TransferSafety.Safe)
                    .Select(a => new RiskyApp { App = a, Services = new string[0] }).ToList();
                Console.WriteLine("Asking about: " + string.Join(", ", risky.Select(r => r.App.AppName)));
                var hardware = _container.Resolve<IAiRiskyApps>().AskAboutRiskyAppsAsync(risky).Result;
                Console.WriteLine("Hardware specific: " + string.Join(", ", hardware.Select(r => r.App.AppName)));
                break;
            default:
                throw new ArgumentException("unknown verb " + verb);
        }
    }

    private void Help(string question)
    {
        // The telemetry title is set only on the first help line, just before the help view-model
        // is resolved.
        if (_help == null)
        {
            _container.Resolve<PcmoverTelemetry>().Data.Title = "PCmover Help";
            _help = _container.Resolve<PcmoverHelpViewModel>();
        }
        _help.Question = question;
        // A refused question is not sent, and only the query limit is printed.
        if (!_help.Ask.CanExecute())
        {
            Console.WriteLine($"Ask refused {_help.QueryLimit}");
            return;
        }
        _help.Ask.Execute();
        // The answer is read only after IsBusy turns false, or after Wait gives up about two
        // minutes later.
        Wait(() => _help.IsBusy);
        Console.WriteLine($"{_help.ConversationData.Last().Response} {_help.QueryLimit}");
    }

    private void AppInfo(string rest)
    {
        // Of all applications whose name starts the text (ignoring case), the longest wins. With
        // Office and Office Tools in the migration, "Office Tools is slow" picks Office Tools and
        // leaves the reason "is slow". No match throws.
        var app = _engine.ApplicationList.Where(a => rest.StartsWith(a.AppName, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(a => a.AppName.Length).FirstOrDefault()
            ?? throw new ArgumentException("appinfo takes an application name of the migration, then the reason");
        var viewModel = _container.Resolve<AppInfoViewModel>();
        // A screen change is imitated: the request event is published, then OnNavigatedTo gets a
        // context with no navigation service whose AppInfo and Reason parameters hold the
        // application and the reason.
        var context = new NavigationContext(null, new Uri("AppInfo", UriKind.Relative));
        context.Parameters.Add("AppInfo", app);
        context.Parameters.Add("Reason", rest.Substring(app.AppName.Length).Trim());
        _eventAggregator.GetEvent<AiRequestApplicationInfo>().Publish(app);
        viewModel.OnNavigatedTo(context);
        Wait(() => viewModel.IsBusy);
        Console.WriteLine("Question: " + viewModel.Question);
        Console.WriteLine(viewModel.AiResponse);
    }

    private CustomizeAndDetailsViewModel Details
    {
        get
        {
            // The view-model is made on the first read only, so the update event below is
            // published once per session.
            if (_details == null)
            {
                _details = _container.Resolve<CustomizeAndDetailsViewModel>();
                // The host tells the screen that the migration may be customized now.
                _eventAggregator.GetEvent<AiRequestUpdateTransferDetailsData>().Publish(true);
            }
            return _details;
        }
    }

    private void Ask(string question)
    {
        // This shares the details view-model with apply, remove and reset, so the pending list
        // printed at the end is the one those verbs work on.
        Details.Question = question;
        if (!Details.Ask.CanExecute())
        {
            Console.WriteLine($"Ask refused {Details.QueryLimit}");
            return;
        }
        Details.Ask.Execute();
        Wait(() => Details.IsBusy);
        Console.WriteLine($"{Details.ConversationData.Last().Response} {Details.QueryLimit}");
        PrintPending();
    }

    private void PrintPending()
    {
        var items = Details.PendingCustomizations.CustomizationItems;
        // A null list prints no items, and the definition's two flags are printed after it either
        // way.
        for (int i = 0; i < (items?.Count ?? 0); i++)
            Console.WriteLine($"  pending {i + 1}: {items[i]}");
        var definition = _container.Resolve<IMigrationDefinition>();
        Console.WriteLine($"  AiCustomizationsPending={definition.AiCustomizationsPending} DirtyCustomizationItems={definition.DirtyCustomizationItems}");
    }

    private static void Wait(Func<bool> busy)
    {
        // Polls every 20 ms for at most 6000 rounds, about two minutes, then returns without error
        // whether or not the work has ended.
        for (int i = 0; busy() && i < 6000; i++)
            Thread.Sleep(20);
    }
}
