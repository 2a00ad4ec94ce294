/*
 * Records one task assigned to a trader: instrument, account, direction and target volume, plus
 * progress so far as traded volume and price. TaskId starts at the invalid value until a real id
 * is set, matching OrderInformation.TaskId.
 */
using System;

namespace Jupiter.BaseLib
{
	/// <summary>
	/// 交易人任务
	/// </summary>
	public class TraderTask
	{
		public int TaskId { get; set; } = OrderIdDefinition.InvalidTaskId;
		public DateTime? UpdateTime { get; set; }
		public DateTime TradingDate { get; set; }
		public String TraderId { get; set; }
		public String InstrumentId { get; set; }
		public String BrokerName { get; set; }
		public String AccountNo { get; set; }
		public String Direction { get; set; }
		public int TaskVolume { get; set; }
		public int TradedVolume { get; set; }
		public double TradedPrice { get; set; }
		public String StrategyName { get; set; }
		public String Tasker { get; set; }
	}
}
