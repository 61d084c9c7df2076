// Short examples of the libraries: `Examples VERB ARGS...`.
using System;
using System.Globalization;
using System.Linq;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Edition;
using Elretra.CloudServices.Client;
using Elretra.CloudServices.Interfaces;
using Elretra.Pcmover.ScriptApi;
using Elretra.Tools.Helpers;
using PCmoverPopup;
using PCmoverPopup.Localization;

namespace Examples
{
    internal static class Program
    {
        /// <summary>
        /// Dispatches on the first argument. On an empty command line FirstOrDefault gives null,
        /// which matches no case and prints the usage line. A case with a `when` length check also
        /// falls to the usage line when too few arguments follow, so `helpers LOG` alone prints
        /// usage and returns 1. Every case that runs to its end returns 0. The only other way to
        /// get 1 is a rejected popup command line or a refused cloud login.
        /// </summary>
        private static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "helpers" when args.Length >= 3:
                    // helpers LOGFILE LINE: trace the line to the log file, then add two telemetry events
                    var ts = new LlTraceSource("Examples") { PreviousFileAction = LogFile.PreviousLogFileAction.KeepPrevious };
                    // PreviousFileAction is set in the object initializer, so it is already in
                    // place when InitLogging receives args[1], and that call comes before the
                    // first TraceInformation.
                    ts.InitLogging(args[1]);
                    ts.TraceInformation(args[2]);
                    // The TelemetryFile is created with IsEnabled = false, and the events are only
                    // shown through SaveToString below. Title and Step are set in the initializer,
                    // before either event is added.
                    var telemetry = new TelemetryData(ts, new TelemetryFile { IsEnabled = false }) { Title = "Examples", Step = "helpers" };
                    telemetry.AddEvent("Start", args[2]);
                    telemetry.AddEvent("End", args[1]);
                    Console.WriteLine($"Logged to {args[1]}");
                    Console.WriteLine(telemetry.SaveToString());
                    return 0;
                case "script" when args.Length >= 2:
                    // script LANGUAGE VALUES...: the values (true/false, null or text) as that language writes them
                    var converter = ScriptConverter.Create(new ScriptInfo(args[1]).Language);
                    // An argument becomes null only when it is exactly "null". It becomes a bool
                    // when bool.TryParse accepts it, which ignores case. Anything else stays a
                    // string. For example, `script python TRUE null 3` gives { true, null, "3" }:
                    // 3 stays text because no number parsing is tried. The (object) cast gives the
                    // conditional a common type for the bool and string branches.
                    var values = args.Skip(2).Select(a => a == "null" ? null : bool.TryParse(a, out bool b) ? b : (object)a).ToArray();
                    Console.WriteLine(string.Join(", ", converter.ArrayToScript(values)));
                    return 0;
                case "popup":
                    // popup ARGS...: the popup's command line, when its toast comes, its strings, and what its first link runs
                    var popupOptions = Options.Parse(args.Skip(1).ToArray(), Console.Out);
                    // A null result from Options.Parse ends this case with 1 before it writes
                    // anything itself.
                    if (popupOptions == null)
                        return 1;
                    // An empty language leaves the culture unchanged. Any other value must be a
                    // name that CultureInfo.GetCultureInfo accepts, otherwise it throws
                    // CultureNotFoundException.
                    if (popupOptions.language != "")
                        LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(popupOptions.language);
                    // With --quick the printed delay is fixed at 0 h 1 min, whatever hours and
                    // minutes were parsed.
                    Console.WriteLine(popupOptions.quick ? "Toast after 0 h 1 min" : $"Toast after {popupOptions.hours} h {popupOptions.minutes} min");
                    // Each of the uids "1" to "6" is translated with the "Text" key and printed on
                    // its own line, after any culture change made above.
                    foreach (var uid in new[] { "1", "2", "3", "4", "5", "6" })
                        Console.WriteLine(LanguageDictionary.Current.Translate<string>(uid, "Text"));
                    string product = "", unlockKey = "";
                    var productType = ProductTypes.ePro;
                    // All three arguments are passed by ref, starting as empty strings and ePro.
                    // The product and type printed on the next line are the values they hold after
                    // the call.
                    var program = Utilities.GetInstallLocation(ref product, ref productType, ref unlockKey);
                    // An empty install location selects the download message. Any other value
                    // prints the path together with the product and type.
                    Console.WriteLine(program != "" ? $"First link runs {program} ({product}, {productType})" : "First link downloads the installer");
                    return 0;
                case "edition":
                    // edition: the current edition's properties, then an X2P edition before and after Upgrade("Pro")
                    var x2p = new PcmEditionInfo(UpgradeableEdition.X2P, PcmoverEdition.ASVP);
                    Action<string, PcmEditionInfo> print = (label, info) =>
                        Console.WriteLine($"{label}: {info.Edition} ValidateType={info.ValidateType} ValidationPrefix={info.ValidationPrefix} UseFips={info.UseFips}");
                    print("current", PcmEditionInfo.CurrentInfo);
                    print("x2p", x2p);
                    // The label is the first argument and is evaluated before print reads info, so
                    // Upgrade("Pro") has already run on x2p. The third line therefore shows its
                    // return value next to the properties after the upgrade.
                    print("x2p after Upgrade(\"Pro\") = " + x2p.Upgrade("Pro"), x2p);
                    return 0;
                case "brand":
                    // brand: a few strings under Professional, Express, and Express with OEM Intel; then an image path
                    foreach (var (edition, oem) in new[] { (PcmoverEdition.Professional, ""), (PcmoverEdition.Express, ""), (PcmoverEdition.Express, "Intel") })
                    {
                        // Init is called again for each pair before that pair's four lookups.
                        PcmBrandUI.Resources.Init(edition, oem, "");
                        // Each line takes the form "Express oem=: ProgramName=… | Edition=… |
                        // About=… | UpgradeName=…", with the names in this array's order.
                        Console.WriteLine($"{edition} oem={oem}: " + string.Join(" | ", new[] { "ProgramName", "Edition", "About", "UpgradeName" }.Select(n => $"{n}={PcmBrandUI.Resources.GetString(n)}")));
                    }
                    // This runs after the loop, so the last Init call before it is the one for the
                    // third pair.
                    Console.WriteLine("splash.png: " + PcmBrandUI.Resources.BuildImageResourceString("splash.png"));
                    return 0;
                case "cloud" when args.Length >= 2:
                    // cloud SECRET: log in to the cloud service that App.config names, then use each of its clients
                    var cloud = new CloudServicesClient(new LlTraceSource("Examples"));
                    // .Result blocks the console thread on each asynchronous call in this case.
                    // args[1] is the secret passed to Login.
                    var token = cloud.Login("Examples", args[1], default).Result;
                    Console.WriteLine($"Login: {(token == null ? "refused" : "token " + token.GetTokenAsync().Result)}");
                    if (token == null)
                        return 1;
                    // The session token is set before UpdateUrlsAsync and before any client is
                    // taken from cloud.
                    cloud.SetSessionToken(token);
                    Console.WriteLine($"Update URLs: {cloud.UpdateUrlsAsync().Result}");
                    var ai = cloud.GetAIClient();
                    // The same edition-and-build value is reused for the config, assistant and
                    // limitations calls below.
                    var editionAndBuild = ai.MakeEditionsAndBuild("Pro", null, "1.0");
                    var config = ai.GetAiConfigAsync(editionAndBuild).Result;
                    Console.WriteLine($"AI config: state {config.State}, engine {config.AIEngine}, proxy {config.ProxyServer}, build {config.Build}, database {config.DatabaseType}");
                    var help = ai.GetAiAssistantConfigAsync("pcmoverhelp", editionAndBuild).Result;
                    Console.WriteLine($"Assistant {help.Name}: enabled {help.Enabled}, model {help.ModelName}, assistants API {help.UsesAssistantsApi}, responses API {help.UsesResponsesApi}");
                    var limits = ai.GetAiLimitationsAsync(editionAndBuild).Result;
                    Console.WriteLine($"Limits: conversational {limits.Conversational}, restricted {limits.Restricted}");
                    var risky = cloud.GetRiskyAppsClient();
                    // The report is sent before the check and the info call, so those two ask
                    // about an app this run has just reported.
                    Console.WriteLine($"Report Example App as dangerous: {risky.ReportRiskyAppsAsync(new[] { new ReportRiskyApp { AppName = "Example App", Dangerous = true } }).Result}");
                    foreach (var app in risky.CheckForRiskyAppsAsync(new[] { "Example App" }).Result)
                        Console.WriteLine($"Check {app.AppName}: dangerous {app.Dangerous}");
                    var info = risky.GetRiskyAppInfoAsync("Example App").Result;
                    Console.WriteLine($"Info {info.AppName}: {info.AppState}, reported dangerous {info.ReportedDangerousCount}, safe {info.ReportedSafeCount}");
                    Console.WriteLine($"Telemetry sent: {cloud.GetTelemetryClient().SendTelemetryAsync("{\"Event\":\"Examples\"}").Result}");
                    return 0;
                case "wifi":
                    // wifi [PORT]: host the WiFi Direct service on 127.0.0.1 and drive two devices through it
                    WiFiExample.Run(args.Length > 1 ? int.Parse(args[1]) : 8731);
                    return 0;
                default:
                    Console.WriteLine("Examples helpers LOGFILE LINE | script cscs|python VALUES... | popup [--lang XX] [--quick] [--hours N] [--minutes N] | edition | brand | cloud SECRET | wifi [PORT]");
                    return 1;
            }
        }
    }
}
