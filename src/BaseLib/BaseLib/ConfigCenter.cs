using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
namespace Jupiter.BaseLib
{
    /// <summary>
    /// Class ConfigCenter
    /// </summary>
    public class ConfigCenter
    {
        /// <summary>
        /// Price display settings for one instrument class. These defaults equal the "default"
        /// entry that LoadGlobalConfig registers.
        /// </summary>
        public class InstrumentPriceFormat
        {
            public string Id = String.Empty;
            public int Precision = 2;
            public decimal Increment = 0.01M;
            public string OrderPriceFormat = "F2";
            public string OrderTradePriceFormat = "F3";
            public string OrderBookPriceFormat = "F2";
        }
        public class GlobalConfig
        {
            /// <summary>
            /// Only LoadGlobalConfig fills this, with the keys "fund" and "default".
            /// GetInstrumentPriceFormat indexes both keys directly, so it throws
            /// KeyNotFoundException if either is missing.
            /// </summary>
            internal Dictionary<string, InstrumentPriceFormat> instrumentPriceFormatSet = new Dictionary<string, InstrumentPriceFormat>();
            public InstrumentPriceFormat GetInstrumentPriceFormat(string instrumentId)
            {
                // ETF, repo and Shenzhen bond instruments use "fund" (3 decimals, increment
                // 0.001). Everything else uses "default" (2 decimals, increment 0.01).
                if (Utils.IsETFInstrument(instrumentId) || Utils.IsRepoInstrument(instrumentId))
                {
                    return instrumentPriceFormatSet["fund"];
                }
                if (Utils.IsBondInstrument(instrumentId) && Utils.IsShenzhenExchangeInstrument(instrumentId))
                {
                    return instrumentPriceFormatSet["fund"];
                }
                return instrumentPriceFormatSet["default"];
            }
            /// <summary>
            /// Ratios are fractions of trade value. For a 10000 trade, the buy fee is 2.5 and the
            /// sell fee is 12.5.
            /// </summary>
            public double BuyFeeRatio = 0.00025;
            public double SellFeeRatio = 0.00125;

            public int GlobalTimerInterval = 1000;
        }
        public string Version = "1.90.01";
        /// <summary>
        /// Only this assembly can set these. ConsultantEdition filters iwin accounts in
        /// LoadRemoteConfig. ElbeVelEdition also selects the database name in
        /// RenberexAccountsContext.
        /// </summary>
        public bool ConsultantEdition { get; internal set; }
        public bool ElbeVelEdition { get; internal set; }
        /// <summary>
        /// 标记特别版
        /// </summary>
        public bool RenberexEdition { get; internal set; }
        /// <summary>
        /// Stays null until Init runs LoadGlobalConfig.
        /// </summary>
        private GlobalConfig globalConfig_;
        public string AppName
        {
            get
            {
                // ElbeVelEdition takes precedence when both edition flags are set.
                if (ElbeVelEdition)
                {
                    return "远航综合交易平台";
                }
                if (ConsultantEdition)
                {
                    return "恒星综合交易平台-投顾";
                }
                return "恒星综合交易平台";
            }
        }
        /// <summary>
        /// Built by LoadRemoteConfig and stays null until Init. Holds only non-insight accounts,
        /// sorted by broker name, then account number.
        /// </summary>
        public List<TradeAccountDisplayInfo> TradeAccountDisplayInfoList { get; private set; }
        private List<string> availableTraderIdList_;
        void LoadGlobalConfig()
        {
            globalConfig_ = new GlobalConfig();
            globalConfig_.GlobalTimerInterval = 1000;
            globalConfig_.instrumentPriceFormatSet.Add("fund",
                new InstrumentPriceFormat
                {
                    Id = "fund",
                    Precision = 3,
                    Increment = 0.001M,
                    OrderPriceFormat = "F3",
                    OrderTradePriceFormat = "F4",
                    OrderBookPriceFormat = "F3"
                });
            globalConfig_.instrumentPriceFormatSet.Add("default",
                new InstrumentPriceFormat
                {
                    Id = "default",
                    Precision = 2,
                    Increment = 0.01M,
                    OrderPriceFormat = "F2",
                    OrderTradePriceFormat = "F3",
                    OrderBookPriceFormat = "F2"
                });
        }
        PreferenceConfig preferenceConfig_;
        /// <summary>
        /// 交易账户map
        /// </summary>
        private Dictionary<String, AccountInformation> accountInformationMap_;
        /// <summary>
        /// 查询 api 配置map
        /// </summary>
        private Dictionary<string, ApiConfig> apiConfigMap_;
        /// <summary>
        /// Keyed by account id. Holds every loaded account except insight ones, and except iwin
        /// accounts that the consultant filter drops.
        /// </summary>
        private Dictionary<String, AccountConfig> tradeAccountConfigMap_;
        public List<AccountConfig> InsightAccountConfigList { get; private set; }
        public List<AccountConfig> ToraMdAccountConfigList { get; private set; }
        /// <summary>
        /// The last "qq" row in the api config list wins. Stays null if there is none.
        /// </summary>
        public ApiConfig QqApiConfig { get; private set; }
        
