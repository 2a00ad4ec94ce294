/*
 * Drives TradingDataHandler.Instance through one trader session using the preferences loaded by
 * the shared fixture, and checks the plain types OrderIdDefinition and T0Task. The session test
 * needs T1 as a configured trader and relies on the fixture having cleared the data directory. It
 * changes TraderId on the shared preference object and leaves it set to T1.
 */
using System;
using System.IO;
using Xunit;

namespace Jupiter.BaseLib.Tests
{
    [Collection("ConfigApi")]
    public class TradingDataHandlerTests
    {
        private readonly TradingDataHandler handler_ = TradingDataHandler.Instance;

        [Fact]
        public void TraderEnvironmentGivesLocalIdsConnectsOrdersAndKeepsTheIndex()
        {
            PreferenceConfig preference = ConfigCenter.Instance.PreferenceConfigSection;
            preference.TraderId = "nobody";
            // A trader id without privileges makes InitTraderEnv return false; T1 succeeds and
            // gets a per-day directory under data/T1/yyyyMMdd.
            Assert.False(handler_.InitTraderEnv());

            preference.TraderId = "T1";
            Assert.True(handler_.InitTraderEnv());
            string dataDirectory = Path.Combine(Environment.CurrentDirectory, "data", "T1", DateTime.Now.ToString("yyyyMMdd"));
            Assert.True(Directory.Exists(dataDirectory));

            int firstLocalId = handler_.FetchLocalId();
            // Local ids lie in 100000–299999 and rise by one per fetch; CheckIsLocal treats both
            // ends of that range as inclusive.
            Assert.InRange(firstLocalId, 100000, 299999);
            Assert.Equal(firstLocalId + 1, handler_.FetchLocalId());
            Assert.True(handler_.CheckIsLocal(299999));
            Assert.False(handler_.CheckIsLocal(99999));
            Assert.False(handler_.CheckIsLocal(300000));

            int withMarketId = handler_.FetchLocalId();
            int marketIdLater = handler_.FetchLocalId();

            // withMarketId has its market id from the first update. marketIdLater has none at
            // first, so M2 is not found until its third update. Local id 5 is outside the local
            // range, so M5 is expected to stay unindexed.
            handler_.UpdateOrderInformation(new OrderInformation { LocalId = withMarketId, BrokerName = "弈泰", AccountNo = "A2", MarketId = "M1" });
            handler_.UpdateOrderInformation(new OrderInformation { LocalId = marketIdLater, BrokerName = "弈泰", AccountNo = "A2" });
            Assert.False(handler_.GetCorrespondingLocalId("弈泰.A2", "M2", out _));
            handler_.UpdateOrderInformation(new OrderInformation { LocalId = marketIdLater, BrokerName = "弈泰", AccountNo = "A2", MarketId = "M2" });
            handler_.UpdateOrderInformation(new OrderInformation { LocalId = 5, BrokerName = "弈泰", AccountNo = "A2", MarketId = "M5" });

            Assert.True(handler_.GetCorrespondingLocalId("弈泰.A2", "M1", out int localId));
            Assert.Equal(withMarketId, localId);
            Assert.True(handler_.GetCorrespondingLocalId("弈泰.A2", "M2", out localId));
            Assert.Equal(marketIdLater, localId);
            // The index is keyed by account id as well, so M1 under A1 misses until a connection
            // is added by hand; 42 is kept even though it is outside the local range.
            Assert.False(handler_.GetCorrespondingLocalId("弈泰.A1", "M1", out _));
            Assert.False(handler_.GetCorrespondingLocalId("弈泰.A2", "M5", out _));

            handler_.AddMarketIdLocalIdConnection("弈泰.A1", "M1", 42);
            Assert.True(handler_.GetCorrespondingLocalId("弈泰.A1", "M1", out localId));
            Assert.Equal(42, localId);

            // The saved index is the last fetched id, marketIdLater. A second InitTraderEnv reads
            // it and skips ahead 3000, so 100003 saved gives 103004 next.
            handler_.SaveTradingData(true);
            Assert.Equal(marketIdLater.ToString(), File.ReadAllText(Path.Combine(dataDirectory, "local_id_index.txt")).Trim());
            Assert.True(handler_.InitTraderEnv());
            Assert.Equal(marketIdLater + 3000 + 1, handler_.FetchLocalId());
        }

