/*
 * Tracks progress on one trader task: how much of TaskVolume is traded, how much is frozen by live
 * orders and how much remains. RecordOrderForInsert binds an order by local id, freezes its volume
 * and asks TradingDataHandler to link the order to the task. RecordOrderForTransaction moves
 * filled volume from frozen to traded, updates the average price and pushes the task to
 * TradingDataHandler. A cancel or error then releases the unfilled rest. Traded figures live on
 * the wrapped TraderTask, which is reset to zero on construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;

namespace Jupiter.BaseLib
{
    public class T0Task
    {
        public TraderTask Task { get; }
        public string AccountId { get; }
        public string UniqueId { get; }
        public string InstrumentId { get; }

        public string BrokerName { get { return Task.BrokerName; } }
        public string AccountNo { get { return Task.AccountNo; } }
        public string StrategyName { get { return Task.StrategyName; } }
        /// <summary>
        /// This writes through to the wrapped TraderTask, so the object handed to
        /// TradingDataHandler carries the latest fill figures.
        /// </summary>
        public int TradedVolume { get { return Task.TradedVolume; } private set { Task.TradedVolume = value; } }
        public double TradedPrice { get { return Task.TradedPrice; } private set { Task.TradedPrice = value; } }
        public int FrozenVolume { get; private set; }
        /// <summary>
        /// Example: TaskVolume 1000, traded 300 and frozen 200 give 500 remaining.
        /// </summary>
        public int RemainVolume { get { return (Task.TaskVolume - TradedVolume - FrozenVolume); } }
        public double TradedAmount { get; private set; }

        /// <summary>
        /// Instrument comes first: instrument "X", account "A" and direction "D" give "X|A|D".
        /// </summary>
        public static string MakeUniqueId(string accountId, string instrumentId, string direction) {
            return instrumentId + "|" + accountId + "|" + direction;
        }

        // localId -> OrderTradeInfo
        readonly Dictionary<int, OrderTradeInfo> boundOrderInfoMap;
        TradingDataHandler tradingDataHandler_;
        Logger logger_;
        
        public T0Task (TraderTask task) {
            this.logger_ = LoggerManager.Instance.GetLogger("main");
            this.Task = task;
            // The first two characters are the market prefix and the rest is the code. Codes with
            // a prefix other than SH or SZ are kept as they are, and an id shorter than two
            // characters throws.
            string market = task.InstrumentId.Substring(0, 2);

            this.InstrumentId = this.Task.InstrumentId.Substring(2);
            if (market == "SH") {
                this.InstrumentId = Utils.NormalizeShanghaiInstrumentId(this.InstrumentId);
            }
            else if (market == "SZ") {
                this.InstrumentId = Utils.NormalizeShenzhenInstrumentId(this.InstrumentId);
            }

            this.AccountId = Utils.MakeAccountId(task.BrokerName, task.AccountNo);
            this.UniqueId = MakeUniqueId(this.AccountId, this.InstrumentId, this.Task.Direction);

            // Counters start at zero, overwriting any traded volume or price already on the task,
            // so progress counts only fills reported through this object.
            this.FrozenVolume = 0;
            this.TradedAmount = 0;
            this.TradedVolume = 0;
            task.TradedPrice = 0;

            boundOrderInfoMap = new Dictionary<int, OrderTradeInfo>();
            tradingDataHandler_ = TradingDataHandler.Instance;
        }

        /// <summary>记录报单对委托单的绑定关系</summary>
        /// <param name="localId">指令id</param>
        /// <returns>true : 报单对委托单绑定成功; false : 报单对委托单绑定失败</returns>
        public bool RecordOrderForInsert(int localId, int volume) {
            logger_.Trace($"{nameof(T0Task)}|{nameof(RecordOrderForInsert)}|{this.UniqueId}: called, localId => {localId}, volume => {volume}");

            // A repeated local id returns false without freezing its volume again, so FrozenVolume
            // is not double-counted.
            if (!this.boundOrderInfoMap.ContainsKey(localId)) {
                boundOrderInfoMap[localId] = new OrderTradeInfo() { LocalId = localId, OrderVolume = volume};

                this.FrozenVolume += volume;

                logger_.Trace($"{nameof(T0Task)}|{nameof(RecordOrderForInsert)}|{this.UniqueId}: UpdateTraderOrderTaskId, localId => {localId}, Task.TaskId => {this.Task.TaskId}");
                // Only the identifying fields plus TaskId and StrategyName are filled; the handler
                // receives the order-to-task link, not full order state.
                this.tradingDataHandler_.UpdateOrderInformation(new OrderInformation() {
                    BrokerName = this.BrokerName,
                    AccountNo = AccountNo,
                    LocalId = localId,
                    TaskId = this.Task.TaskId,
                    StrategyName = this.StrategyName
                });

                return true;
            }
            return false;
        }

        /// <summary>根据指令回报做进度跟踪</summary>
        /// <param name="localId">报单id</param>
        /// <param name="deltaTradedVolume">成交量增量</param>
        /// <param name="deltaTradeAmount">成交金额增量</param>
        /// <returns>true : 任务信息有更新; false : 不存在更新操作</returns>
        public bool RecordOrderForTransaction(int localId, int deltaTradedVolume, double deltaTradeAmount) {
            logger_.Trace($"{nameof(T0Task)}|{nameof(RecordOrderForTransaction)}|{this.UniqueId}: called, localId => {localId}, deltaTradedVolume => {deltaTradedVolume}");
            // A negative delta is logged and then used as its absolute value, so -100 counts as
            // 100.
            if (deltaTradedVolume < 0) {
                logger_.Error($"{nameof(T0Task)}|{nameof(RecordOrderForTransaction)}|{this.UniqueId}: invalid deltaTradedVolume => {deltaTradedVolume}");
                deltaTradedVolume = Math.Abs(deltaTradedVolume);
            }

            if (deltaTradedVolume == 0) {
                return false;
            }

            if (!this.boundOrderInfoMap.TryGetValue(localId, out OrderTradeInfo order)) {
                logger_.Warn($"{nameof(T0Task)}|{nameof(RecordOrderForTransaction)}|{this.UniqueId}: order not tracked localId => {localId}");
                return false;
            }

            // The check is per order: with OrderVolume 500 and 400 already traded, a delta of 200
            // gives 600 > 500, so it is rejected and nothing changes.
            if (order.TradedVolume + deltaTradedVolume > order.OrderVolume) {
                logger_.Warn($"{nameof(T0Task)}|{nameof(RecordOrderForTransaction)}|{this.UniqueId}: incorrect order traded volume, order.TradedVolume => {order.TradedVolume}, deltaTradedVolume => {deltaTradedVolume}, order.OrderVolume = {order.OrderVolume}");
                return false;
            }

            order.TradedVolume += deltaTradedVolume;

            this.TradedVolume += deltaTradedVolume;
            this.TradedAmount += deltaTradeAmount;
            // This gives a volume-weighted average: 1000 for 100 and then 2100 for 200 give 3100 /
            // 300 ≈ 10.33. TradedVolume is at least the positive delta here, so it is never zero.
            this.TradedPrice = this.TradedAmount / this.TradedVolume;

            this.FrozenVolume -= deltaTradedVolume;

            // The task is pushed after every accepted fill, not batched.
            this.tradingDataHandler_.UpdateT0Task(this);
            logger_.Debug($"{nameof(T0Task)}|{nameof(RecordOrderForTransaction)}|{this.UniqueId}: updated, TradedVolume => {this.TradedVolume}, FrozenVolume = {this.FrozenVolume}");

            return true;
        }

        /// <summary>
        /// remainVolume is subtracted from FrozenVolume as given, with no check against the order's
        /// unfilled volume. The binding stays in the map, so later fills for the same id are still
        /// accepted.
        /// </summary>
        public bool RecordOrderForCancelOrError(int localId, int remainVolume) {
            if (!this.boundOrderInfoMap.ContainsKey(localId)) {
                return false;
            }

            this.FrozenVolume -= remainVolume;
            return true;
        }

        /// <summary>
        /// Holds per-order progress, used to reject fills that would exceed the order's own volume.
        /// </summary>
        private class OrderTradeInfo
        {
            public int LocalId = OrderIdDefinition.InvalidLocalId; // 原始指令ID
            public int OrderVolume;
            public int TradedVolume;
        }       
    }
}