        NLog.Logger logger_;
        public InstrumentPriceFormat GetInstrumentPriceFormat(string instrumentId)
        {
            return GlobalConfigSection.GetInstrumentPriceFormat(instrumentId);
        }
        public AccountConfig GetTradeAccountConfig(String accountId)
        {
            // Returns null for unknown ids, including insight accounts and filtered accounts. A
            // null accountId throws ArgumentNullException from Dictionary.
            if (tradeAccountConfigMap_.TryGetValue(accountId, out AccountConfig accountConfig)) {
                return accountConfig;
            }
            return null;
        }

        public static string GetLocalConfigDirectoryPath()
        {
            // Relative to the process working directory, not the executable folder. The "ui"
            // folder is created on first call so later file writes find it.
            string configPath = Environment.CurrentDirectory;
            configPath += "/ui";
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            return configPath;
        }

        /// <summary>
        /// 将交易账户API配置放到交易账户map中
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="accountConfig"></param>
        private void AddApiConfig(string accountId, AccountConfig accountConfig)
        {
            // ApiCommonConfig and FrontConfig are null when no api config row matches. Insight
            // accounts go only to InsightAccountConfigList, never to the trade map or display
            // list. Tora accounts go to both the tora list and the trade map.
            AccountInformation accountInformation = accountConfig.AccountInformation;
            accountConfig.ApiCommonConfig = GetSpecificApiConfig(accountInformation.ApiType, accountInformation.BrokerName, 
                accountInformation.AccountNo, "common");
            accountConfig.FrontConfig = GetSpecificApiConfig(accountInformation.ApiType, accountInformation.BrokerName, 
                accountInformation.AccountNo, accountInformation.FrontTag);
            if (accountConfig.AccountInformation.ApiType == "insight")
            {
                InsightAccountConfigList.Add(accountConfig);
            }
            else
            {
                if (accountConfig.AccountInformation.ApiType == "tora" && ToraMdAccountConfigList != null)
                {
                    ToraMdAccountConfigList.Add(accountConfig);
                }
                tradeAccountConfigMap_[accountId] = accountConfig;
                TradeAccountDisplayInfo tradeAccountDisplayInfo = new TradeAccountDisplayInfo
                {
                    AccountId = accountId,
                    AccountNo = accountInformation.AccountNo,
                    BrokerName = accountInformation.BrokerName,
                    Desc = accountInformation.Desc
                };
                TradeAccountDisplayInfoList.Add(tradeAccountDisplayInfo);
            }
        }
        private void LoadRemoteConfig()
        {
            // Order matters: apiConfigMap_ and the four collections must exist before the account
            // loop, because AddApiConfig reads the map and appends to the collections.
            TradingDataHandler tradingDataHandler = TradingDataHandler.Instance;
            availableTraderIdList_ = tradingDataHandler.GetAllTraderId();
            List<AccountInformation> accountInformationList = tradingDataHandler.GetAllAccountInformation();
            List<ApiConfig> apiConfigList = tradingDataHandler.GetAllApiConfigs();
            //交易账户api数据
            accountInformationMap_ = new Dictionary<String, AccountInformation>();
            foreach (AccountInformation accountInformation in accountInformationList)
            {
                // ctp accounts never get an AccountConfig, so they are absent from every list and
                // map.
                if (accountInformation.ApiType == "ctp")
                {
                    continue;
                }
                // Entries that produce the same account id overwrite earlier ones, so only the
                // last survives.
                accountInformationMap_[Utils.MakeAccountId(accountInformation.BrokerName, accountInformation.AccountNo)] = accountInformation;
            }
            //查询api数据
            apiConfigMap_ = new Dictionary<string, ApiConfig>();
            foreach (var apiConfig in apiConfigList)
            {
                if (apiConfig.ApiType == "qq")
                {
                    QqApiConfig = apiConfig;
                }
                else
                {
                    // The key is ApiType.AccountKey.Tag, for example "iwin.弈泰.外网" or
                    // "insight.all.主席". It must match the keys GetSpecificApiConfig builds.
                    apiConfigMap_[apiConfig.ApiType + '.' + apiConfig.AccountKey + '.' + apiConfig.Tag] = apiConfig;
                }
            }
            tradeAccountConfigMap_ = new Dictionary<String, AccountConfig>();
            InsightAccountConfigList = new List<AccountConfig>();
            ToraMdAccountConfigList = new List<AccountConfig>();
            TradeAccountDisplayInfoList = new List<TradeAccountDisplayInfo>();
            foreach (var accountMapItem in accountInformationMap_)
            {
                string accountId = accountMapItem.Key;
                AccountInformation accountInformation = accountMapItem.Value;
                bool filtered = false;
                // In the consultant edition, an iwin account with DetailInfo is kept only if its
                // JSON has "consultant" set to true. A missing token drops it. Invalid JSON or a
                // non-boolean value throws and aborts Init. Non-iwin accounts, and iwin accounts
                // with null DetailInfo, are always kept.
                if (ConsultantEdition)
                {
                    //投顾账号
                    if(accountInformation.ApiType == "iwin" && accountInformation.DetailInfo != null)
                    {
                        var token =  JObject.Parse(accountInformation.DetailInfo).SelectToken("consultant");
                        if(token == null || !bool.Parse(token.ToString()))
                        {
                            filtered = true;
                        }
                    }
                }
                if (!filtered)
                {
                    AccountConfig accountConfig = new AccountConfig
                    {
                        AccountId = accountId,
                        AccountInformation = accountInformation
                    };
                    AddApiConfig(accountId, accountConfig);
                }
            }
            // Ordinal comparison makes the order culture-independent; a null name sorts before any
            // other.
            TradeAccountDisplayInfoList.Sort(delegate (TradeAccountDisplayInfo left, TradeAccountDisplayInfo right) 
            {
                int brokerComp = String.Compare(left.BrokerName, right.BrokerName, StringComparison.Ordinal);
                //券商名字相同
                if (brokerComp == 0)
                {
                    return String.Compare(left.AccountNo, right.AccountNo, StringComparison.Ordinal);
                }
                return brokerComp;
            });
        }
        /// <summary>
        /// 查询特定的API配置
        /// </summary>
        /// <param name="apiType">API类型</param>
        /// <param name="brokerName">券商名称</param>
        /// <param name="accountNo">账户标识</param>
        /// <param name="tag">Tag标签</param>
        public ApiConfig GetSpecificApiConfig(String apiType, String brokerName, String accountNo, String tag)
        {
            // Lookup goes from most to least specific. For iwin/弈泰/123/外网 it tries
            // "iwin.弈泰.123.外网", then "iwin.弈泰.外网", then "iwin.all.外网". Returns null if none of
            // them exists.
            if (Utils.CheckEmpty(apiConfigMap_))
            {
                return null;
            }
            //查询apiConfig
            string key = apiType + "." + brokerName + "." + accountNo + "." + tag;
            ApiConfig apiConfig;
            if (apiConfigMap_.TryGetValue(key, out apiConfig))
            {
                return apiConfig;
            }
            key = apiType + "." + brokerName + "." + tag;
            if (apiConfigMap_.TryGetValue(key, out apiConfig))
            {
                return apiConfig;
            }
            key = apiType + ".all." + tag;
            if (apiConfigMap_.TryGetValue(key, out apiConfig))
            {
                return apiConfig;
            }
            return null;
        }
        static ConfigCenter()
        {
            // The static constructor only creates the instance; nothing is loaded until Init.
            Instance = new ConfigCenter();
        }
        private ConfigCenter()
        {
        }
        public void Init()
        {
            // The logger must be set first, because LoadPreferenceConfig logs parse errors through
            // it. Remote loading comes last and its exceptions propagate to the caller.
            logger_ = LoggerManager.Instance.GetLogger("main");
            RenberexEdition = true;
            Instance.LoadGlobalConfig();
            Instance.LoadPreferenceConfig();
            Instance.LoadRemoteConfig();
        }
        public static ConfigCenter Instance { get; }
        public GlobalConfig GlobalConfigSection
        {
            get
            {
                return globalConfig_;
            }
        }
        public PreferenceConfig PreferenceConfigSection
        {
            get
            {
                return preferenceConfig_;
            }
        }
        /// <summary>
        /// 是否为委托账户模式
        /// </summary>
        public bool IsComboAccountMode
        {
            get
            {
                // Reads preferenceConfig_, which is null until Init runs.
                return PreferenceConfigSection.EnableComboMode;
            }
        }
        /// <summary>
        /// 是否为task任务模式
        /// </summary>
        public bool IsTaskMode
        {
            get
            {
                return PreferenceConfigSection.EnableTaskMode;
            }
        }
        static string GetLocalPreferenceConfigFilePath()
        {
            return GetLocalConfigDirectoryPath() + "/local_preference_config.txt";
        }
        /// <summary>
        /// 加载程序配置
        /// </summary>
        void LoadPreferenceConfig()
        {
            // A missing, unreadable or invalid file leaves defaults in place; errors are logged,
            // not thrown. TradingDate is always reset to now, so a saved value never carries over.
            string filePath = GetLocalPreferenceConfigFilePath();
            try
            {
                if(File.Exists(filePath))
                {
                    using (StreamReader reader = File.OpenText(filePath))
                    {
                        string json = reader.ReadToEnd();
                        preferenceConfig_ = JsonConvert.DeserializeObject<PreferenceConfig>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "[LoadPreferenceConfig] error occured ");
            }
            if(preferenceConfig_ == null)
            {
                preferenceConfig_ = new PreferenceConfig();
            }
            preferenceConfig_.TradingDate = DateTime.Now;
            if(String.IsNullOrEmpty(preferenceConfig_.TradingFilePath))
            {
                preferenceConfig_.TradingFilePath = "C:\\trading_files";
            }
        }
        
        /// <summary>
        /// 保存程序配置
        /// </summary>
        public void SavePreferenceConfig()
        {
            // File.CreateText truncates any existing file. Failures are only logged, and logging
            // needs logger_, which Init sets.
            string filePath = GetLocalPreferenceConfigFilePath();
            try
            {
                using (StreamWriter writer = File.CreateText(filePath))
                {
                    string json = JsonConvert.SerializeObject(preferenceConfig_);
                    writer.WriteLine(json);
                }
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "[SavePreferenceConfig] error occured ");
            }
        }
        /// <summary>
        /// 查询交易人权限信息
        /// </summary>
        public TraderPrivilege GetTraderPrivilege(String traderId)
        {
            // Queries TradingDataHandler on every call; nothing is cached here.
            return TradingDataHandler.Instance.GetTraderPrivilege(traderId);
        }
        /// <summary>
        /// 获取所有交易人traderId
        /// </summary>
        public List<String> AvailableTraderIdList
        {
            get
            {
                return availableTraderIdList_;
            }
        }
    }
}
