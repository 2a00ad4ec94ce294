/*
 * Identifies one order by trading date, trader, broker account, strategy, market id and task.
 * LocalId, MarketId and TaskId start at the OrderIdDefinition invalid values, so an unset id can
 * be told apart from a real one.
 */
using System;

namespace Jupiter.BaseLib
{
    /// <summary>
    /// Class OrderInformation
    /// </summary>
    public class OrderInformation
    {
        public DateTime TradingDate { get; set; }
        public String TraderId { get; set; }
        public int LocalId { get; set; } = OrderIdDefinition.InvalidLocalId;
        public String BrokerName { get; set; }
        public String AccountNo { get; set; }
        public String StrategyName { get; set; }
        public string MarketId { get; set; } = OrderIdDefinition.InvalidMarketId;
        public DateTime? UpdateTime { get; set; }
        public int TaskId { get; set; } = OrderIdDefinition.InvalidTaskId;
    }
}
