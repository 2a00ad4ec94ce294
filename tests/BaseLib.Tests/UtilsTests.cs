/*
 * Checks the static helpers in Utils. They cover the exchange and kind of an instrument code, id
 * normalization, order volume rules, rounding down, a name cache, double comparison, account ids
 * and path templates, emptiness checks, the local address and log cleanup, plus one LoggerManager
 * write. The log cleanup test works in its own temporary directory. The logger test reads the logs
 * folder under the app base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Jupiter.BaseLib.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ExchangeIsTakenFromSuffixThenPrefix()
        {
            // An explicit suffix wins over the code, so 000001.SH is Shanghai and 600000.SZ is
            // Shenzhen; without a suffix the leading digits decide, and a five-digit code matches
            // neither exchange.
            Assert.True(Utils.IsShanghaiExchangeInstrument("000001.SH"));
            Assert.True(Utils.IsShanghaiExchangeInstrument("600000"));
            Assert.True(Utils.IsShanghaiExchangeInstrument("510300"));
            Assert.False(Utils.IsShanghaiExchangeInstrument("000001"));
            Assert.False(Utils.IsShanghaiExchangeInstrument("60000"));

            Assert.True(Utils.IsShenzhenExchangeInstrument("600000.SZ"));
            Assert.True(Utils.IsShenzhenExchangeInstrument("300750"));
            Assert.True(Utils.IsShenzhenExchangeInstrument("159919"));
            Assert.False(Utils.IsShenzhenExchangeInstrument("600000"));
            Assert.False(Utils.IsShenzhenExchangeInstrument("00001"));
        }

        [Fact]
        public void NormalizeAddsTheExchangeSuffixToSixDigitCodesOnly()
        {
            // Only six-digit codes of a known exchange get a suffix; 999999 stays bare, and an id
            // that already has a suffix is left as is, even by the Shenzhen variant.
            Assert.Equal("600000.SH", Utils.NormalizeInstrumentId("600000"));
            Assert.Equal("000001.SZ", Utils.NormalizeInstrumentId("000001"));
            Assert.Equal("999999", Utils.NormalizeInstrumentId("999999"));
            Assert.Equal("600000.SH", Utils.NormalizeInstrumentId("600000.SH"));
            Assert.Equal("000001.SH", Utils.NormalizeShanghaiInstrumentId("000001"));
            Assert.Equal("600000.SZ", Utils.NormalizeShenzhenInstrumentId("600000"));
            Assert.Equal("600000.SH", Utils.NormalizeShenzhenInstrumentId("600000.SH"));
        }

        [Fact]
        public void KindsAreTakenFromTheCodePrefix()
        {
            // Kind checks go by the code prefix and also accept suffixed ids such as 159919.SZ.
            Assert.True(Utils.IsETFInstrument("510300"));
            Assert.True(Utils.IsETFInstrument("159919.SZ"));
            Assert.False(Utils.IsETFInstrument("600000"));
            Assert.True(Utils.IsRepoInstrument("204001"));
            Assert.True(Utils.IsRepoInstrument("131810"));
            Assert.False(Utils.IsRepoInstrument("600000"));
            Assert.True(Utils.IsBondInstrument("110030"));
            Assert.True(Utils.IsBondInstrument("128001"));
            Assert.False(Utils.IsBondInstrument("600000"));
            Assert.True(Utils.IsStarInstrument("688001"));
            Assert.False(Utils.IsStarInstrument("600000"));
        }

        /// <summary>
        /// Traced: stock 600000 needs 100 in steps of 100; STAR 688001 needs at least 200 but moves
        /// by 100; repo 204001 needs 100 in steps of 1; bond 110030 and repo 131810 use 10 and 10.
        /// </summary>
        [Theory]
        [InlineData("600000", 100, 100)]
        [InlineData("110030", 10, 10)]
        [InlineData("688001", 200, 100)]
        [InlineData("131810", 10, 10)]
        [InlineData("204001", 100, 1)]
        public void OrderVolumeRulesFollowTheKind(string instrumentId, int minimumVolume, int volumeBase)
        {
            Assert.Equal(minimumVolume, Utils.GetMinimumOrderVolume(instrumentId));
            Assert.Equal(volumeBase, Utils.GetVolumeBase(instrumentId));
        }

        [Fact]
        public void FloorToRoundsDownToTheBase()
        {
            // The remainder is dropped: 1234 gives 1200, an exact multiple stays the same, and a
            // value below the base gives 0.
            Assert.Equal(1200, Utils.FloorTo(1234, 100));
            Assert.Equal(1200, Utils.FloorTo(1200, 100));
            Assert.Equal(0, Utils.FloorTo(99, 100));
        }

        [Fact]
        public void InstrumentNameIsKeptOnceAndEmptyNamesAreIgnored()
        {
            // The name cache is static, so this code is used by no other test; an empty name is
            // not stored, and the first real name is kept over later ones.
            Assert.Null(Utils.GetInstrumentName("601398"));
            Utils.AddInstrumentName("601398", "");
            Assert.Null(Utils.GetInstrumentName("601398"));
            Utils.AddInstrumentName("601398", "工商银行");
            Utils.AddInstrumentName("601398", "other");
            Assert.Equal("工商银行", Utils.GetInstrumentName("601398"));
        }

        [Fact]
        public void DoublesCompareWithinTheTolerance()
        {
            // 0.1 + 0.2 is not exactly 0.3 in binary but falls within the default tolerance; a
            // difference of 1e-5 falls outside the default yet inside an explicit 1e-4.
            Assert.True(Utils.IsEqualDouble(0.1 + 0.2, 0.3));
            Assert.False(Utils.IsEqualDouble(1.0, 1.00001));
            Assert.True(Utils.IsEqualDouble(1.0, 1.00001, 1e-4));
        }

        [Fact]
        public void AccountIdsEmptinessAndPaths()
        {
            Assert.Equal("弈泰.A1", Utils.MakeAccountId("弈泰", "A1"));
            // Null and zero-length collections count as empty, including arrays and lazy sequences
            // such as Enumerable.Range and Enumerable.Empty.
            Assert.True(Utils.CheckEmpty((List<int>)null));
            Assert.True(Utils.CheckEmpty(new List<int>()));
            Assert.False(Utils.CheckEmpty(new List<int> { 1 }));
            Assert.True(Utils.CheckEmpty((Array)new int[0]));
            Assert.False(Utils.CheckEmpty(Enumerable.Range(0, 1)));
            Assert.True(Utils.CheckEmpty(Enumerable.Empty<int>()));
            // The {broker_name} and {account_no} placeholders take the two arguments in order.
            Assert.Equal("/files/弈泰/A1/orders.csv", Utils.ParseRegexPath("/files/{broker_name}/{account_no}/orders.csv", "弈泰", "A1"));
        }

        [Fact]
        public void LocalIpAddressIsAnIPv4Address()
        {
            // Only the address family is checked, since the actual address depends on the machine.
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(Utils.GetLocalIPAddress()).AddressFamily);
        }

        [Fact]
        public void ClearLogFileDeletesOnlyOldMatchingFiles()
        {
            // A unique temp directory keeps real logs out of reach. With a three-day limit, the
            // 10- and 366-day-old .txt files go and the one-day-old one stays; the old .dat file
            // stays because the pattern does not match it.
            string dir = Path.Combine(Path.GetTempPath(), "baselib-logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string oldLog = Path.Combine(dir, "old.txt");
            string recentLog = Path.Combine(dir, "recent.txt");
            string oldOther = Path.Combine(dir, "old.dat");
            string yearOldLog = Path.Combine(dir, "year_old.txt");
            foreach (string file in new[] { oldLog, recentLog, oldOther, yearOldLog })
            {
                File.WriteAllText(file, "x");
            }
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(yearOldLog, DateTime.Now.AddDays(-366));
            File.SetLastWriteTime(oldOther, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(recentLog, DateTime.Now.AddDays(-1));

            Utils.ClearLogFile(dir, "*.txt", 3);

            Assert.False(File.Exists(oldLog));
            Assert.False(File.Exists(yearOldLog));
            Assert.True(File.Exists(recentLog));
            Assert.True(File.Exists(oldOther));
            // Passed the file path itself with a one-day limit, the one-day-old file is deleted
            // too.
            Utils.ClearLogFile(recentLog, "*.txt", 1);
            Assert.False(File.Exists(recentLog));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LoggerWritesToItsOwnFileAfterFlush()
        {
            string message = "logger test " + Guid.NewGuid();
            // The logger named unit writes to logs/unit.txt under the app base directory, and
            // |INFO| comes right before the message text.
            LoggerManager.Instance.GetLogger("unit").Info(message);
            LoggerManager.Instance.Flush();
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs", "unit.txt"));
            Assert.Contains("|INFO|" + message, text);
        }
    }
}
