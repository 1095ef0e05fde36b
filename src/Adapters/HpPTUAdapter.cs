namespace OCFResultAdapter.Adapters
{
    using Interfaces;
    using Serilog;
    using Serilog.Events;
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    /// <summary>
    /// This class holds the implementation of the mapping between the HPPerformanceTuneup to CDXEvent.
    /// </summary>
    public class HpPTUAdapter : IOcfCdxAdapter
    {
        private const string HPPTU_NOT_MAPPED_CODE = "201000000";
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the "pN:v" item in lower case, so "P1:0" is looked up as "p1:0" in
        /// GetCdxReturnCode.
        /// </summary>
        private string _code = "";
        private string _p6code = "";
        /// <summary>
        /// Keys are the lower-cased "pN:v" items taken from P, and only the values 0 and 1 are
        /// mapped. Items p5, p0 and p6 are never looked up here.
        /// </summary>
        private Dictionary<string, string> HPPTUCodetoCDXCode = new Dictionary<string, string>
        {
            /* RESOURCE_ID_CODECISION_TUNEUP = 0x3400, */

            /* RESOURCE_ID_USB_HARDWARE  = 0x3401, // Replace USB */
            { "p1:0","801022002"},
            /* RESOURCE_ID_USB_PASSED = 0x3402, // All Passed */
            { "p1:1","201022001"},

            /* RESOURCE_ID_HIBERNATE_HARDWARE = 0x3403, // Replace Hard Drive */
            { "p2:0","801022004"},
            /* RESOURCE_ID_HIBERNATE_PASSED = 0x3404, // All Passed */
            { "p2:1","201022003"},

            /* RESOURCE_ID_HPSSD_HARDWARE = 0x3405, // Replace Hard Drive */
            { "p3:0","801022006"},
            /* RESOURCE_ID_HPSSD_PASSED = 0x3406, // All Passed */
            { "p3:1","201022005"},

            /* RESOURCE_ID_GRAPHICS_HARDWARE = 0x3407, // Replace Graphics Card */
            { "p4:0","801022008"},
            /* RESOURCE_ID_GRAPHICS_PASSED = 0x3408, // All Passed */
            { "p4:1","201022007"},

            /* RESOURCE_ID_RESTOREPOINTS_HARDWARE = 0x340b, // Replace Additional Tool */
            /* 0x2DE7 = no restore points to run test with.  operating system problem */
            /* RESOURCE_ID_RESTOREPOINTS_PASSED = 0x340c, // All Passed */
            { "p7:0","801022034"},
            { "p7:1","201022033"},
            /* RESOURCE_ID_SYSTEMCODECFILTERS_HARDWARE = 0x340d, // Replace Additional Tool */
            { "p8:0","801022036"},
            /* RESOURCE_ID_SYSTEMCODECFILTERS_PASSED = 0x340e, // All Passed */
            { "p8:1","201022035"},
        };

        /// <summary>
        /// p6 code requires some special handling when the value is 0 or 1. 
        /// In the case of 0, we have to concatenate the ,"WLAN chip fail"
        /// This is done during JSON parsing in Diagnostics Platform.
        /// </summary>
        private Dictionary<string, string> HPPTUP6CodetoCDXCode = new Dictionary<string, string>
        {
            //HP_IO_MODULE_FAILME_0
            { "E0", "808022011"},
            //HP_IO_MODULE_FAILME_1
            { "E1", "808022012"},
            //HP_IO_MODULE_FAILME_2
            { "E2", "808022013"},
            //HP_IO_MODULE_FAILME_3
            { "E3", "808022014"},

            //HP_IO_MODULE_FAILMEA_0
            { "EA0", "801022015"},
            //HP_IO_MODULE_FAILMEA_1
            { "EA1", "801022016"},
            //HP_IO_MODULE_FAILMEA_2
            { "EA2", "701022017"},
            //HP_IO_MODULE_FAILMEA_3
            { "EA3", "801022018"},

            //HP_IO_MODULE_FAILMEB_0
            { "EB0", "801022019"},
            //HP_IO_MODULE_FAILMEB_1
            { "EB01", "801022020"},
            //HP_IO_MODULE_FAILMEB_2
            { "EB02", "801022021"},
            //HP_IO_MODULE_FAILMEB_3
            { "EB03", "801022022"},
            
            //HP_IO_MODULE_FAILMEB_0
            { "EB1", "801022023"},
            //HP_IO_MODULE_FAILMEB_1
            { "EB2", "701022024"},
            //HP_IO_MODULE_FAILMEB_2
            { "EB3", "201022025"},

            //HP_IO_MODULE_FAILMEC_0
            { "EC0", "801022026"},
            //HP_IO_MODULE_FAILMEC_1
            { "EC01", "801022027"},
            //HP_IO_MODULE_FAILMEC_2
            { "EC02", "801022028"},
            //HP_IO_MODULE_FAILMEC_3
            { "EC03", "801022029"},
            
            //HP_IO_MODULE_FAILMEC_0
            { "EC1", "801022030"},
            //HP_IO_MODULE_FAILMEC_1
            { "EC2", "701022031"},
            //HP_IO_MODULE_FAILMEC_2
            { "EC3", "201022032"},
        };

        public HpPTUAdapter(ILogger logger)
        {
            _logger = logger;
        }

        public HpPTUAdapter()
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXVEVO\OCFResultAdapter\Logs\HpPTUAdapter.log");
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(logPath, restrictedToMinimumLevel: LogEventLevel.Debug, rollingInterval: RollingInterval.Day,
                        fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .MinimumLevel.Debug()
                .CreateLogger();

            _logger = Log.Logger;
            _logger.Information("HpPTUAdapter created");
        }
        public IList<WinEvent135> ConverttoWinEvent(IISReport report)
        {
            IList<WinEvent135> events = new List<WinEvent135>();

            try
            {
                if (report.App.ToLower().Contains("hpperformancetuneup")
                    && report.P.Length > 0)
                {
                    // P is split on ';' only; each item is then split on ':' inside the loop.
                    string[] pItems = report.P.Split(';');


                    foreach (var p in pItems)
                    {
                        _logger.Debug("Dictionary of P values {PDictionary}", pItems);
                        // The item is kept whole, lower-cased like the name checks below, in _code
                        // before the loop body runs, because GetCdxReturnCode reads it from that
                        // field rather than taking a parameter.
                        _code = p.ToLower();
                        string[] outVals = p.Split(':');
                        // p0 and p5 never produce an event.
                        if (!outVals[0].ToLower().Equals("p5") && !outVals[0].ToLower().Equals("p0"))
                        {
                            if (outVals[0].ToLower().Equals("p6"))
                            {
                                //unique handling for P6
                                int startOfReturnCode = outVals[1].IndexOf("[");
                                // Takes everything after the first '[' and drops the final
                                // character, which is taken to be the closing ']'. Example:
                                // "x[EA2]" gives "EA2". With no '[', IndexOf returns -1 and the
                                // whole value is kept except its last character.
                                _p6code = outVals[1].Substring(startOfReturnCode + 1);
                                // A bracket with nothing after it leaves an empty string, and
                                // Substring(0, -1) throws; the catch then discards every event
                                // built so far.
                                _p6code = _p6code.Substring(0, _p6code.Length - 1);
                                //See above note about WLAN pass codes.
                                //Determine if the pre-mapping codes should be "Pass" or "Fail"
                                string result = "Fail";
                                // A p6 code that is not in the table produces no event at all,
                                // rather than a fallback code.
                                if (HPPTUP6CodetoCDXCode.ContainsKey(_p6code))
                                {
                                    switch (_p6code)
                                    {
                                        //if the magic pass codes (XXX3), then this test passed
                                        case "E3":
                                        case "EA3":
                                        case "EB3":
                                        case "EC3":
                                            result = "Pass";
                                            break;
                                        //Otherwise, it failed
                                        default:
                                            break;
                                    }
                                    // GetCdxReturnP6Code reads _p6code, so that field must be set
                                    // before this line.
                                    events.Add(new WinEvent135(report, GetCdxReturnP6Code(), string.Empty, result, _logger));
                                }
                            }
                            else
                            {
                                // An item without ':' makes outVals[1] throw, which discards every
                                // event. Any value other than "0" counts as Pass, even when its
                                // code is unmapped and falls back to HPPTU_NOT_MAPPED_CODE.
                                events.Add(new WinEvent135(report, GetCdxReturnCode(), string.Empty, outVals[1].Equals("0") ? "Fail" : "Pass", _logger));
                            }
                        }
                    }
                }
                else
                {
                    return events;
                }
            }
            catch (Exception)
            {
                _logger.Error("Malformed P value string in IISReport: {PValue}", report.P);
                return events;
            }
            return events;
        }

        public string GetCdxReturnCode()
        {
            if (HPPTUCodetoCDXCode.TryGetValue(_code, out var returnCode))
                return returnCode;
            

            return HPPTU_NOT_MAPPED_CODE;
        }

        public string GetCdxReturnP6Code()
        {
            if (HPPTUP6CodetoCDXCode.TryGetValue(_p6code, out var returnCode))
                return returnCode;

            return HPPTU_NOT_MAPPED_CODE;
        }
    }
}
