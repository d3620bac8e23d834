/*
 * Checks how IndexConfig reads the five settings lines from the file that the info file names, and
 * how CheckFrequenceEnable decides whether enough time has passed since the last run.
 */
using System.IO;
using Xunit;
using WormholeIndexService.Util;

namespace WormholeIndexService.Tests
{
    public class IndexConfigTests
    {
        static HelperIndexControl.IndexConfig Read(string settings)
        {
            // configInfoFullPath is static, so each read points it at a fresh info file before the
            // IndexConfig constructor reads the settings.
            ServiceWH.configInfoFullPath = Path.Combine(TestFiles.NewFolder(), "WormholeIndexEngine.info");
            TestFiles.WriteSettings(ServiceWH.configInfoFullPath, settings);
            return new HelperIndexControl.IndexConfig();
        }

        [Fact]
        public void ReadsTheFiveSettingsLinesNamedByTheInfoFile()
        {
            // The lines in order are: enabled flag, frequency code, drive letters, priority code,
            // first-run flag. Priority code 0 gives 99999999.
            HelperIndexControl.IndexConfig ic = Read("1\n2\nCD\n0\n1");
            Assert.True(ic.Enabled);
            Assert.Equal(2, ic.iFrequency);
            Assert.Equal("CD", ic.Drives);
            Assert.Equal(99999999, ic.priority);
            Assert.True(ic.IsFirstRun);
        }

        [Fact]
        public void FewerThanFiveLinesLeaveIndexingDisabled()
        {
            // Four lines are not enough, so even the enabled flag of 1 is ignored and Drives stays
            // empty.
            HelperIndexControl.IndexConfig ic = Read("1\n0\nC\n1");
            Assert.False(ic.Enabled);
            Assert.Equal("", ic.Drives);
        }

        [Theory]
        [InlineData("1", 300)]
        [InlineData("2", 100)]
        [InlineData("3", 30)]
        public void PriorityCodeMapsToTheIndexerPriority(string code, int priority)
        {
            Assert.Equal(priority, Read("1\n0\nC\n" + code + "\n0").priority);
        }

        /// <summary>
        /// Codes 0, 1 and 2 need gaps above 60, 300 and 900 seconds; each pair of cases sits one
        /// second either side of the limit.
        /// </summary>
        [Theory]
        [InlineData(0, 59, false)]
        [InlineData(0, 61, true)]
        [InlineData(1, 299, false)]
        [InlineData(1, 301, true)]
        [InlineData(2, 899, false)]
        [InlineData(2, 901, true)]
        public void FrequencyCodeSetsTheGapSinceTheLastRun(int code, int secondsAgo, bool runs)
        {
            HelperIndexControl.IndexConfig ic = Read("1\n" + code + "\nC\n1\n0");
            Assert.Equal(runs, ic.CheckFrequenceEnable(UtilString.getNowTimeStamp() - secondsAgo * 1000L));
        }

        /// <summary>
        /// A last-run time of 0 passes for code 2, but code 3 fails even then.
        /// </summary>
        [Fact]
        public void LastRunTimeZeroPassesAndAnUnknownCodeNeverRuns()
        {
            Assert.True(Read("1\n2\nC\n1\n0").CheckFrequenceEnable(0));
            Assert.False(Read("1\n3\nC\n1\n0").CheckFrequenceEnable(0));
        }
    }
}
