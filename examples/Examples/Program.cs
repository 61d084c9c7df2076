// Short examples of the libraries: `Examples VERB ARGS...`.
using System;
using System.Linq;
using Elretra.Pcmover.ScriptApi;
using Elretra.Tools.Helpers;

namespace Examples
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "helpers" when args.Length >= 3:
                    // helpers LOGFILE LINE: trace the line to the log file, then add two telemetry events
                    var ts = new LlTraceSource("Examples") { PreviousFileAction = LogFile.PreviousLogFileAction.KeepPrevious };
                    ts.InitLogging(args[1]);
                    ts.TraceInformation(args[2]);
                    var telemetry = new TelemetryData(ts, new TelemetryFile { IsEnabled = false }) { Title = "Examples", Step = "helpers" };
                    telemetry.AddEvent("Start", args[2]);
                    telemetry.AddEvent("End", args[1]);
                    Console.WriteLine($"Logged to {ts.LogFileName}");
                    Console.WriteLine(telemetry.SaveToString());
                    return 0;
                case "script" when args.Length >= 2:
                    // script LANGUAGE VALUES...: the values (true/false, null or text) as that language writes them
                    var converter = ScriptConverter.Create(new ScriptInfo(args[1]).Language);
                    var values = args.Skip(2).Select(a => a == "null" ? null : bool.TryParse(a, out bool b) ? b : (object)a).ToArray();
                    Console.WriteLine(string.Join(", ", converter.ArrayToScript(values)));
                    return 0;
                case "wifi":
                    // wifi [PORT]: host the WiFi Direct service on 127.0.0.1 and drive two devices through it
                    WiFiExample.Run(args.Length > 1 ? int.Parse(args[1]) : 8731);
                    return 0;
                default:
                    Console.WriteLine("Examples helpers LOGFILE LINE | script cscs|python VALUES... | wifi [PORT]");
                    return 1;
            }
        }
    }
}
