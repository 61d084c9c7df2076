/*
 * Collects one session's telemetry (start time, OS, app, user details and timestamped events) and
 * saves it as JSON to the file named by a LogFile. AddEvent stamps each event with the current
 * Title and Step and then saves the whole object unless AutoSave is None; any other setting saves
 * at once. Members marked XmlIgnore and JsonIgnore hold runtime state and are kept out of the
 * output.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Elretra.Tools.Helpers
{
    public class TelemetryData
    {
        public DateTime StartTime { get; set; }
        public OS OSData { get; set; }
        public App AppData { get; set; }
        public User UserData { get; set; }
        public List<Event> EventData { get; set; }


        [XmlIgnore] [JsonIgnore]
        public AutoSaveBehavior AutoSave { get; set; } = AutoSaveBehavior.EveryChange;
        [XmlIgnore][JsonIgnore]
        public TimeSpan DeferredAutoSave { get; set; }

        [XmlIgnore] [JsonIgnore] public LogFile TelemetryFile { get; }


        [XmlIgnore] [JsonIgnore] public string Title { get; set; }

        [XmlIgnore] [JsonIgnore] public string Step { get; set; }

        [XmlIgnore] [JsonIgnore] public LlTraceSource Ts { get; }

        /// <summary>
        /// Leaves Ts and TelemetryFile null, so Save returns without writing.
        /// </summary>
        public TelemetryData()
        {
            StartTime = DateTime.Now;
            EventData = new List<Event>();
        }

        public TelemetryData(LlTraceSource ts, LogFile telemetryFile) : this()
        {
            Ts = ts;
            TelemetryFile = telemetryFile;
        }


        public void AddEvent(string eventType, string data)
        {
            // Title and Step are copied when the event is recorded, so changing them later leaves
            // earlier events as they were.
            var e = new Event {Time = DateTime.Now, EventType = eventType, Data = data, Title = Title, Step = Step};
            EventData.Add(e);

            if (AutoSave == AutoSaveBehavior.None)
                return;

            Save();
        }

        public void Save()
        {

            // With no file, or with telemetry disabled, events stay in memory only.
            if (TelemetryFile == null || !TelemetryFile.IsEnabled)
                return;

            try
            {
                // Locking the LogFile instance stops concurrent saves through the same file from
                // interleaving their writes.
                lock (TelemetryFile)
                {
                    var s = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented, _jsonSettings);
                    // WriteAllText overwrites the file, so it always holds one complete snapshot
                    // rather than a growing log.
                    File.WriteAllText(TelemetryFile.LogFileName, s);
                }
            }
            catch (Exception ex)
            {
                // Failures are traced, not thrown, so AddEvent does not fail because of the disk.
                Ts.TraceException(ex, "Save");
            }

        }

        public string SaveToString()
        {
            try
            {
                // Compact single-line JSON; returns null if serialisation fails.
                return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, _jsonSettings);
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, "SaveToString");
            }

            return null;
        }

        public enum AutoSaveBehavior
        {
            None,
            EveryChange,
            Deferred
        }

        /// <summary>
        /// Null properties are omitted, so an OS with no InstallDate writes no InstallDate key.
        /// </summary>
        private static JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
            {NullValueHandling = NullValueHandling.Ignore};

        public class Event
        {
            /// <summary>
            /// XmlAttribute affects only XML serialisation; the JSON output ignores it.
            /// </summary>
            [XmlAttribute]
            public DateTime Time { get; set; }

            [XmlAttribute]
            public string EventType { get; set; }

            [XmlAttribute]
            public string Data { get; set; }

            [XmlAttribute]
            public string Title { get; set; }

            [XmlAttribute]
            public string Step { get; set; }
        }

        public class OS
        {
            public string Version { get; set; }
            public DateTime? InstallDate { get; set; }
            public string Language { get; set; }
        }

        public class App
        {
            public string Edition { get; set; }
            public string Version { get; set; }
            public string Oem { get; set; }
        }

        public class User
        {
            public string Location { get; set; }
        }
    }
}