        [Fact]
        public void OrderIdDefinitionTellsValidIds()
        {
            Assert.False(OrderIdDefinition.IsValidLocalId(OrderIdDefinition.InvalidLocalId));
            // 0 is a valid local id but not a valid task id; the Invalid constants and a null
            // market id are all rejected.
            Assert.True(OrderIdDefinition.IsValidLocalId(0));
            Assert.False(OrderIdDefinition.IsValidTaskId(0));
            Assert.False(OrderIdDefinition.IsValidTaskId(OrderIdDefinition.InvalidTaskId));
            Assert.True(OrderIdDefinition.IsValidTaskId(7));
            Assert.False(OrderIdDefinition.IsValidMarketId(null));
            Assert.False(OrderIdDefinition.IsValidMarketId(OrderIdDefinition.InvalidMarketId));
            Assert.True(OrderIdDefinition.IsValidMarketId("M1"));
        }

        [Fact]
        public void T0TaskTracksFrozenAndTradedVolume()
        {
            // SZ000001 becomes 000001.SZ, and UniqueId joins instrument, account id and direction
            // with bars. The input TradedVolume of 50 does not lower RemainVolume, which starts at
            // 1000.
            var task = new T0Task(new TraderTask { TaskId = 7, InstrumentId = "SZ000001", BrokerName = "弈泰", AccountNo = "A1", Direction = "buy", TaskVolume = 1000, StrategyName = "t0", TradedVolume = 50 });
            Assert.Equal("000001.SZ", task.InstrumentId);
            Assert.Equal("000001.SZ|弈泰.A1|buy", task.UniqueId);
            Assert.Equal(1000, task.RemainVolume);

            // Order 1 freezes 300, and recording the same order again is refused: Remain = 1000 -
            // 300 = 700.
            Assert.True(task.RecordOrderForInsert(1, 300));
            Assert.False(task.RecordOrderForInsert(1, 300));
            Assert.Equal(300, task.FrozenVolume);
            Assert.Equal(700, task.RemainVolume);

            // Both fills count by size whatever their sign: traded 100 + 100 = 200, average price
            // (1000 + 1100) / 200 = 10.5, frozen 300 - 200 = 100. The total replaces the 50 in
            // Task.TradedVolume.
            Assert.True(task.RecordOrderForTransaction(1, 100, 1000.0));
            Assert.True(task.RecordOrderForTransaction(1, -100, 1100.0));
            Assert.Equal(200, task.TradedVolume);
            Assert.Equal(10.5, task.TradedPrice, 6);
            Assert.Equal(100, task.FrozenVolume);
            Assert.Equal(200, task.Task.TradedVolume);

            // Each is refused: 101 exceeds the 100 still frozen for order 1, order 2 was never
            // recorded, and a zero fill is rejected; TradedVolume stays 200.
            Assert.False(task.RecordOrderForTransaction(1, 101, 1000.0));
            Assert.False(task.RecordOrderForTransaction(2, 10, 100.0));
            Assert.False(task.RecordOrderForTransaction(1, 0, 0.0));
            Assert.Equal(200, task.TradedVolume);

            Assert.False(task.RecordOrderForCancelOrError(2, 100));
            // Cancelling order 1 frees its last 100, so Remain = 1000 - 200 traded = 800.
            Assert.True(task.RecordOrderForCancelOrError(1, 100));
            Assert.Equal(0, task.FrozenVolume);
            Assert.Equal(800, task.RemainVolume);
        }
    }
}
