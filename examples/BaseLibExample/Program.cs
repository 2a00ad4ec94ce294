/*
 * Walks through the BaseLib singletons in one pass. ConfigCenter is initialized and then read for
 * accounts, traders, privileges and price formats. The first trader is chosen and the trader
 * environment is set up. An order and a T0 task are then recorded against freshly fetched local
 * ids. Finally, trading data, preferences and logs are written out.
 */
using System;
using System.Collections.Generic;

namespace Jupiter.BaseLib.Example
{
    /// <summary>
    /// Uses BaseLib the way the trading platform does: configuration, trader environment, orders and a T0 task.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ConfigCenter configCenter = ConfigCenter.Instance;
            // Init is called before any config center property below is read.
            configCenter.Init();
            Console.WriteLine($"{configCenter.AppName} {configCenter.Version}");

            foreach (TradeAccountDisplayInfo info in configCenter.TradeAccountDisplayInfoList)
            {
                AccountConfig accountConfig = configCenter.GetTradeAccountConfig(info.AccountId);
                // FrontConfig and ApiCommonConfig are read through ?., so an account lacking
                // either prints blanks instead of throwing; accountConfig itself is dereferenced
                // directly.
                Console.WriteLine($"account {info.AccountId} ({info.Desc}): front {accountConfig.FrontConfig?.Desc} {accountConfig.FrontConfig?.DetailInfo}, common {accountConfig.ApiCommonConfig?.DetailInfo}");
            }
            List<string> traderIds = configCenter.AvailableTraderIdList;
            Console.WriteLine("traders: " + string.Join(", ", traderIds));
            // traderIds[0] throws ArgumentOutOfRangeException when no trader is available; the
            // same first trader is reused at the preference step below.
            TraderPrivilege privilege = configCenter.GetTraderPrivilege(traderIds[0]);
            Console.WriteLine($"{privilege.TraderId} may trade: " + string.Join(", ", privilege.accountNoList));
            Console.WriteLine("price format of 510300: " + configCenter.GetInstrumentPriceFormat("510300").OrderPriceFormat);
            Console.WriteLine("price format of 600000: " + configCenter.GetInstrumentPriceFormat("600000").OrderPriceFormat);

            // The chosen trader id is placed in the preference section before InitTraderEnv runs.
            configCenter.PreferenceConfigSection.TraderId = traderIds[0];
            TradingDataHandler tradingDataHandler = TradingDataHandler.Instance;
            Console.WriteLine("trader environment ready: " + tradingDataHandler.InitTraderEnv());
            int localId = tradingDataHandler.FetchLocalId();
            // A second id is drawn so that the task's order has a local id separate from the plain
            // order recorded below.
            int taskOrderLocalId = tradingDataHandler.FetchLocalId();
            Console.WriteLine($"local ids: {localId}, {taskOrderLocalId}");

            string accountNo = privilege.accountNoList[0];
            tradingDataHandler.UpdateOrderInformation(new OrderInformation { LocalId = localId, BrokerName = "弈泰", AccountNo = accountNo, MarketId = "M0001" });
            // The lookup key is built from the same broker name and account number, and the same
            // market id M0001, that the order update just recorded.
            tradingDataHandler.GetCorrespondingLocalId(Utils.MakeAccountId("弈泰", accountNo), "M0001", out int foundLocalId);
            Console.WriteLine($"market id M0001 belongs to local id {foundLocalId}");

            var task = new T0Task(new TraderTask { TaskId = 1, InstrumentId = "SH600000", BrokerName = "弈泰", AccountNo = accountNo, Direction = "buy", TaskVolume = 1000, StrategyName = "t0" });
            // One local id carries an insert of 500 and then a transaction of 200; the next line
            // prints the volumes the task derives from them.
            task.RecordOrderForInsert(taskOrderLocalId, 500);
            task.RecordOrderForTransaction(taskOrderLocalId, 200, 2000.0);
            Console.WriteLine($"task {task.UniqueId}: traded {task.TradedVolume} at {task.TradedPrice}, frozen {task.FrozenVolume}, remaining {task.RemainVolume}");

            tradingDataHandler.SaveTradingData(true);
            configCenter.SavePreferenceConfig();
            LoggerManager.Instance.Flush();
        }
    }
}
