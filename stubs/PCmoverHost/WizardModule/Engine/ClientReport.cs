// Stand-in for the PCmover wizard's client reports (WizardModule.Engine, .Engine.ClientReports): a
// report of the applications, the user profiles or a summary of the migration, written as plain XML
// text into the settings' ReportOutput.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Elretra.Pcmover.Contracts;
using PCmover.Infrastructure;

namespace WizardModule.Engine
{
    public enum ReportDetail
    {
        Detail,
    }

    public enum ReportFormat
    {
        ReportStringXml,
    }

    public class ReportData
    {
        public ReportType Type { get; set; }
        public ReportFormat Format { get; set; }
    }

    public class ClientReportSettings
    {
        public ReportDetail Detail { get; set; }
        /// <summary>The report goes to ReportOutput (the only output here).</summary>
        public bool OutputToString { get; set; }
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
        public TransferStage Stage { get; set; }
        public string ReportOutput { get; set; }
    }

    public class ClientReportParameters
    {
        public ClientReportParameters(ClientReportSettings settings, IPCmoverEngine engine, int taskHandle)
        {
            Settings = settings;
            Engine = engine;
            TaskHandle = taskHandle;
        }

        public ClientReportSettings Settings { get; }
        public IPCmoverEngine Engine { get; }
        public int TaskHandle { get; }
        public UserMappings UserMappings { get; set; }
        public IEnumerable<ApplicationData> Applications { get; set; }
        public ReportData ReportData { get; set; }
    }
}

namespace WizardModule.Engine.ClientReports
{
    public class ClientReport
    {
        private ClientReport(ClientReportParameters parameters)
        {
            Parameters = parameters;
        }

        public ClientReportParameters Parameters { get; }

        public static ClientReport CreateReport(ClientReportParameters parameters, ReportFormat format)
        {
            return format == ReportFormat.ReportStringXml ? new ClientReport(parameters) : null;
        }

        /// <summary>Writes the report that the parameters' ReportData names; false when it has no output.</summary>
        public bool GenerateReport()
        {
            var p = Parameters;
            if (!p.Settings.OutputToString)
                return false;

            XElement report;
            switch (p.ReportData.Type)
            {
                case ReportType.Applications:
                    report = new XElement("Applications", p.Applications.Select(ToXml));
                    break;
                case ReportType.UserProfiles:
                    report = new XElement("UserProfiles",
                        p.UserMappings.Mappings.Select(m => new XElement("User",
                            Attributes(("Old", m.Old?.AccountName), ("FullName", m.Old?.FullName), ("Email", m.Old?.Email),
                                       ("New", m.New?.AccountName), ("Create", m.New == null ? null : Text(m.Create)), ("Transfer", Text(m.New != null))))),
                        p.UserMappings.UnusedOnNew.Select(u => new XElement("UnusedOnNew", Attributes(("Account", u.AccountName), ("FullName", u.FullName)))));
                    break;
                default:
                    report = Summary();
                    break;
            }

            report.SetAttributeValue("Stage", p.Settings.Stage);
            report.SetAttributeValue("Task", p.TaskHandle);
            p.Settings.ReportOutput = report.ToString();
            return true;
        }

        private XElement Summary()
        {
            var p = Parameters;
            var culture = p.Settings.Culture;
            var apps = p.Applications.ToList();
            return new XElement("Summary",
                new XElement("Applications", Attributes(("Count", Text(apps.Count)), ("Selected", Text(apps.Count(a => a.Selected))))),
                new XElement("Users", Attributes(("Count", Text(p.UserMappings.Mappings.Count)), ("Transfer", Text(p.UserMappings.Mappings.Count(m => m.New != null))))),
                new XElement("FileFilters", p.Engine.FileFilters.Select(f => new XElement("Filter",
                    Attributes(("Name", f.filter), ("Folder", f.folder), ("PerceivedType", f.perceivedType), ("Transfer", Text(f.transfer)))))),
                new XElement("Files", p.Engine.Groups.Select(g => new XElement("Group",
                    Attributes(("Name", g.Name), ("Folders", string.Join(";", g.Folders.Select(f => f.FullPath))),
                               ("Files", g.FileCount.ToString("N0", culture)), ("Bytes", g.Size.ToString("N0", culture)))))));
        }

        private static XElement ToXml(ApplicationData a)
        {
            return new XElement("Application", Attributes(("Name", a.Name), ("Publisher", a.Publisher), ("User", a.User), ("Type", a.AppType.ToString()),
                ("Safety", a.Safety.ToString()), ("Selected", Text(a.Selected))));
        }

        /// <summary>The attributes that have a value.</summary>
        private static IEnumerable<XAttribute> Attributes(params (string Name, string Value)[] values)
        {
            return values.Where(v => !string.IsNullOrEmpty(v.Value)).Select(v => new XAttribute(v.Name, v.Value));
        }

        private static string Text(object value) => value.ToString().ToLowerInvariant();
    }
}
