/*
 * Static helpers shared across the library. They cover a process-wide cache of instrument names
 * and classification of instrument codes by their first characters: exchange, ETF, bond, repo and
 * STAR board. They also give the order volume units that follow from that classification. The rest
 * are small utilities: approximate double comparison, rounding down to a multiple, local IPv4
 * lookup, age-based log deletion, account id building, emptiness checks and path placeholder
 * substitution. Classification looks only at string prefixes and suffixes, and several prefix sets
 * overlap, so the order of checks decides the result.
 */
using RestSharp;
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Collections.Generic;

using ComboDict = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;
using System.Collections.Concurrent;
using System.Linq;

namespace Jupiter.BaseLib
{
    /// <summary>
    /// 工具类，随意添加常用工具
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// First name stored for an id wins; entries are never replaced or removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> InstrumentIdNameDict = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Three-digit prefix tables. Some entries appear in both exchange sets (e.g. "111", "118",
        /// "160"), and the ETF and bond sets share "160", "163" and "184". The exchange and volume
        /// methods resolve these overlaps by the order in which they check.
        /// </summary>
        private static readonly HashSet<string> ShanghaiExchangeInstrumentPrefixSet = new HashSet<string>{"010", "018", "019", "020", "110", "111", "113", "118", "120", "122", "124", "127", "130", "132", "136", "140", "143", "147", "152", "155", "157", "160", "163", "171", "173", "175", "184", "186", "188", "201", "202", "204", "205", "360", "501", "502", "505", "506", "508", "510", "511", "512", "513", "515", "516", "517", "518", "561", "562", "588", "600", "601", "603", "605", "688", "689", "707", "751", "787", "888", "900"};
        private static readonly HashSet<string> ShenzhenExchangeInstrumentPrefixSet = new HashSet<string> { "000", "001", "002", "003", "100", "101", "102", "104", "105", "106","107", "108", "109", "111", "112", "114", "115", "117", "118", "120", "121", "123", "124", "127", "128", "131", "133", "140", "148", "149", "150", "159", "160", "161", "162", "163", "164", "165", "166", "167", "168", "169", "180", "184", "190", "191", "192", "198", "199", "200", "201", "300", "301", "302", "304", "309"};
        private static readonly HashSet<string> ETFInstrumentPrefixSet = new HashSet<string> { "501", "502", "505", "506", "508", "510", "511", "512", "513", "515", "516", "517", "518", "561", "562", "588", "150", "159", "160", "161", "162", "163", "164", "165", "166", "167", "168", "169", "180", "184" };
        private static readonly HashSet<string> BondInstrumentPrefixSet = new HashSet<string> { "010", "018", "019", "020", "110", "111", "113", "118", "120", "122", "124", "127", "130", "132", "136", "140", "143", "147", "152", "155", "157", "160", "163", "171", "173", "175", "184", "186", "188", "201", "202", "205", "751", "888", "100", "101", "102", "104", "105", "106", "107", "108", "109", "111", "112", "114", "115", "117", "118", "120", "121", "123", "124", "127", "128", "133", "148", "149", "190", "191", "192", "198", "199" };
        private static readonly HashSet<string> StarInstrumentPrefixSet = new HashSet<string> { "688", "689" };

        /**
         * 获取证券名称
         */
        public static string GetInstrumentName(string instrumentId)
        {
            string instrumentName;
            // An unknown id leaves instrumentName null, which is what callers get back.
            InstrumentIdNameDict.TryGetValue(instrumentId, out instrumentName);
            return instrumentName;
        }

        /**
         * 添加证券名称
         */
        public static void AddInstrumentName(string instrumentId, string instrumentName)
        {
            if (!string.IsNullOrEmpty(instrumentId) && !string.IsNullOrEmpty(instrumentName))
            {
                // Empty ids or names are never stored, and an existing name is kept.
                if (!InstrumentIdNameDict.ContainsKey(instrumentId))
                {
                    InstrumentIdNameDict.TryAdd(instrumentId, instrumentName);
                }
            }
        }

        /**
         * 判断两个double是否相等
         */
        public static bool IsEqualDouble(double d1, double d2, double max)
        {
            // The comparison is strict: a difference exactly equal to max counts as not equal.
            return Math.Abs(d1 - d2) < max;
        }

