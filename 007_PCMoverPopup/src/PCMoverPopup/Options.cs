using System.Text;
using CommandLine;
using CommandLine.Text;

namespace PCmoverPopup
{
    class Options
    {
        [Option("lang", DefaultValue = "", HelpText = "Forced Language.")]
        public string language { get; set; }

        [Option("quick", DefaultValue = false, HelpText = "quick timeout.")]
        public bool quick { get; set; }

        [Option("hours", DefaultValue = 1, HelpText = "Hours to wait")]
        public int hours { get; set; }

        [Option("minutes", DefaultValue = 0, HelpText = "minutes to wait")]
        public int minutes { get; set; }

        [Option("add", DefaultValue = false, HelpText = "run elevated and install reg key")]
        public bool add { get; set; }

        [Option("remove", DefaultValue = false, HelpText = "run elevated aand remove reg key")]
        public bool remove { get; set; }

        [HelpOption]
        public string GetUsage()
        {
            var usage = new StringBuilder();
            usage.AppendLine("Toast PopUp");
            usage.AppendLine("--lang={2 letter language} -forces language");
            usage.AppendLine("--quick  -changes initial popup to 1 minute");
            usage.AppendLine("--hours  -hours to wait before popup");
            usage.AppendLine("--minutes  -minutes to wait before popup");
            usage.AppendLine("--add  -run elevated and install reg key");
            usage.AppendLine("--remove  -run elevated and remove reg key");
            return usage.ToString();
        }
    }
}
