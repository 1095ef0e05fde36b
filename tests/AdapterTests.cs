/*
 * Checks how each tool adapter turns a parsed report into event entries, comparing the compact
 * strings built by Events with the expected sequence in order. Reports come from
 * ReportTests.Parse, brought in by the static using, with the shared logger.
 */
using System;
using System.Linq;
using OCFResultAdapter.Adapters;
using OCFResultAdapter.Interfaces;
using Xunit;
using static OCFResultAdapter.Tests.ReportTests;

namespace OCFResultAdapter.Tests
{
    public class AdapterTests
    {
        private static string[] Events(IOcfCdxAdapter adapter, string query)
        {
            // Adds the fixed ver and time fields so every query parses, then joins Result,
            // ReturnCode and VendorCode; Trim drops trailing empty codes, so an entry with neither
            // code reads just Fail.
            return adapter.ConverttoWinEvent(Parse("hpx://report?ver=1.0&time=1&" + query))
                .Select(e => $"{e.Result} {e.ReturnCode} {e.VendorCode}".Trim()).ToArray();
        }

        [Fact]
        public void NetworkCheckMapsHexCodesAndReferencesIntoP()
        {
            var guid = Guid.NewGuid().ToString();
            // Field c holds only the first 12 characters of the GUID, while the expected vendor
            // code carries the full GUID from p.
            var query = $"app=HPNetworkCheck&d=a:64;b:3E8;c:{guid.Substring(0, 12)};e:258&p=x:{guid}";

            Assert.Equal(new[] { "Fail 708012100", "Fail", $"Fail 708012999 {guid}_WNDF", "Fail 708012159" }, Events(new HpNCAdapter(Logger), query));
        }

        [Fact]
        public void NetworkCheckWithoutCodesPassesOnlyForResZero()
        {
            Assert.Equal(new[] { "Pass 208012998" }, Events(new HpNCAdapter(Logger), "app=HPNetworkCheck&res=0"));
            // With res=1 and no codes the adapter yields no entry at all.
            Assert.Empty(Events(new HpNCAdapter(Logger), "app=HPNetworkCheck&res=1"));
        }

        [Fact]
        public void TuneUpSkipsP0AndP5AndReadsP6BracketCodes()
        {
            // Seven pairs, two of them named p6, give five expected entries once p0 and p5 are
            // skipped.
            var query = "app=HPPerformanceTuneUp&p=p0:1;p1:0;p2:1;p5:0;p6:x[E1];p6:[EA3];p7:3";

            Assert.Equal(new[] { "Fail 801022002", "Pass 201022003", "Fail 808022012", "Pass 801022018", "Pass 201000000" },
                Events(new HpPTUAdapter(Logger), query));
        }

        [Fact]
        public void OSCheckMapsOnlyP18ToP22IgnoringCase()
        {
            Assert.Equal(new[] { "Pass 208024100", "Pass 208024109" },
                Events(new HpOSCAdapter(Logger), "app=HPOSCheck&p=p18:0;P22:1;p23:0;p19:5;p17:1"));
        }

        [Fact]
        public void AudioCheckMapsPairsAndFallsBackForUnmappedTests()
        {
            // p9 has no mapping of its own and yields the fallback entry in its place.
            Assert.Equal(new[] { "Pass 202001100", "Fail 802001103", "Pass 201000000", "Pass 202001126" },
                Events(new HpACAdapter(Logger), "app=HPAudioCheck&p=p0:1;p1:0;p9:1;p19:1"));
        }

        [Fact]
        public void BatteryCheckMapsResAndPassesOnlyZero()
        {
            Assert.Equal(new[] { "Fail 014014" }, Events(new HpBCAdapter(Logger), "app=HPBatteryCheck&res=66"));
            Assert.Equal(new[] { "Pass 201000000" }, Events(new HpBCAdapter(Logger), "app=HPBatteryCheck&res=0"));
        }
    }
}