        /**
         * 判断两个double是否相等，使用1e-6作为误差值
         */
        public static bool IsEqualDouble(double d1, double d2)
        {
            return IsEqualDouble(d1, d2, 1e-6);
        }

        /**
         * 是否沪市证券(根据证券代码前缀判断)
         */
        public static bool IsShanghaiExchangeInstrument(string instrumentId)
        {
            // Any id ending in "SH" matches at once, e.g. "600000.SH". Otherwise only
            // six-character codes are checked, first by two-digit prefix, then against the
            // three-digit table. Ids shorter than two characters make Substring throw.
            if (instrumentId.Substring(instrumentId.Length - 2) == "SH")
            {
                return true;
            }
            if (instrumentId.Length == 6)
            {
                var prefix = instrumentId.Substring(0, 2);
                if (prefix == "60" || prefix == "68")
                {
                    return true;
                }
                var threePrefix = instrumentId.Substring(0, 3);
                return ShanghaiExchangeInstrumentPrefixSet.Contains(threePrefix);
            }
            return false;
        }

        /**
         * 是否深市证券(根据证券代码前缀判断)
         */
        public static bool IsShenzhenExchangeInstrument(string instrumentId)
        {
            // Same steps as the Shanghai check, with the "SZ" suffix and Shenzhen prefixes. A
            // suffixed ".SH" id is not matched here, because it neither ends in "SZ" nor has six
            // characters.
            if (instrumentId.Substring(instrumentId.Length - 2) == "SZ")
            {
                return true;
            }
            if (instrumentId.Length == 6)
            {
                var prefix = instrumentId.Substring(0, 2);
                if (prefix == "00" || prefix == "30")
                {
                    return true;
                }
                var threePrefix = instrumentId.Substring(0, 3);
                return ShenzhenExchangeInstrumentPrefixSet.Contains(threePrefix);
            }
            return false;
        }
            
        /**
         * 将证券代码补全
         */
        public static string NormalizeInstrumentId(string instrumentId)
        {
            // Shanghai is tested first, so a six-character code whose prefix is in both tables,
            // such as one starting "111", gets ".SH". Codes matching neither exchange, and ids
            // that are not six characters long, come back unchanged.
            if (instrumentId.Length == 6)
            {
                if (IsShanghaiExchangeInstrument(instrumentId))
                {
                    instrumentId += ".SH";
                }
                else if (IsShenzhenExchangeInstrument(instrumentId))
                {
                    instrumentId += ".SZ";
                }
            }
            return instrumentId;
        }

        /**
         * 将上交所证券代码补全
         */
        public static string NormalizeShanghaiInstrumentId(string instrumentId)
        {
            // The suffix is added to any six-character id with no prefix check; already-suffixed
            // ids are longer and stay as they are.
            if (instrumentId.Length == 6)
            {
                instrumentId += ".SH";
            }
            return instrumentId;
        }

        /**
         * 将深交所证券代码补全
         */
        public static string NormalizeShenzhenInstrumentId(string instrumentId)
        {
            if (instrumentId.Length == 6)
            {
                instrumentId += ".SZ";
            }
            return instrumentId;
        }

        /**
         * 是否是ETF基金
         */
        public static bool IsETFInstrument(string instrumentId)
        {
            // Only the first three characters are compared, so bare and suffixed ids give the same
            // answer; ids shorter than three characters throw.
            return ETFInstrumentPrefixSet.Contains(instrumentId.Substring(0, 3));
        }

        /**
         * 是否是国债逆回购
         */
        public static bool IsRepoInstrument(string instrumentId)
        {
            // Only the prefixes "204" and "131" count as repo.
            var prefix = instrumentId.Substring(0, 3);
            if (prefix == "204" || prefix == "131")
            {
                return true;
            }
            return false;
        }

        /**
         * 是否是债券
         */
        public static bool IsBondInstrument(string instrumentId)
        {
            return BondInstrumentPrefixSet.Contains(instrumentId.Substring(0, 3));
        }

        /**
         * 是否是科创板证券
         */
        public static bool IsStarInstrument(string instrumentId)
        {
            return StarInstrumentPrefixSet.Contains(instrumentId.Substring(0, 3));
        }

