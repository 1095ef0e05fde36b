/*
 * Converts an IISReport's D and P fields into WinEvent135 events that carry mapped codes. D holds
 * semicolon-separated key:value pairs, and each pair becomes a Fail event. A 12-character value
 * selects the P entry whose text starts with it and reports that text as a GUID under code 999,
 * while any other value is read as a hex number and looked up in the table. The shared _code field
 * carries each chosen number into GetCdxReturnCode, so it is set immediately before every call. A
 * report with an empty D gives at most one Pass event.
 */
using OCFResultAdapter.Interfaces;

using Serilog;
using Serilog.Events;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OCFResultAdapter.Adapters
{
    public class HpNCAdapter : IOcfCdxAdapter
    {
        private ILogger _logger;
        /// <summary>
        /// With daily rolling, Serilog adds the period to the name before the extension, so the
        /// dash separates the base name from it.
        /// </summary>
        private readonly string logpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO", "OCFResultAdapter", "Logs", "HpNCAdapter-.log");
        private int _code;
        private const string WNDF_GUID_NOT_MAPPED_CODE = "012999";

        /// <summary>
        /// Keys are decimal, but D values are parsed as hex before lookup: D value "64" becomes 100
        /// and maps to "708012100", while "100" becomes 256, which has no entry.
        /// </summary>
        private Dictionary<int, string> OcfCodetoCDXCode = new()
        {
            { 100, "708012100" },
            { 101, "708012101" },
            { 102, "808012102" },
            { 103, "808012103" },
            { 104, "808012104" },
            { 105, "708012105" },
            { 106, "808012106" },
            { 107, "708012107" },
            { 108, "708012108" },
            { 109, "808012109" },
            { 110, "808012110" },
            { 111, "808012111" },
            { 112, "708012112" },
            { 200, "808012113" },
            { 201, "708012114" },
            { 202, "808012115" },
            { 203, "808012116" },
            { 204, "808012117" },
            { 205, "808012118" },
            { 206, "808012119" },
            { 207, "708012120" },
            { 208, "808012121" },
            { 209, "808012122" },
            { 210, "808012123" },
            { 300, "808012124" },
            { 301, "808012125" },
            { 302, "808012126" },
            { 303, "808012127" },
            { 304, "708012128" },
            { 305, "808012129" },
            { 306, "808012130" },
            { 308, "808012131" },
            { 309, "808012132" },
            { 310, "808012133" },
            { 311, "808012134" },
            { 312, "808012135" },
            { 313, "808012136" },
            { 314, "808012137" },
            { 315, "808012138" },
            { 316, "808012139" },
            { 317, "808012140" },
            { 318, "808012141" },
            { 319, "808012142" },
            { 401, "808012143" },
            { 402, "808012144" },
            { 403, "808012145" },
            { 404, "708012146" },
            { 405, "708012147" },
            { 406, "708012148" },
            { 500, "708012149" },
            { 501, "708012150" },
            { 502, "708012151" },
            { 503, "708012152" },
            { 504, "708012153" },
            { 505, "708012154" },
            { 506, "808012155" },
            { 507, "808012156" },
            { 508, "808012157" },
            { 509, "808012158" },
            { 600, "708012159" },
            { 601, "808012160" },
            { 602, "808012161" },
            { 603, "808012162" },
            { 604, "012163" },
            { 605, "808012164" },
            { 606, "808012165" },
            { 607, "808012166" },
            { 608, "708012167" },
            { 609, "808012168" },
            { 610, "708012169" },
            { 611, "708012170" },
            { 612, "708012171" },
            { 613, "808012172" },
            { 614, "808012173" },
            { 615, "808012174" },
            { 616, "808012175" },
            { 617, "808012176" },
            { 618, "808012177" },
            { 619, "708012178" },
            { 620, "808012179" },
            { 621, "808012180" },
            { 622, "808012181" },
            { 623, "808012182" },
            { 624, "808012183" },
            { 625, "808012184" },
            { 626, "708012185" },
            { 627, "708012186" },
            { 628, "808012187" },
            { 629, "808012188" },
            { 630, "808012189" },
            { 631, "808012190" },

            { 900, "808012191" },
            { 901, "012192" },
            { 902, "012193" },
            { 903, "012194" },
            { 904, "012195" },
            { 905, "012196" },
            { 906, "012197" },
            { 907, "012198" },
            { 908, "012199" },
            { 909, "012200" },
            { 910, "012201" },
            { 911, "012202" },
            { 912, "012203" },
            { 913, "012204" },
            { 914, "012205" },
            { 915, "012206" },
            { 916, "012207" },
            { 917, "012208" },
            { 918, "012209" },
            { 919, "808012210" },
            { 920, "012211" },
            { 921, "012212" },
            { 922, "012213" },
            { 923, "012214" },
            { 924, "012215" },
            { 925, "012216" },
            { 926, "012217" },
            { 927, "012218" },
            { 928, "012219" },
            { 929, "012220" },
            { 930, "012221" },
            { 931, "012222" },
            { 932, "012223" },
            { 933, "012224" },
            { 934, "808012225" },
            { 935, "012226" },
            { 936, "012227" },
            { 937, "012228" },
            { 938, "808012229" },
            { 939, "708012230" },
            { 941, "708012231" },
            { 942, "808012232" },
            { 943, "708012233" },
            { 944, "808012234" },
            { 945, "808012235" },
            { 946, "708012236" },
            { 947, "708012237" },
            { 948, "708012238" },
            { 949, "708012239" },
            { 950, "708012240" },
            { 951, "808012241" },
            { 952, "808012242" },
            { 953, "708012243" },
            { 954, "708012244" },
            { 955, "012245" },
            { 956, "012246" },
            { 957, "012247" },
            { 958, "012248" },
            { 959, "012249" },
            { 960, "012250" },
            { 961, "012251" },
            { 963, "808012253" },
            { 964, "708012254" },
            { 965, "708012255" },
            { 966, "708012256" },
            { 967, "708012257" },
            { 968, "708012258" },
            { 969, "708012259" },
            { 970, "808012260" },
            { 971, "708012261" },
            { 972, "708012262" },
            { 973, "808012263" },
            { 998, "208012998" },
            { 999, "708012999" }
        };

        public HpNCAdapter(ILogger logger) { _logger = logger; }

        /// <summary>
        /// Replaces the process-wide Serilog Log.Logger, as HpACAdapter's parameterless constructor
        /// does, so whichever adapter is built last decides where static Log calls go.
        /// </summary>
        public HpNCAdapter()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information)
                .WriteTo.File(logpath, restrictedToMinimumLevel: LogEventLevel.Debug, rollingInterval: RollingInterval.Day)
                .MinimumLevel.Debug()
                .CreateLogger();

            _logger = Log.Logger;
            _logger.Information("HpNCAdapter created");
        }

        /// <summary>
        /// Runs on the finalizer thread when the garbage collector reclaims the instance, so the
        /// timing of this log line is not tied to any call.
        /// </summary>
        ~HpNCAdapter()
        {
            _logger.Information("HpNCAdapter destroyed");
        }

        /// <summary>
        /// Builds events in D's order. Every D pair yields one Fail event, so the only Pass comes
        /// from the empty-D branch.
        /// </summary>
        public IList<WinEvent135> ConverttoWinEvent(IISReport report)
        {
            var events = new List<WinEvent135>();

            // With no D pairs, a report whose Res is "0" gets one Pass event under code 998
            // ("208012998"), and any other Res returns an empty list.
            if (report.D.Length == 0)
            {
                _logger.Information("No D field found in report");
                if (report.Res == "0")
                {
                    _code = 998;
                    events.Add(new WinEvent135(report, GetCdxReturnCode(), string.Empty, "Pass", _logger));
                }

                return events;
            }

            var pValues = new Dictionary<string, string>();

            // Each D entry must contain a colon and its keys must be unique; otherwise the
            // indexing or ToDictionary throws. Nothing here catches it, so the exception reaches
            // the caller.
            var dItems = report.D.Split(';')
                                .Select(x => x.Split(':'))
                                .ToDictionary(y => y[0], y => y[1]);

            _logger.Debug("D field found in report: " + report.D);

            // P entries are keyed by the first 12 characters of the text after their colon and
            // store that whole text. A value shorter than 12 characters makes Substring throw, and
            // a repeated prefix makes ToDictionary throw.
            if (report.P != string.Empty) {
                _logger.Debug("P field found in report: " + report.P);
                pValues = report.P.Split(';')
                                  .Select(x => x.Split(':'))
                                  .ToDictionary(y => y[1].Substring(0, 12), y => y[1]);
            }

            foreach (var kv in dItems)
            {

                // A 12-character D value is a prefix into P: with P
                // "x:11111111-2222-3333-4444-555555555555", D value "11111111-222" finds that
                // entry, whose GUID is reported with "_WNDF" under code 999. The indexer throws if
                // no P entry has that prefix, including when P was empty.
                if (kv.Value.Length == 12)
                {
                    // The TryParse result is not checked, so an entry that is not a GUID still
                    // yields an event, with the default Guid in its text.
                    Guid.TryParse(pValues[kv.Value], out var guid);

                    _logger.Debug($"Guid {guid} found in D field");

                    _code = 999;

                    events.Add(new WinEvent135(report, GetCdxReturnCode(), guid.ToString() + "_WNDF", "Fail", _logger));
                }
                else
                {
                    try
                    {
                        // Every other value is read as hex. A value that fails to parse sets _code
                        // to 0, which has no table entry, so its Fail event carries an empty code.
                        _code = int.Parse(kv.Value, NumberStyles.HexNumber);
                        _logger.Debug($"Code {_code} found in D field");
                    }
                    catch (Exception)
                    {
                        _code = 0;
                    }
                    events.Add(new WinEvent135(report, GetCdxReturnCode(), string.Empty, "Fail" , _logger));
                }
            }

            _logger.Information($"Number of events created: {events.Count}");

            return events;
        }

        public string GetCdxReturnCode()
        {
            var returncode = string.Empty;
            // Unmapped codes return string.Empty, unlike HpACAdapter, which falls back to a
            // constant.
            if (OcfCodetoCDXCode.TryGetValue(_code, out var code))
            {
                returncode = code;
            }

            _logger.Information("Mapped return code: " + returncode);

            return returncode;
        }
    }
}
