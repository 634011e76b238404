/*
 * Exercises the general helpers through xUnit facts: culture-independent number text, MD5 digests,
 * epoch-millisecond times, enum-selected log files, named keep-alive timers, dispose-time cleanup
 * scopes and tolerant double comparison. The logger and timer facts depend on real temp files and
 * wall-clock sleeps, so their paths and timings matter.
 */
using System;
using System.IO;
using System.Threading;
using pelriVio.UtilsMirror.Common;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Cryptography;
using pelriVio.UtilsMirror.General.DateTimeUtils;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using Xunit;

namespace UtilsMirror.Tests
{
    public class GeneralTests
    {
        [Fact]
        public void LinConvert_ReadsAndWritesIndependentOfCulture()
        {
            Assert.Equal("-1234.5", LinConvert.doubleToString(-1234.5));
            // The half 2.5 comes out as "3", so halves here are rounded away from zero, not to
            // even.
            Assert.Equal("3", LinConvert.doubleToString(2.5, -3));
            // A comma is accepted as the decimal separator, but a string with both a comma and a
            // point is rejected below.
            Assert.Equal(-1.2, LinConvert.stringToDouble("-1,2"));
            Assert.Equal(1.25, LinConvert.stringToDouble("1.25"));
            Assert.Equal(0.0, LinConvert.stringToDouble(" "));
            Assert.Throws<FormatException>(() => LinConvert.stringToDouble("100,000.00"));
            Assert.False(LinConvert.isConvertableToDouble("asdf"));
            Assert.True(LinConvert.executeUnitTests());
        }

        [Fact]
        public void Hashing_Md5HexAndBase32()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hashing.md5("abc"));
            // A 128-bit digest holds 25 whole 5-bit symbols, and the test expects 25 to work while
            // 26 returns an empty string.
            string b32 = Hashing.md5Base32("abc", 25);
            Assert.Equal(25, b32.Length);
            Assert.Matches("^[0-9a-v]+$", b32);
            // The 8-symbol result must be a prefix of the 25-symbol one for the same input.
            Assert.StartsWith(Hashing.md5Base32("abc", 8), b32);
            Assert.NotEqual(b32, Hashing.md5Base32("abd", 25));
            Assert.Equal("", Hashing.md5Base32("abc", 26));
        }

        [Fact]
        public void DateTimeUtils_RoundTripsMillisecondsSince1970()
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 1, 900, DateTimeKind.Utc);
            // One second plus 900 ms after the epoch gives 1000 + 900 = 1900.
            Assert.Equal(1900, DateTimeUtils.ToUtcMsSince1970(dt));
            Assert.Equal(new DateTime(1969, 12, 31, 23, 59, 59, DateTimeKind.Utc), DateTimeUtils.FromUtcMsSince1970(-1000));
            DateTime local = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Local);
            // A local time is converted to UTC on the way in and comes back as the matching UTC
            // value.
            Assert.Equal(local.ToUniversalTime(), DateTimeUtils.FromUtcMsSince1970(DateTimeUtils.ToUtcMsSince1970(local)));
        }

        [Fact]
        public void Logger_WritesToTheFileOfItsEnum()
        {
            string text = "line " + Guid.NewGuid();
            Logger.getByEnum(Logger.ELogFile.eCsRevitSharedParams).log(text);
            // The two calls with the same text must leave exactly one line ending in a space and
            // that text, so the call passing true adds no such line.
            Logger.getByEnum(Logger.ELogFile.eCsRevitSharedParams).log(text, true);
            string temp = Path.GetTempPath();
            string[] lines = File.ReadAllLines(temp + @"\liNear\log_sharedParams.txt");
            Assert.Single(lines, l => l.EndsWith(" " + text));
            string other = temp + @"\liNear\log_modelCreatorWeb.txt";
            Assert.True(!File.Exists(other) || !File.ReadAllText(other).Contains(text));
        }

        [Fact]
        public void KeepAliveTimer_CleansUpOnlyAfterRunningOut()
        {
            int inits = 0, cleanups = 0;
            string name = "t" + Guid.NewGuid();
            using (new KeepAliveTimer(name, 300, () => inits++, () => cleanups++))
            {
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(100);
                    // Each new instance with the same name, made within 300 ms of the last, keeps
                    // the running timer alive; its own init and cleanup are never run, which the
                    // +10 would reveal.
                    new KeepAliveTimer(name, 300, () => inits++, () => cleanups += 10);
                }
                Assert.Equal(0, cleanups);
                Assert.Equal(1, inits);
                Thread.Sleep(1000);
                Assert.Equal(1, cleanups);
            }
            // Once the earlier timer has cleaned up, the same name starts afresh and runs init
            // again; disposing it before its 200 ms run out leaves cleanup unrun even after 500
            // ms.
            using (new KeepAliveTimer(name, 200, () => inits++, () => cleanups++)) { }
            Thread.Sleep(500);
            Assert.Equal(2, inits);
            Assert.Equal(1, cleanups);
        }

        [Fact]
        public void ScopeCleaner_RunsItsActionOnDispose()
        {
            int runs = 0;
            using (new ScopeCleaner(() => runs++))
                Assert.Equal(0, runs);
            Assert.Equal(1, runs);
        }

        [Fact]
        public void DoubleExtensions_CompareWithAbsoluteToleranceAndWriteInvariant()
        {
            Assert.True(1e-9.IsAlmostZero());
            Assert.False(2e-9.IsAlmostZero());
            Assert.True(1.0.IsAlmostEqual(1.0 + 1e-10));
            // The tolerance is absolute, so values near 1e12 that differ by 1 are not almost
            // equal, small as that difference is relative to their size.
            Assert.False(1e12.IsAlmostEqual(1e12 + 1));
            Assert.True(0.05.IsAlmostEqual(0.0, 0.1));
            Assert.Equal("1.5", 1.5.ToStringInvariant());
            Assert.Equal("1.50", 1.5.ToStringInvariant("F2"));
        }
    }
}