        /**
         * 获取此证券在报单时量的最小单位
         */
        public static int GetMinimumOrderVolume(string instrumentId)
        {
            // The bond check runs before STAR and repo, and anything else gets 100. E.g. "688001"
            // gives 200. A "131" code is repo and in the Shenzhen table, so it gives 10; a "204"
            // code is repo but not Shenzhen, so it gives 100.
            int volume = 100;
            if (IsBondInstrument(instrumentId))
            {
                volume = 10;
            }
            else if (IsStarInstrument(instrumentId))
            {
                volume = 200;
            }
            else if (IsRepoInstrument(instrumentId))
            {
                if (IsShenzhenExchangeInstrument(instrumentId))
                {
                    volume = 10;
                }
                else
                {
                    volume = 100;
                }
            }
            return volume;
        }

        /**
         * 获取此证券在报单时量的单位基数
         */
        public static int GetVolumeBase(string instrumentId)
        {
            // Same check order as GetMinimumOrderVolume but without a STAR case, so STAR codes use
            // 100. For repo codes that are not Shenzhen the base is 1 while the minimum is 100.
            int volume = 100;
            if (IsBondInstrument(instrumentId))
            {
                volume = 10;
            }
            else if (IsRepoInstrument(instrumentId))
            {
                if (IsShenzhenExchangeInstrument(instrumentId))
                {
                    volume = 10;
                }
                else
                {
                    volume = 1;
                }
            }
            return volume;
        }

        public  static int FloorTo(int value, int baseValue)
        {
            // Rounds toward zero to a multiple of baseValue, e.g. 250 with base 100 gives 200, and
            // -250 gives -200. A baseValue of 0 throws DivideByZeroException.
            if (value % baseValue != 0)
            {
                return (value / baseValue) * baseValue;
            }
            return value;
        }

        /**
         * 获取本机Ip地址
         */
        public static String GetLocalIPAddress()
        {
            // Returns the first IPv4 address the host name resolves to, in DNS order; IPv6
            // addresses are skipped, and it throws if none is found.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /**
         * 清理log文件
         */
        public static void ClearLogFile(string rootPath, string pattern, int reservedDays)
        {
            // Nothing is deleted while a debugger is attached.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return;
            }

            if (!File.Exists(rootPath) && !Directory.Exists(rootPath))
            {
                return;
            }

            // rootPath may be a single file, where pattern is ignored, or a directory, where only
            // files matching pattern at its top level are considered.
            var attr = File.GetAttributes(rootPath);
            string[] fileEntries = null;
            if (attr.HasFlag(FileAttributes.Directory))
            {
                fileEntries = Directory.GetFiles(rootPath, pattern);
            }
            else
            {
                fileEntries = new string[] { rootPath };
            }

            var currentDateTime = DateTime.Now;
            foreach (string filePath in fileEntries)
            {
                DateTime fileDateTime = File.GetLastWriteTime(filePath);
                // Age is counted in calendar days from the date parts only. E.g. with reservedDays
                // 7, a file last written seven calendar days ago is deleted whatever its time of
                // day; with 0, today's files go too.
                var deltaDayOfYear = (currentDateTime.Date - fileDateTime.Date).Days;
                if (deltaDayOfYear >= reservedDays)
                {
                    try
                    {
                        // Delete failures are ignored so one locked file does not stop the rest.
                        File.Delete(filePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /**
         * 构造账户Id
         */
        public static string MakeAccountId(string broker, string accountNo)
        {
            // Broker and account number joined by a dot, e.g. "B" and "123" give "B.123";
            // TradingDataHandler uses this to key orders by account.
            return broker + "." + accountNo;
        }

        /**
         * 检查集合是否为空
         */
        public static bool CheckEmpty<T>(IEnumerable<T> collection)
        {
            // Null and empty both count as empty; List and array arguments pick the more specific
            // overloads below, which avoid enumerating.
            return collection == null || !collection.Any();
        }

        /**
         * 检查集合是否为空
         */
        public static bool CheckEmpty<T>(List<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /**
         * 检查数组是否为空
         */
        public static bool CheckEmpty(Array collection)
        {
            return collection == null || collection.Length == 0;
        }

        public static string ParseRegexPath(string originPath, string brokerName, string accountNo)
        {
            // Every occurrence of the literal placeholders "{broker_name}" and "{account_no}" is
            // replaced, and any other text is kept.
            return originPath.Replace("{broker_name}", brokerName).Replace("{account_no}", accountNo);
        }
    }
}
