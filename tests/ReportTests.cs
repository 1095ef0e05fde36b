/*
 * Exercises report parsing, round-trip serialization, payload field order and writing to the
 * Application log. Parse and Logger are shared with the adapter tests. Parse asserts success, so a
 * bad fixture fails at parsing rather than inside an adapter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Serilog;
using Xunit;

namespace OCFResultAdapter.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// A Serilog configuration with no sinks, so log calls from the code under test write
        /// nothing.
        /// </summary>
        internal static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

        internal static IISReport Parse(string report)
        {
            var parsed = new IISReport(Logger);
            Assert.True(parsed.TryParse(report));
            return parsed;
        }

        [Fact]
        public void WriteLogsWritesEachEntryToTheApplicationLog()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Points Mono's file-based event log at a fresh temporary folder, so the log starts
            // empty and the count below sees only this test's entries.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);

            Assert.True(new CDXEventAdapter("hpx://report?app=HPAudioCheck&ver=1.0.0&time=30&p=p0:1;p1:0").WriteLogs());
            Assert.True(new CDXEventAdapter("hpx://report?app=hpx_HPBatteryCheck&ver=1.0&time=5&res=66").WriteLogs());
            Assert.False(new CDXEventAdapter("hpx://report?app=HPUnknownTool&ver=1.0&time=1").WriteLogs());
            // An unknown app and an unreadable dt value both make WriteLogs return false, and
            // neither adds an entry.
            Assert.False(new CDXEventAdapter("hpx://report?app=HPAudioCheck&ver=1.0&time=1&dt=never&p=p0:1").WriteLogs());

            var entries = new EventLog("Application").Entries.Cast<EventLogEntry>().ToList();
            // Three entries: two from the audio report's p0 and p1, and one from the battery
            // report.
            Assert.Equal(3, entries.Count);
            Assert.All(entries, e => Assert.Equal("HPDiagnostics", e.Source));
            Assert.All(entries, e => Assert.Equal(135, e.InstanceId));
            Assert.Contains(entries, e => e.Message.Contains("Result = Pass") && e.Message.Contains("ReturnCode = 202001100"));
            Assert.Contains(entries, e => e.Message.Contains("Result = Fail") && e.Message.Contains("ReturnCode = 802001103"));
            // The hpx_ prefix stays in Command even though the battery report still maps.
            Assert.Contains(entries, e => e.Message.Contains("Command = hpx_HPBatteryCheck") && e.Message.Contains("ReturnCode = 014014"));
        }

        [Fact]
        public void TryParseReadsTheLastQueryWithLowerCasedNames()
        {
            // Only the query after the last question mark counts. The bare junk pair is dropped
            // and %3A decodes to a colon. Names are lower-cased while values keep their case, and
            // Serialize rebuilds the kept pairs in order.
            var report = Parse("hpx://a?b=1?APP=HPOSCheck&Ver=2.0&time=5&junk&p=P18%3A0&res=0");

            Assert.Equal("HPOSCheck", report.App);
            Assert.Equal("P18:0", report.P);
            Assert.Equal("app=HPOSCheck&ver=2.0&time=5&p=P18:0&res=0", report.Serialize());
        }

        [Fact]
        public void TryParseFailsOnARepeatedName()
        {
            var report = new IISReport(Logger);

            // Names compare without case, so App repeats app; the failed parse leaves nothing
            // behind for Serialize.
            Assert.False(report.TryParse("hpx://report?app=HPOSCheck&App=HPAudioCheck"));
            Assert.Equal(string.Empty, report.Serialize());
        }

        [Fact]
        public void SerializePayloadWritesTheFieldsInOrder()
        {
            var session = Guid.NewGuid();
            var report = Parse($"hpx://report?app=HPOSCheck&ver=2.1&time=90&sessionid={session}");
            // Each payload line is split on its first ' = ' only, and ToDictionary would throw if
            // a field name appeared twice.
            var pairs = new WinEvent135(report, "208024100", "vendor", "Pass", Logger)
                .SerializePayload().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split(new[] { " = " }, 2, StringSplitOptions.None)).ToArray();
            var fields = pairs.ToDictionary(f => f[0], f => f[1]);

            Assert.Equal(new[] { "Command", "Application", "Version", "PackageVersion", "SessionID", "Family", "Vendor",
                "Taskname", "TaskID", "TaskVersion", "UniversalStartTime", "UniversalStopTime", "Result", "PassID",
                "FailureID", "ErrorCode", "VendorCode", "ReturnCode" }, pairs.Select(f => f[0]));
            Assert.Equal("HPOSCheck.exe", fields["Application"]);
            Assert.Equal("2.1-" + typeof(WinEvent135).Assembly.GetName().Version, fields["PackageVersion"]);
            Assert.Equal(session.ToString(), fields["SessionID"]);
            var elapsed = DateTime.Parse(fields["UniversalStopTime"]) - DateTime.Parse(fields["UniversalStartTime"]);
            // Stop minus start should match the report's time of 90 seconds, and the upper bound
            // tolerates one extra second.
            Assert.InRange(elapsed.TotalSeconds, 90, 91);
            Assert.Equal("Pass", fields["Result"]);
            Assert.Equal("vendor", fields["VendorCode"]);
            Assert.Equal("208024100", fields["ReturnCode"]);
        }
    }
}
