/*
 * Turns an IISReport from an app whose name contains "hpaudiocheck" (any case) into one
 * WinEvent135 per semicolon-separated pair in its P field, marked Pass unless the pair's value is
 * "0". Each pair is copied into the shared _code field, and GetCdxReturnCode then looks up that
 * whole pair text in the table, so _code must be set before each call. Pairs missing from the
 * table get HPAC_NOT_MAPPED_CODE. Reports from other apps, or with an empty P, yield an empty
 * list.
 */
using OCFResultAdapter.Interfaces;

using Serilog;
using Serilog.Events;

using System;
using System.Collections.Generic;
using System.IO;

namespace OCFResultAdapter.Adapters
{
    public class HpACAdapter : IOcfCdxAdapter
    {
        private readonly ILogger _logger;

        private const string HPAC_NOT_MAPPED_CODE = "201000000";
        
        private string _code = "";

        /// <summary>
        /// Keys are whole "name:value" pairs, so the same name maps to a different code for each
        /// result: "p0:1" gives "202001100" and "p0:0" gives "802001101".
        /// </summary>
        private Dictionary<string, string> HPACCodetoCDXCode = new()
        {
            { "p0:0", "802001101" },
            { "p0:1", "202001100" },
            { "p1:0", "802001103" },
            { "p1:1", "202001102" },
            { "p2:0", "802001105" },
            { "p2:1", "202001104" },
            { "p3:0", "802001107" },
            { "p3:1", "202001106" },
            { "p4:0", "802001109" },
            { "p4:1", "202001108" },
            { "p5:0", "802001111" },
            { "p5:1", "202001110" },
            { "p6:0", "802001113" },
            { "p6:1", "202001112" },
            { "p7:0", "802001115" },
            { "p7:1", "202001114" },
            { "p8:0", "802001117" },
            { "p8:1", "202001116" },
            { "p13:0", "802001119" },
            { "p13:1", "202001118" },
            { "p14:0", "802001121" },
            { "p14:1", "202001120" },
            { "p17:0", "802001123" },
            { "p17:1", "202001122" },
            { "p18:0", "802001125" },
            { "p18:1", "202001124" },
            { "p19:0", "802001127" },
            { "p19:1", "202001126" },
        };

        /// <summary>
        /// Sets the process-wide Serilog Log.Logger to write Information and above to the console,
        /// and Debug and above to a daily-rolling file under LocalApplicationData, then uses it.
        /// Any logger configured before is replaced.
        /// </summary>
        public HpACAdapter()
        {
            var logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO", "OCFResultAdapter", "Logs", "HpACAdapter.log");
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information)
                .WriteTo.File(logFilePath, restrictedToMinimumLevel: LogEventLevel.Debug, rollingInterval: RollingInterval.Day)
                .MinimumLevel.Debug()
                .CreateLogger();
            _logger = Log.Logger;
            _logger.Information("HpACAdapter created");
        }

        public HpACAdapter(ILogger logger) { _logger = logger; }

        public IList<WinEvent135> ConverttoWinEvent(IISReport report)
        {
            IList<WinEvent135> events = new List<WinEvent135>();
            try
            {
                if (report.App.ToLower().Contains("hpaudiocheck"))
                {
                    if (report.P.Length > 0)
                    {
                        string[] pList = report.P.Split(';');
                        _logger.Debug("Dictionary of P values {pList}", pList);
                        foreach (string kp in pList)
                        {
                            _code = kp;
                            string[] parts = kp.Split(':');
                            // Any value other than exactly "0" passes, so "p0:2" passes, but it
                            // has no table entry and gets HPAC_NOT_MAPPED_CODE.
                            bool result = !parts[1].Equals("0");
                            // A pair with no colon throws on parts[1] and ends the loop, so the
                            // caller gets only the events built before it.
                            events.Add(new WinEvent135(report, GetCdxReturnCode(), string.Empty, result ? "Pass" : "Fail", _logger));
                        }
                    }
                }
            }
            catch (Exception)
            {
                _logger.Error("Malformed P value string in IISReport: {PValue}", report.P);
                return events;
            }
            return events;
        }

        /// <summary>
        /// Reads _code rather than taking an argument, so it returns the code for the pair most
        /// recently set in ConverttoWinEvent.
        /// </summary>
        public string GetCdxReturnCode()
        {
            if(!HPACCodetoCDXCode.TryGetValue(_code, out string code))
                return HPAC_NOT_MAPPED_CODE;

            return code;
        }
    }
}
