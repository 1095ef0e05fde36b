/*
 * Maps a battery check report to at most one event, using its Res parameter rather than P. Res is
 * converted to an integer and stored in _code, which GetCdxReturnCode then reads, so the
 * conversion must run before that call. The result is "Pass" only when Res is exactly the text
 * "0", and every other value yields "Fail". A report whose App lacks "hpbatterycheck", or whose
 * Res is empty, gives an empty list.
 */
using OCFResultAdapter.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using Serilog.Events;


namespace OCFResultAdapter
{
    /// <summary>
    /// This class holds the implementation of the mapping between the HpBatteryCheck to CDXEvent.
    /// </summary>
    public class HpBCAdapter : IOcfCdxAdapter
    {
        /// <summary>
        /// Set on each call to ConverttoWinEvent and holds the last converted Res value.
        /// </summary>
        private int _code;
        private const string HPBC_NOT_MAPPED_CODE = "201000000";
        private readonly ILogger _logger;

        /// <summary>
        /// Several source values share one target code; for example, 32 to 35 all give "014001".
        /// Zero has no key, so a passing Res of "0" is reported with HPBC_NOT_MAPPED_CODE.
        /// </summary>
        private Dictionary<int, string> HPBCCodetoCDXCode = new Dictionary<int, string>
        {   
            /* HP_BC_FRU, // Replace Battery Name */
            {32, "014001"},
            {33, "014001"},
            {34, "014001"},
            {35, "014001"},
            /* HP_BC_DUPLICATEDBATTERY, // Replace Battery Name */
            {48, "014023"},
            {49, "014023"},
            {50, "014023"},
            {51, "014023"},
            {52, "014023"},
            /* HP_BC_DRIVERERROR, // General Hardware Problem */
            {64, "014029"},
            /* HP_BC_REPAIRED, // Battery Repaired */
            {65, "014011"},
            /* HP_BC_REPLACE, // Replace Battery */
            {66, "014014"},
            /* HP_BC_BATTERYINSTALLED, // All Passed */
            {67, "014001"},
            /* HP_BC_MISSINGBATTERY, // General Hardware Problem */
            {68, "014001"},
            /* HP_BC_BATTERYNOTCOMPATIBLE, // Replace Battery Name */
            {69, "014017"},
            /* HP_BC_NOOP, // All Passed */
            {70, "014001"},
            /* HP_BC_UNSUPPORTED, // Battery Check Not Supported */
            {71, "014020"},
            /* HP_BC_BATTERYMISSING, // General Hardware Problem */
            {72, "014001"},
            /* HP_BC_BATTERYCHARGING, // All Passed */
            {73, "014001"},
            /* HP_BC_UPGRADEFW, // Firmware Upgrade Required */
            {112, "014026"},
            {113, "014026"},
            {114, "014026"},
            {115, "014026"},
            {116, "014026"},
        };
        public HpBCAdapter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds its own Serilog logger and also replaces the global Log.Logger with it.
        /// </summary>
        public HpBCAdapter()
        {
            string logPath =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXVEVO\OCFResultAdapter\Logs\HpBCAdapter.log");
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(logPath, restrictedToMinimumLevel: LogEventLevel.Debug, rollingInterval: RollingInterval.Day,
                        fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .MinimumLevel.Debug()
                .CreateLogger();

            _logger = Log.Logger;
            _logger.Information("HpBCAdapter created");
        }
        public IList<WinEvent135> ConverttoWinEvent(IISReport report)
        {
            IList<WinEvent135> events = new List<WinEvent135>();

            try
            {
                // Uses Contains rather than Equals, so "hpx_hpbatterycheck" also qualifies.
                if (report.App.ToLower().Contains("hpbatterycheck")
                    && report.Res.Length > 0)
                {
                    _logger.Debug("Dictionary of Res values {PDictionary}", report.Res);
                    // Non-numeric text throws FormatException, and a value beyond the int range
                    // throws OverflowException. Both reach the catch and return no events.
                    _code = Convert.ToInt32(report.Res);
                    // The result compares the text, not _code, so Res "00" converts to 0 yet is
                    // marked "Fail". Example: Res "66" gives code "014014" with result "Fail".
                    events.Add(new WinEvent135(report, GetCdxReturnCode(), string.Empty, report.Res.Equals("0") ? "Pass" : "Fail", _logger));
                }
            }
            catch (Exception)
            {
                _logger.Error("Malformed Res value string in IISReport: {Res}", report.Res);
                return events;
            }
            return events;
        }
        public string GetCdxReturnCode()
        {

            if (HPBCCodetoCDXCode.TryGetValue(_code, out var returnCode))
                return returnCode;

            // Any integer without a key, such as 0 or 99, ends here.
            return HPBC_NOT_MAPPED_CODE;
        }
    }
}
