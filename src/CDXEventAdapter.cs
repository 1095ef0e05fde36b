using OCFResultAdapter.Adapters;
using OCFResultAdapter.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace OCFResultAdapter
{
    using Serilog;
    using Serilog.Events;

    /// <summary>
    /// This class is responsible for reading the report arguments(which were provided to the Console client itself)
    /// and writing to windows event log in the prescribed format.
    /// </summary>
    public class CDXEventAdapter
    {
        #region PRIVATE PROPERTIES
        /// <summary>
        /// Raw argument string as handed to the constructor; it is only parsed when GetAdapter
        /// runs, so a bad string surfaces there rather than here.
        /// </summary>
        private string _IISReportArgs;
        private Dictionary<string, Func<IOcfCdxAdapter>> _CdxAdapters;

        private IISReport _IISReport;
        private readonly ILogger _logger;
        #endregion

        /// <summary>
        /// Default constructor which initailizes all the private properties.
        /// </summary>
        /// <param name="iISReportArgs"></param>
        public CDXEventAdapter(string iISReportArgs)
        {
            _IISReportArgs = iISReportArgs;
            // The file sink rolls daily under the user's local application data folder, keeping 31
            // files of at most 1 GiB each (1024 * 1024 * 1024 bytes).
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXVEVO\OCFResultAdapter\Logs\CDXEventAdapter.log");
            // Assigning Log.Logger replaces the process-wide static logger, so whichever of these
            // constructors runs last decides where the static logger writes.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(logPath, restrictedToMinimumLevel: LogEventLevel.Debug, rollingInterval: RollingInterval.Day,
                        fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();

            _logger = Log.Logger;
        }

        private void PopulateAdapters()
        {
            // Keys are lower case because GetAdapter lowers the report's app name before lookup.
            // Each tool appears twice, bare and with an "hpx_" prefix, and both map to the same
            // adapter type. A factory is stored rather than an instance, so every lookup builds a
            // fresh adapter.
            _CdxAdapters = new Dictionary<string, Func<IOcfCdxAdapter>>{
                { "hpnetworkcheck", () => { return new HpNCAdapter(_logger); } },
                { "hpx_hpnetworkcheck", () => { return new HpNCAdapter(_logger); } },
                { "hpperformancetuneup", () => { return new HpPTUAdapter(_logger); } },
                { "hpx_hpperformancetuneup", () => { return new HpPTUAdapter(_logger); } },
                { "hposcheck", () => { return new HpOSCAdapter(_logger); } },
                { "hpx_hposcheck", () => { return new HpOSCAdapter(_logger); } },
                { "hpaudiocheck", () => { return new HpACAdapter(_logger); } },
                { "hpx_hpaudiocheck", () => { return new HpACAdapter(_logger); } },
                { "hpbatterycheck", () => { return new HpBCAdapter(_logger); } },
                { "hpx_hpbatterycheck", () => { return new HpBCAdapter(_logger); } },
            };
        }

        /// <summary>
        /// This method writes to the event log the result for the given report.
        /// </summary>
        public bool WriteLogs()
        {
            _logger.Debug("Starting CDXEventAdapter");
            var success = true;

            // GetAdapter also parses the report arguments, so _IISReport is only set after this
            // call.
            IOcfCdxAdapter adapter = GetAdapter();
            // Returns false both when the arguments fail to parse and when the app name has no
            // entry in the table.
            if (adapter == null)
            {
                _logger.Debug("No adapter found for the given IISReport");
                return false;
            }

            try
            {
                // An adapter that finds nothing to report returns an empty list, and WriteLogs
                // then returns true without writing anything.
                foreach (var entry in adapter.ConverttoWinEvent(_IISReport))
                {
                    // One failed write does not stop the rest; the remaining entries are still
                    // written and the overall result becomes false.
                    if (entry.WritetoLog() == false)
                    {
                        success = false;
                    }
                }

                return success;
            }
            catch (Exception e)
            {
                _logger.Error("Error when trying to write to event log. Details:\n " + e.ToString() + " ");
                return false;
            }            
        }

        /// <summary>
        /// This method tries to retrieve the report from the provided IIS args and intializes the <see cref="_IISReport"/> property.
        /// </summary>
        /// <returns>True if the event log is retrievable; else false.</returns>
        private bool TryGetReportFromArgs()
        {
            // A fresh report is built on every call, so values from an earlier parse never carry
            // over.
            _IISReport = new IISReport(_logger);
            if (_IISReport.TryParse(_IISReportArgs))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// This method returns the respective adapter based on the provided report.
        /// </summary>
        /// <returns>Proper <see cref="IOcfCdxAdapter"/> if found; else null.</returns>
        private IOcfCdxAdapter GetAdapter()
        {
            if (_CdxAdapters == null)
                PopulateAdapters();

            // ContainsKey is tested before the indexer so an unknown tool gives null rather than a
            // KeyNotFoundException. A report without an app parameter has an empty App and never
            // matches.
            if (TryGetReportFromArgs() && _CdxAdapters.ContainsKey(_IISReport.App.ToLower()))
                return _CdxAdapters[_IISReport.App.ToLower()]();

            return null;
        }
    }
}
