/*
 * Provides an Entity Framework Core context on MySQL that maps strategy configs, traders, trader
 * tasks and orders, with read and upsert helpers. The database name depends on ConfigCenter's
 * ElbeVelEdition flag. The connection string comes from the RENBEREX_DB_CONNECTION environment
 * variable, or else the constant, and its {DataBaseName} placeholder is replaced either way. Reads
 * use AsNoTracking, so the returned objects are detached. Writes first stamp UpdateTime with one
 * local time per batch and then go through UpsertRange, which inserts new keys and updates
 * existing rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Pomelo.EntityFrameworkCore.MySql;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using NLog;

namespace Jupiter.BaseLib
{
    public class RenberexStockTradingDataContext : DbContext
    {
        public const string NullString = "NULL";
        Logger logger_ = LoggerManager.Instance.GetLogger("main");
        /// <summary>
        /// This is read in OnConfiguring, so the flag is checked each time a context instance is
        /// configured, not once per process.
        /// </summary>
        string DataBaseName { 
            get {
                if (ConfigCenter.Instance.ElbeVelEdition) {
                    return "elbevel";
                }
                else {
                    return "renberex_stock_trading_data";
                }
            }
        }

        /// <summary>
        /// The string has no $, so {DataBaseName} is a literal placeholder replaced in
        /// OnConfiguring. "convert zero datetime" reads zero MySQL dates as DateTime.MinValue, and
        /// TreatTinyAsBoolean=false keeps tinyint columns numeric, so they can map to the Byte
        /// fields.
        /// </summary>
        const string ConnectionString = "Server=db.example;Uid=app_user;Pwd=<password>;Database={DataBaseName};convert zero datetime=True;TreatTinyAsBoolean=false";
        /// <summary>
        /// This is static so every context shares one factory. The filter passes only the
        /// Database.Command category at exactly Information, which is the executed SQL text; all
        /// other categories and levels are dropped.
        /// </summary>
        public static readonly Microsoft.Extensions.Logging.ILoggerFactory MyLoggerFactory =
                                Microsoft.Extensions.Logging.LoggerFactory.Create(builder => builder.AddFilter((category, level) =>
                                category == Microsoft.EntityFrameworkCore.DbLoggerCategory.Database.Command.Name
                                && level == Microsoft.Extensions.Logging.LogLevel.Information));
        public DbSet<StrategyConfig>  StrategyConfigSet { get; set; }
        public DbSet<Trader>          TraderSet { get; set; }
        public DbSet<TraderTask>      TraderTaskSet { get; set; }
        public DbSet<OrderInformation> OrderInformationSet { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The replacement is applied to either source, so an environment string may also
            // contain {DataBaseName}.
            string connStr = (Environment.GetEnvironmentVariable("RENBEREX_DB_CONNECTION") ?? ConnectionString).Replace("{DataBaseName}", this.DataBaseName);
            base.OnConfiguring(optionsBuilder);

            optionsBuilder.UseLoggerFactory(MyLoggerFactory)
                          .UseMySql(connStr, ServerVersion.Create(new Version(5, 7, 26), ServerType.MySql), mySqlOptions =>
                                {
                                    // Transient failures are retried up to 10 times; with a
                                    // retrying strategy, user-opened transactions must run inside
                                    // the execution strategy.
                                    mySqlOptions.EnableRetryOnFailure(10);
                                });
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            this.logger_ = LoggerManager.Instance.GetLogger("main");
            modelBuilder.Entity<StrategyConfig>(
                entity => {
                    // The composite key allows one strategy config per broker and account pair.
                    entity.ToTable("stock_strategy_config").HasKey(i => new { i.BrokerName, i.AccountNo });
                    entity.Property(i => i.BrokerName).HasColumnName("broker_name");
                    entity.Property(i => i.AccountNo).HasColumnName("account_no");
                    entity.Property(i => i.MuXing).HasColumnName("muxing");
                }
            );

            modelBuilder.Entity<Trader>(
                entity => {
                    entity.ToTable("trader").HasKey(i => i.TraderId);
                    // ValueGeneratedNever means callers must supply every key value; the database
                    // does not generate them.
                    entity.Property(i => i.TraderId).HasColumnName("trader_id").ValueGeneratedNever();
                    entity.Property(i => i.LocalIdMinPrefix).HasColumnName("local_id_min_prefix");
                    entity.Property(i => i.LocalIdMaxPrefix).HasColumnName("local_id_max_prefix");
                }
            );

            modelBuilder.Entity<OrderInformation>(
                entity => {
                    // Properties not named below map by EF convention to columns named after the
                    // property, for example Price to "Price".
                    entity.ToTable("order_information").HasKey(i => new {i.TradingDate, i.TraderId, i.LocalId});
                    entity.Property(i => i.TradingDate).HasColumnName("trading_date").ValueGeneratedNever();
                    entity.Property(i => i.TraderId).HasColumnName("trader_id").ValueGeneratedNever();
                    entity.Property(i => i.LocalId).HasColumnName("local_id").ValueGeneratedNever();
                    entity.Property(i => i.UpdateTime).HasColumnName("update_time");
                    entity.Property(i => i.BrokerName).HasColumnName("broker_name");
                    entity.Property(i => i.AccountNo).HasColumnName("account_no");
                    entity.Property(i => i.MarketId).HasColumnName("market_id");
                    entity.Property(i => i.TaskId).HasColumnName("task_id");
                    entity.Property(i => i.StrategyName).HasColumnName("strategy_name");
                }
            );

            modelBuilder.Entity<TraderTask>(
                entity => {
                    // A task id is unique only within one trader and trading date, and upserts
                    // match rows on this key.
                    entity.ToTable("task_order").HasKey(i => new { i.TradingDate, i.TraderId, i.TaskId });
                    entity.Property(i => i.TradingDate).HasColumnName("trading_date").ValueGeneratedNever();
                    entity.Property(i => i.TraderId).HasColumnName("trader_id").ValueGeneratedNever();
                    entity.Property(i => i.TaskId).HasColumnName("task_id").ValueGeneratedNever();
                    entity.Property(i => i.UpdateTime).HasColumnName("update_time").HasDefaultValue(null);
                    entity.Property(i => i.InstrumentId).HasColumnName("instrument_id");
                    entity.Property(i => i.BrokerName).HasColumnName("broker_name");
                    entity.Property(i => i.AccountNo).HasColumnName("account_no");
                    entity.Property(i => i.Direction).HasColumnName("direction");
                    entity.Property(i => i.TaskVolume).HasColumnName("task_volume");
                    entity.Property(i => i.TradedVolume).HasColumnName("traded_volume");
                    entity.Property(i => i.TradedPrice).HasColumnName("traded_price");
                    entity.Property(i => i.StrategyName).HasColumnName("strategy_name");
                }
            );
        }

        public List<StrategyConfig> GetAllStrategyConfig() {
            // Rows are not tracked, so edits to the returned objects are not saved unless they are
            // passed back through an upsert.
            return StrategyConfigSet.AsNoTracking().ToList();
        }

        public List<Trader> GetAllTrader() {
            return TraderSet.AsNoTracking().ToList();
        }

        public List<TraderTask> GetTraderTask(string traderId, DateTime tradingDate) {
            return TraderTaskSet.AsNoTracking()
                                .Where(it => (it.TradingDate == tradingDate) && (it.TraderId == traderId))
                                .ToList();
        }

        public List<OrderInformation> GetOrderInformation(string traderId, DateTime tradingDate) {
            return OrderInformationSet.AsNoTracking()
                                      .Where(it => (it.TradingDate == tradingDate) && (it.TraderId == traderId))
                                      .ToList();
        }

        /// <summary>
        /// Contains is translated to an SQL IN list, so an empty set returns no rows.
        /// </summary>
        public List<OrderInformation> GetOrderInformation(string traderId, DateTime tradingDate, HashSet<int> localIdSet) {
            return OrderInformationSet.AsNoTracking()
                                      .Where(it => (it.TradingDate == tradingDate) && (it.TraderId == traderId) && (localIdSet.Contains(it.LocalId))) 
                                      .ToList();
        }

        /// <summary>
        /// A null list throws at the log line before any database work. The result is the
        /// affected-row count that Run reports.
        /// </summary>
        public int UpsertOrderInformation(List<OrderInformation> orderInformationList) {
            this.logger_.Info($"{nameof(RenberexStockTradingDataContext)}|{nameof(UpsertOrderInformation)}: orderInformationList.Count => {orderInformationList.Count}");
            // One timestamp is taken for the whole batch, so all rows get the same local (not UTC)
            // UpdateTime.
            DateTime now = DateTime.Now;
            foreach (OrderInformation orderInformation in orderInformationList) {
                orderInformation.UpdateTime = now;
            }
            return OrderInformationSet.UpsertRange(orderInformationList)
                                      .Run();
        }

        /// <summary>
        /// Unlike UpsertOrderInformation, a matched row keeps its other columns; only UpdateTime,
        /// TradedVolume and TradedPrice take the incoming values, while unmatched tasks are
        /// inserted whole.
        /// </summary>
        public int UpsertTraderTaskTradedInfo(List<TraderTask> taskList) {
            this.logger_.Info($"{nameof(RenberexStockTradingDataContext)}|{nameof(UpsertTraderTaskTradedInfo)}: taskList.Count => {taskList.Count}");
            DateTime now = DateTime.Now;
            foreach (TraderTask task in taskList) {
                task.UpdateTime = now;
            }
            return TraderTaskSet.UpsertRange(taskList)
                                .WhenMatched((task, taskInserted) =>
                                            new TraderTask {
                                                UpdateTime = taskInserted.UpdateTime,
                                                TradedVolume = taskInserted.TradedVolume,
                                                TradedPrice = taskInserted.TradedPrice
                                            })
                                .Run();
        }

    }
}
