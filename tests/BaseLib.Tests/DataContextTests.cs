/*
 * Writes rows through RenberexStockTradingDataContext and RenberexAccountsContext and reads them
 * back through each context's query methods. A fresh context does each read, so the values come
 * from the database and not from entities the first context already tracks. Each test instance
 * gets a random 12-character key, used as a trader id or an account number, so rows from repeated
 * runs or from other tests do not collide even though nothing is deleted. TradingDate is a fixed
 * day. Rows for the next day or for another trader are added to check that the queries leave them
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Jupiter.BaseLib.Tests
{
    /// <summary>
    /// The data contexts against MariaDB (test.sh creates the databases from sql/ and sets RENBEREX_DB_CONNECTION).
    /// Each test uses keys of its own, so runs do not meet.
    /// </summary>
    public class DataContextTests
    {
        private static readonly DateTime TradingDate = new DateTime(2026, 12, 10);
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own key: the first 12
        /// hex digits of a GUID.
        /// </summary>
        private readonly string key_ = Guid.NewGuid().ToString("N").Substring(0, 12);

        private static TraderTask MakeTask(string traderId, DateTime tradingDate, int taskId)
        {
            // Only trader, date and task id vary, so tests tell tasks apart by TaskId and compare
            // read values against fixed ones such as 1000 and t0.
            return new TraderTask { TraderId = traderId, TradingDate = tradingDate, TaskId = taskId, InstrumentId = "SH600000", BrokerName = "弈泰", AccountNo = "A1", Direction = "buy", TaskVolume = 1000, StrategyName = "t0" };
        }

        [Fact]
        public void TradersAndStrategyConfigsAreRead()
        {
            using (var context = new RenberexStockTradingDataContext())
            {
                context.TraderSet.Add(new Trader { TraderId = key_, LocalIdMinPrefix = 4, LocalIdMaxPrefix = 5 });
                context.StrategyConfigSet.Add(new StrategyConfig { BrokerName = "弈泰", AccountNo = key_, MuXing = 1 });
                context.SaveChanges();
            }
            using (var context = new RenberexStockTradingDataContext())
            {
                // GetAllTrader returns every trader in the table, so the row is picked out by
                // key_, and Assert.Single requires exactly one match.
                Trader trader = Assert.Single(context.GetAllTrader(), i => i.TraderId == key_);
                Assert.Equal(4, trader.LocalIdMinPrefix);
                Assert.Equal(5, trader.LocalIdMaxPrefix);
                Assert.Equal(1, Assert.Single(context.GetAllStrategyConfig(), i => i.AccountNo == key_).MuXing);
            }
        }

        [Fact]
        public void TraderTasksAreReadByTraderAndDate()
        {
            string otherTrader = key_ + "x";
            using (var context = new RenberexStockTradingDataContext())
            {
                // Of the three tasks for key_, only ids 1 and 2 fall on TradingDate; id 3 is a day
                // later and id 4 belongs to another trader, so both must be filtered out.
                context.TraderTaskSet.AddRange(MakeTask(key_, TradingDate, 1), MakeTask(key_, TradingDate, 2),
                    MakeTask(key_, TradingDate.AddDays(1), 3), MakeTask(otherTrader, TradingDate, 4));
                context.SaveChanges();
            }
            using (var context = new RenberexStockTradingDataContext())
            {
                List<TraderTask> tasks = context.GetTraderTask(key_, TradingDate);
                // The result order is not assumed, so ids are sorted before comparing; tasks[0] is
                // safe to check because every task has the same instrument and volume.
                Assert.Equal(new[] { 1, 2 }, tasks.Select(i => i.TaskId).OrderBy(i => i));
                Assert.Equal("SH600000", tasks[0].InstrumentId);
                Assert.Equal(1000, tasks[0].TaskVolume);
            }
        }

        [Fact]
        public void OrderInformationIsInsertedThenUpdatedAndRead()
        {
            var first = new OrderInformation { TradingDate = TradingDate, TraderId = key_, LocalId = 100001, BrokerName = "弈泰", AccountNo = "A1" };
            var second = new OrderInformation { TradingDate = TradingDate, TraderId = key_, LocalId = 100002, BrokerName = "弈泰", AccountNo = "A1", MarketId = "M2" };
            using (var context = new RenberexStockTradingDataContext())
            {
                // The upsert returns an affected-row count, 2 for two new rows, and sets
                // UpdateTime on the objects passed in.
                Assert.Equal(2, context.UpsertOrderInformation(new List<OrderInformation> { first, second }));
                Assert.NotNull(first.UpdateTime);
                first.MarketId = "M1";
                first.TaskId = 9;
                first.StrategyName = "t0";
                // Upserting the same order again changes its row instead of adding one; the count
                // of 2 read back below confirms no third row appeared.
                Assert.True(context.UpsertOrderInformation(new List<OrderInformation> { first }) > 0);
            }
            using (var context = new RenberexStockTradingDataContext())
            {
                // Two rows on TradingDate and none on the next day; the HashSet overload narrows
                // the read to local id 100001.
                Assert.Equal(2, context.GetOrderInformation(key_, TradingDate).Count);
                Assert.Empty(context.GetOrderInformation(key_, TradingDate.AddDays(1)));
                OrderInformation read = Assert.Single(context.GetOrderInformation(key_, TradingDate, new HashSet<int> { 100001 }));
                Assert.Equal("M1", read.MarketId);
                Assert.Equal(9, read.TaskId);
                Assert.Equal("t0", read.StrategyName);
                Assert.NotNull(read.UpdateTime);
            }
        }

        [Fact]
        public void TaskUpsertChangesOnlyTradedInfo()
        {
            using (var context = new RenberexStockTradingDataContext())
            {
                context.TraderTaskSet.Add(MakeTask(key_, TradingDate, 1));
                context.SaveChanges();
            }
            // Same keys as the stored task, but TaskVolume and StrategyName differ; only the
            // traded fields and UpdateTime are expected to change, so 1000 and t0 stay.
            TraderTask traded = MakeTask(key_, TradingDate, 1);
            traded.TaskVolume = 5;
            traded.StrategyName = "other";
            traded.TradedVolume = 300;
            traded.TradedPrice = 10.5;
            using (var context = new RenberexStockTradingDataContext())
            {
                Assert.True(context.UpsertTraderTaskTradedInfo(new List<TraderTask> { traded }) > 0);
            }
            using (var context = new RenberexStockTradingDataContext())
            {
                TraderTask read = Assert.Single(context.GetTraderTask(key_, TradingDate));
                Assert.Equal(300, read.TradedVolume);
                Assert.Equal(10.5, read.TradedPrice);
                Assert.NotNull(read.UpdateTime);
                Assert.Equal(1000, read.TaskVolume);
                Assert.Equal("t0", read.StrategyName);
            }
        }

        [Fact]
        public void AccountsAndApiConfigsAreRead()
        {
            using (var context = new RenberexAccountsContext())
            {
                context.AccountInformationSet.Add(new AccountInformation { BrokerName = "弈泰", AccountNo = key_, ApiType = "iwin", Desc = "main", FrontTag = "外网", DetailInfo = "{}" });
                // ExecuteSqlRaw runs at once, before SaveChanges, and turns {0} and {1} into
                // parameters; desc is in backticks because DESC is a reserved word in MariaDB.
                context.Database.ExecuteSqlRaw("INSERT INTO api_config (api_type, account_key, tag, `desc`) VALUES ({0}, {1}, '内网', 'lan'), ({0}, {1}, '外网', 'internet')", "iwin", key_);
                context.SaveChanges();
            }
            using (var context = new RenberexAccountsContext())
            {
                AccountInformation account = Assert.Single(context.GetAllAccountInformation(), i => i.AccountNo == key_);
                Assert.Equal("外网", account.FrontTag);
                // Both api_config rows carry key_ as AccountKey; tags are sorted before comparing
                // because the read order is not fixed.
                Assert.Equal(new[] { "内网", "外网" }, context.GetAllApiConfig().Where(i => i.AccountKey == key_).Select(i => i.Tag).OrderBy(i => i));
            }
        }
    }
}
