/*
 * Turns the P parameter of a parsed report into event entries for a fixed set of diagnostic codes.
 * P is read as ';'-separated "name:value" items. A name is kept only if it upper-cases to one of
 * PDiagCodes, and the joined name and value must then appear in OcfCodetoCDXCode. Every event made
 * here carries the result "Pass". Any exception during the parse or the loop returns the events
 * gathered so far.
 */
namespace OCFResultAdapter.Adapters
{
    using Interfaces;
    using Serilog;
    using Serilog.Events;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// This class holds the implementation of the mapping between the HpOSCheck to CDXEvent.
    /// </summary>
    public class HpOSCAdapter : IOcfCdxAdapter
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Keys are the upper-cased name followed by the value. For example, item "p19:1" becomes
        /// "P191" and maps to "208024103".
        /// </summary>
        private Dictionary<string, string> OcfCodetoCDXCode = new Dictionary<string, string>
        {
            { "P180", "208024100" },
            { "P181", "208024101" },
            { "P190", "208024102" },
            { "P191", "208024103" },
            { "P200", "208024104" },
            { "P201", "208024105" },
            { "P210", "208024106" },
            { "P211", "208024107" },
            { "P220", "208024108" },
            { "P221", "208024109" },
        };

        /// <summary>
        /// Names are matched after ToUpper, so "p20" and "P20" both qualify.
        /// </summary>
        private HashSet<string> PDiagCodes = new HashSet<string>
        {
            "P18", "P19", "P20", "P21", "P22",
        };
        public HpOSCAdapter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds its own Serilog logger and also replaces the global Log.Logger with it.
        /// </summary>
        public HpOSCAdapter()
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXVEVO\OCFResultAdapter\Logs\HpOSCAdapter.log");
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(logPath, restrictedToMinimumLevel: LogEventLevel.Debug, rollingInterval: RollingInterval.Day,
                        fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .MinimumLevel.Debug()
                .CreateLogger();

            _logger = Log.Logger;
            _logger.Information("HpOSCAdapter created");
        }

        public IList<WinEvent135> ConverttoWinEvent(IISReport report)
        {
            IList<WinEvent135> events = new List<WinEvent135>();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            try
            {
                if (report.P != string.Empty)
                {
                    // An item without ':' makes y[1] throw, and a repeated name makes ToDictionary
                    // throw. Both land in the catch with no events. Any text after a second ':' in
                    // an item is dropped.
                    dictionary = report.P.Split(';')
                        .Select(x => x.Split(':'))
                        .ToDictionary(y => y[0], y => y[1]);
                }
                _logger.Debug("Dictionary of P values {PDictionary}", dictionary);

                foreach (var entry in dictionary)
                {
                    if (PDiagCodes.Contains(entry.Key.ToUpper()))
                    {
                        // A known name with an unlisted value, such as "P18:7", builds "P187",
                        // which has no mapping and is skipped.
                        var pCode = (entry.Key + entry.Value).ToUpper();
                        if (OcfCodetoCDXCode.ContainsKey(pCode))
                        {
                            events.Add(new WinEvent135(report, OcfCodetoCDXCode[pCode], string.Empty, "Pass", _logger));
                        }
                    }
                }
            }
            catch (Exception)
            {
                _logger.Error("Malformed P value string in IISReport: {PValue}", report.P);
                // Exceptions from the WinEvent135 constructor also land here, so entries added
                // earlier in the loop are still returned.
                return events;
            }
            _logger.Debug("Number of events created: {EventCount}", events.Count);
            events.ToList().ForEach(x =>
             {
                  _logger.Debug("CDX Return Code: {@ReturnCode}", x.ReturnCode);
             });
            return events;

        }
    }
}
