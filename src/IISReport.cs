namespace OCFResultAdapter
{
    using Serilog;
    using Serilog.Events;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.IO;

    /// <summary>
    /// This class is responsible for holding property of an IIS report and provide methods to serialize and parse an IIS Report.
    /// </summary>
    public class IISReport
    {
        #region Public Properties
        private string app = string.Empty;
        private string ver = string.Empty;
        private string time = string.Empty;
        private string d = string.Empty;
        private Guid _sessionId;
        private string p = string.Empty;
        /// <summary>
        /// Defaults to the moment the report object was built, unless a dt parameter overrides it.
        /// </summary>
        private DateTime dt = DateTime.Now;
        private string res = string.Empty;
        public string App { get { return app; } }
        public string Ver { get { return ver; } }
        public string Time { get { return time; } }
        public string D { get { return d; } }
        public Guid SessionId { get { return _sessionId; } }
        public DateTime Dt { get { return dt; } }
        public string P { get { return p; } }
        public string Res { get { return res; } }
        #endregion

        #region PRIVATE PROPERTIES
        private Dictionary<string, string> InputDictionary = new Dictionary<string, string>();
        private readonly ILogger _logger;
        #endregion

        /// <summary>
        /// The name ends in "-" so the daily rolling file sink can append its date stamp after it.
        /// </summary>
        private readonly string logpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXVEVO\OCFResultAdapter\Logs\IISReport-.log");

        /// <summary>
        /// Empty constructor. Initialize _logger with a new ILogger
        /// </summary>
        public IISReport()
        {
            _logger = new LoggerConfiguration()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(logpath, restrictedToMinimumLevel: LogEventLevel.Debug, rollOnFileSizeLimit: true,
                        fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31, rollingInterval: RollingInterval.Day,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .MinimumLevel.Debug()
                .CreateLogger();
        }

        /// <summary>
        /// Constructor that accepts <see cref="ILogger"/> as a parameter
        /// </summary>
        /// <param name="logger"></param>
        public IISReport(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// This method tries to parse the provided IIS args to the IISReport.
        /// </summary>
        /// <param name="serializedIIS">Passed IIS args</param>
        /// <returns> True if successful. Else false</returns>
        public bool TryParse(string serializedIIS)
        {
            _logger.Debug("Incoming IISReport string: {IISReportString}", serializedIIS);

            try
            {
                // Each name and value is decoded after the split, so an encoded '&' or '=' stays
                // inside its value. Example: "a=1%262" yields the pair a=1&2.
                // Only the text after the last '?' is read. Parameter names are lower-cased but
                // values are kept as given. A repeated name makes ToDictionary throw, and the
                // whole parse then fails. A value containing '=' keeps only its text before the
                // second '='.
                InputDictionary = serializedIIS.Split('?')
                    .Last()
                    .Split('&')
                    .Where(x => x.Contains('=')) // Remove junk
                    .Select(x => x.Split('=')) // parse into {param, value}
                    .ToDictionary(x => HttpUtility.UrlDecode(x[0]).ToLower(), x => HttpUtility.UrlDecode(x[1])); // Create param-value pair dictionary

                // Populate other parameters into the IISReport object.
                if (InputDictionary.ContainsKey("app")) app = InputDictionary["app"];
                if (InputDictionary.ContainsKey("ver")) ver = InputDictionary["ver"];
                if (InputDictionary.ContainsKey("time")) time = InputDictionary["time"];
                if (InputDictionary.ContainsKey("d")) d = InputDictionary["d"];
                // An unparsable dt throws and fails the whole report, unlike sessionid, which is
                // silently skipped when invalid.
                if (InputDictionary.ContainsKey("dt")) dt = DateTime.Parse(InputDictionary["dt"]);
                if (InputDictionary.ContainsKey("sessionid") && Guid.TryParse(InputDictionary["sessionid"], out var sessionId)) _sessionId = sessionId;
                if (InputDictionary.ContainsKey("p")) p = InputDictionary["p"];
                if (InputDictionary.ContainsKey("res")) res = InputDictionary["res"];

                _logger.Debug("Parsed Report: {@IISReport}", this);
                _logger.Information("Successfully parsed IISReport");

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Error when trying to parse IISReport. Details:\n {Exception}", e);
                // Clearing the dictionary makes Serialize return an empty string after a failed
                // parse. Fields set before the failure keep their values.
                InputDictionary.Clear();
                return false;
            }
        }

        /// <summary>
        /// This method serializes the parsed string and serializes it back in key-value pair format.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Parameter names come back lower-cased and in dictionary order, with their values
            // still decoded.
            return string.Join("&", InputDictionary.Select(x => x.Key + "=" + x.Value));
        }
    }
}
