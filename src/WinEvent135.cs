/*
 * Holds one event entry built from a report and a mapped return code, renders it as "Name = value"
 * lines, and writes that text to the Windows Application event log. Adapters create instances
 * through the report-based constructor, which derives the version and the times. WritetoLog calls
 * SerializePayload to produce the text. Task name, id and version are never set by either
 * constructor, so they keep their initial values.
 */
namespace OCFResultAdapter
{
    using Serilog;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// This class is responsible for holding property of a win event entry and providing methods for serializing the payload and writing it to log.
    /// </summary>
    public class WinEvent135 : Interfaces.IEventEntry
    {
        private ILogger _logger;
        /// <summary>
        /// Both Command and Application receive App. The start time is the current UTC time minus
        /// Time seconds, so Time "90" puts the start 90 seconds before the stop. Version.Parse
        /// throws on an empty or malformed Ver, and Convert.ToInt32 throws on non-numeric Time. The
        /// adapters that build entries catch these.
        /// </summary>
        public WinEvent135(IISReport iISReport, string returnCode, string vendorCode, string result, ILogger logger) : this(iISReport.App,
                                            iISReport.App,
                                            Version.Parse(iISReport.Ver),
                                            iISReport.SessionId,
                                            returnCode,
                                            vendorCode,
                                            DateTime.UtcNow - new TimeSpan(0, 0, Convert.ToInt32(iISReport.Time)),
                                            DateTime.UtcNow,
                                            result,
                                            logger)
        {
        }

        #region PRIVATE PROPERTIES
        private string _command = string.Empty;
        private string _application = string.Empty;
        private Version _version = null;
        private string _returnCode = string.Empty;
        private string _vendorCode = string.Empty;
        private string _sessionID = string.Empty;
        private DateTime _universalStartTime = DateTime.MinValue;
        private DateTime _universalStopTime = DateTime.MinValue;
        private string _result = string.Empty;
        private string _taskname = string.Empty;
        private Guid _taskid = Guid.Empty;
        private string _taskVersion = string.Empty;
        #endregion

        public WinEvent135(string command, string application, Version version, Guid sessionId, string returnCode, string vendorCode, DateTime universalStartTime, DateTime universalStopTime, string result, ILogger logger)
        {
            _command = command;
            _application = application;
            _version = version;
            _sessionID = sessionId.ToString();
            _returnCode = returnCode;
            _vendorCode = vendorCode;
            _universalStartTime = universalStartTime;
            _universalStopTime = universalStopTime;
            _result = result;
            _logger = logger;
        }

        #region PUBLIC PROPERTIES
        public string Command
        {
            get { return _command; }
        }

        public string Application
        {
            get { return _application; }
        }

        public Version Version
        {
            get { return _version; }
        }

        public string SessionID
        {
            get { return _sessionID; }
        }

        public string ReturnCode
        {
            get { return _returnCode; }
        }

        public string VendorCode
        {
            get { return _vendorCode; }
        }

        public DateTime UniversalStartTime
        {
            get { return _universalStartTime; }
        }

        public DateTime UniversalStopTime
        {
            get { return _universalStopTime; }
        }

        public string Result
        {
            get { return _result; }
        }

        public string Taskname
        {
            get { return _taskname; }
        }
        public string TaskID
        {
            get { return _taskid.ToString(); }
        }

        public string TaskVersion
        {
            get { return _taskVersion; }
        }
        #endregion

        /// <summary>
        /// This method writes the log entry to the windows event log
        /// </summary>
        public bool WritetoLog()
        {
            // Any exception while opening or writing the log is caught, logged, and yields false.
            // CDXEventAdapter.WriteLogs turns a single false into an overall failure but still
            // writes the remaining entries.
            try
            {
                using var logEntry = new EventLog("Application") { Source = "HPDiagnostics" };
                // The entry is written as type Information with event id 135 and category 1.
                logEntry.WriteEntry(SerializePayload(),
                    EventLogEntryType.Information, 135, 1);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Error when trying to write to event log. {@Exception}", e);
                return false;
            }
        }

        /// <summary>
        /// This helper method takes the log properties and converts it into the expected payload layout.
        /// </summary>
        /// <returns></returns>
        public string SerializePayload()
        {
            var builder = new StringBuilder();
            // Fallback used when reading the assembly version throws.
            Version agentVersion = new Version(0,0,0);
            try
            {
                agentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            } catch (Exception)
            {
                _logger.Error("Error getting assembly verson information.");
            }

            builder.AppendLine($"Command = {_command}");
            // ".exe" is appended to the application name as given in App.
            builder.AppendLine($"Application = {_application}.exe");
            builder.AppendLine($"Version = {_version}");
            builder.AppendLine($"PackageVersion = {_version}-{agentVersion}");
            builder.AppendLine($"SessionID = {_sessionID}");
            // These keys are always written with nothing after the equals sign.
            builder.AppendLine($"Family = ");
            builder.AppendLine($"Vendor = ");
            builder.AppendLine($"Taskname = {_taskname}");
            builder.AppendLine($"TaskID = {_taskid}");
            builder.AppendLine($"TaskVersion = {_taskVersion}");
            // The "O" format gives round-trip ISO 8601 text. When the entry is built from a
            // report, both times are UTC, so each ends in "Z".
            builder.AppendLine($"UniversalStartTime = {_universalStartTime.ToString("O")}");
            builder.AppendLine($"UniversalStopTime = {_universalStopTime.ToString("O")}");
            builder.AppendLine($"Result = {_result}");
            builder.AppendLine($"PassID = ");
            builder.AppendLine($"FailureID = ");
            builder.AppendLine($"ErrorCode = ");
            builder.AppendLine($"VendorCode = {_vendorCode}");
            builder.AppendLine($"ReturnCode = {_returnCode}");

            // The payload is logged at Debug level before it is returned, so the file log records
            // each entry as it is sent.
            _logger.Debug("Serialized Payload: {Payload}", builder.ToString());
            return builder.ToString();
        }
    }
}
