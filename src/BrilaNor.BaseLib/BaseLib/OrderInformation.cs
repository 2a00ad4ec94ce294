/*
 * Carries one order's state as stored in the order_information table, where the data context keys
 * it by TradingDate, TraderId and LocalId and gives snake_case columns only to the identifying
 * fields. The Symbol and Msg aliases both resolve to string.
 */
using Msg = System.String;
using Symbol = System.String;
using Type = System.Byte;

namespace Jupiter {
    using System;

    public class OrderInformation {
        public DateTime      TradingDate { get; set; }
        public string        TraderId    { get; set; }
        /// <summary>
        /// This is part of the table key, so it only needs to be unique for one trader on one
        /// trading date.
        /// </summary>
        public int           LocalId     { get; set; }
        /// <summary>
        /// UpsertOrderInformation overwrites this with the local time of the write, so any value
        /// set before then is lost.
        /// </summary>
        public DateTime?     UpdateTime  { get; set; }   // 报单回报时间
        public Byte          Status      { get; set; }
        public Symbol        Symbol      { get; set; }
        public Byte          OrderType   { get; set; }
        public double        Price       { get; set; }
        public string        BrokerName  { get; set; }
        public string        AccountNo   { get; set; }
        /// <summary>
        /// OrderIdDefinition.IsValidMarketId treats null, empty and "-1" as having no market id.
        /// </summary>
        public string        MarketId    { get; set; }
        public int           OrderQty    { get; set; }
        public int           TradedQty   { get; set; }
        public double        TradedAmount  { get; set; }
        public int           CancelQty   { get; set; }
        public Byte          Direction   { get; set; }
        public Byte          OpenClose   { get; set; }
        /// <summary>
        /// Links the order to a TraderTask; T0Task.RecordOrderForInsert sets it when an order is
        /// bound to a task.
        /// </summary>
        public int           TaskId      { get; set; }
        public string        StrategyName   { get; set; }
        public Msg           Msg            { get; set; }
        public Byte          ErrorCode      { get; set; }
        public int           CumCancelQty   { get; set; }
        public int           NewOrderQty    { get; set; }
        public double        NewOrderPrice  { get; set; }
        public int           NewMyOrderQty  { get; set; }
    }
}
