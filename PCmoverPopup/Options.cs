/*
 * Declares the popup's command-line flags for the CommandLine parser: a forced language, a quick
 * first timeout, the hours and minutes to wait, and --add or --remove for the logon entry. Parse
 * returns the filled instance, and GetUsage supplies the help text written when parsing fails.
 */
using System.IO;
using System.Text;
using CommandLine;
using CommandLine.Text;

namespace PCmoverPopup
{
    class Options
    {
        [Option("lang", Default = "", HelpText = "Forced Language.")]
        public string language { get; set; }

        [Option("quick", Default = false, HelpText = "quick timeout.")]
        public bool quick { get; set; }

        /// <summary>
        /// With minutes defaulting to 0, a start with no wait flags waits one hour.
        /// </summary>
        [Option("hours", Default = 1, HelpText = "Hours to wait")]
        public int hours { get; set; }

        [Option("minutes", Default = 0, HelpText = "minutes to wait")]
        public int minutes { get; set; }

        [Option("add", Default = false, HelpText = "run elevated and install reg key")]
        public bool add { get; set; }

        [Option("remove", Default = false, HelpText = "run elevated aand remove reg key")]
        public bool remove { get; set; }

        // The options of the command line, or null (after GetUsage is written to error) for a bad one.
        public static Options Parse(string[] args, TextWriter error)
        {
            Options options = null;
            using (var parser = new Parser())
                parser.ParseArguments<Options>(args).WithParsed(o => options = o).WithNotParsed(e => error.Write(new Options().GetUsage()));
            return options;
        }

        /// <summary>
        /// This text is written by hand, so it does not follow changes to the Option attributes
        /// above.
        /// </summary>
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
