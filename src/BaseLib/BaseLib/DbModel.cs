/*
 * Defines plain record types for accounts and API settings, plus an EF Core context that maps two
 * of them to the MySQL tables account_information and api_config. The connection string and
 * database name are resolved each time the context is configured. The two Get methods read a whole
 * table at once without change tracking. RenberexAPIHandler builds lists of the same
 * AccountInformation and ApiConfig types from a REST response instead of these tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
namespace Jupiter.BaseLib
{
    public class AccountInformation
    {
        public String BrokerName { get; set; }
        public String AccountNo { get; set; }
        public String Desc { get; set; }
        public String ApiType { get; set; }
        public String FrontTag { get; set; }
        public String DetailInfo { get; set; }
    }
    public class ApiConfig
    {
        public String ApiType { get; set; }
        public String AccountKey { get; set; }
        public String Tag { get; set; }
        public String Desc { get; set; }
        public String DetailInfo { get; set; }
    }
    public  class TradeAccountDisplayInfo
    {
        public String AccountId { get; set; }
        public String BrokerName { get; set; }
        public String AccountNo { get; set; }
        public String Desc { get; set; }
    }
    public class RenberexAccountsContext : DbContext
    {
        public const string NullString = "NULL";
        private const string ConnectionString = @"Server=db.example;Uid=app_user;Pwd=<DB_PASSWORD>;Database={DataBaseName};convert zero datetime=True;TreatTinyAsBoolean=false";
        /// <summary>
        /// Holds the same factory instance as the trading data context, so both contexts log
        /// through one factory.
        /// </summary>
        public static readonly ILoggerFactory MyLoggerFactory = RenberexStockTradingDataContext.MyLoggerFactory;
        /// <summary>
        /// Chooses the database from the edition flag in ConfigCenter; OnConfiguring puts this name
        /// into the {DataBaseName} placeholder.
        /// </summary>
        private String DataBaseName
        {
            get
            {
                if (ConfigCenter.Instance.ElbeVelEdition)
                {
                    return "elbevel";
                }
                return "renberex_accounts";
            }
        }
        public DbSet<AccountInformation> AccountInformationSet { get; set; }
        public DbSet<ApiConfig> ApiConfigSet { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // When the environment variable is set it replaces the built-in string entirely, but
            // the placeholder is still replaced, so an override that contains {DataBaseName} still
            // gets the edition's database.
            String realConnString = (Environment.GetEnvironmentVariable("RENBEREX_DB_CONNECTION") ?? ConnectionString).Replace("{DataBaseName}", DataBaseName);
            base.OnConfiguring(optionsBuilder);
            // The server version is given explicitly, so the provider does not ask the server for
            // it; transient connection failures are retried up to 10 times.
            optionsBuilder.UseLoggerFactory(MyLoggerFactory).UseMySql(realConnString, ServerVersion.Create(new Version(5, 7, 26), Pomelo.EntityFrameworkCore.MySql.Infrastructure.ServerType.MySql), mySqlOptions =>
             {
                 mySqlOptions.EnableRetryOnFailure(10);
             });
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AccountInformation>(t =>
            {
                // A row is identified by broker, account number and API type together, so one
                // account number can appear once for each broker and API type.
                t.ToTable("account_information").HasKey(i => new { i.BrokerName, i.AccountNo, i.ApiType });
                // Key values must come from the caller; EF does not expect the database to
                // generate them.
                t.Property(i => i.BrokerName).HasColumnName("broker_name").ValueGeneratedNever();
                t.Property(i => i.AccountNo).HasColumnName("account_no").ValueGeneratedNever();
                t.Property(i => i.ApiType).HasColumnName("api_type").ValueGeneratedNever();
                t.Property(i => i.Desc).HasColumnName("desc");
                t.Property(i => i.FrontTag).HasColumnName("front_tag");
                t.Property(i => i.DetailInfo).HasColumnName("detail_info");
            });
            modelBuilder.Entity<ApiConfig>(t =>
            {
                // One row per pair of API type and account key; both parts are supplied by the
                // caller.
                t.ToTable("api_config").HasKey(i => new { i.ApiType, i.AccountKey });
                t.Property(i => i.ApiType).HasColumnName("api_type").ValueGeneratedNever();
                t.Property(i => i.AccountKey).HasColumnName("account_key").ValueGeneratedNever();
                t.Property(i => i.Tag).HasColumnName("tag");
                t.Property(i => i.Desc).HasColumnName("desc");
                t.Property(i => i.DetailInfo).HasColumnName("detail_info");
            });
        }
        /// <summary>
        /// AsNoTracking returns detached objects, so editing them and calling SaveChanges on this
        /// context writes nothing.
        /// </summary>
        public List<AccountInformation> GetAllAccountInformation()
        {
            return AccountInformationSet.AsNoTracking().ToList();
        }
        public List<ApiConfig> GetAllApiConfig()
        {
            return ApiConfigSet.AsNoTracking().ToList();
        }
    }
}
