/*
 * Fetches a configuration document once over REST in Init, deserializes it into the nested
 * RenberexAPIDataScheme, and caches it. Each Get method then projects the cached data into a fresh
 * list of Trader, TraderPrivilege, AccountInformation or ApiConfig, with no further network call.
 * Init must succeed before any Get method runs, because they all read the cached object. Account
 * and API entries that the document leaves out are filled in with fixed broker names, API types
 * and tags.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serialization;
using RestSharp.Serialization.Json;
using RestSharp.Serialization.Xml;
using System;
using System.Collections.Generic;
using NLog;
namespace Jupiter.BaseLib
{
    /// <summary>
    /// Class RenberexAPIHandler
    /// </summary>
    public class RenberexAPIHandler
    {
        /// <summary>
        /// Mirrors the JSON of the pre-login response; Newtonsoft binds these public fields by
        /// name, so renaming one stops it from being filled.
        /// </summary>
        public class RenberexAPIDataScheme
        {
            public class ApiData
            {
                public class ApiTrader
                {
                    public String tradeId;
                    /// <summary>
                    /// GetAllTrader copies the min and max prefixes unchanged into Trader.
                    /// </summary>
                    public Int32 localIdMinPrefix;
                    public Int32 localIdMaxPrefix;
                    public String password;
                    public List<String> eqtAccountNos;
                }
                public class ApiEqtAccount
                {
                    public String no;
                    public String descrintion;
                    public String extraParamsJsonString;
                    public String parentAccountNo;
                    public String parentAccountBrokerName;
                    public String parentAccountTypeName;
                }
                public class EqtApiFront
                {
                    public String apiType;
                    public String brokerName;
                    public String description;
                    /// <summary>
                    /// Kept as raw JSON objects; GetAllApiConfig serializes the whole front into
                    /// DetailInfo rather than reading these fields.
                    /// </summary>
                    public JObject md;
                    public JObject td;
                }
                public class InsightMdFrnt
                {
                    public String apiType;
                    public String no;
                    public String password;
                    /// <summary>
                    /// GetAllApiConfig stores this object's text as DetailInfo, so an entry without
                    /// md makes that call throw.
                    /// </summary>
                    public JObject md;
                }
                public class CommonConfig
                {
                    public String apiType;
                    public String description;
                    public String extraParamsJsonString;
                }
                public List<ApiTrader> traders;
                public List<ApiEqtAccount> eqtAccounts;
                public EqtApiFront lanEqtApiFront;
                public EqtApiFront internetEqtApiFront;
                public List<InsightMdFrnt> insightMdAccounts;
                public List<CommonConfig> apiCommonConfigs;
            }
            public String code;
            public String msg;
            public String traceid;
            public ApiData data;
        }
        /// <summary>
        /// api调用url
        /// </summary>
        public const String BaseAPIUrl = @"https://config.example/platform/muxing";
        /// <summary>
        /// 预登录api
        /// </summary>
        public const String ApiPreLogin = @"api/pre_login";
        private NLog.Logger logger_;
        /// <summary>
        /// 交易账户和查询api数据
        /// </summary>
        RenberexAPIDataScheme sourceApiData_;
        public void Init()
        {
            logger_ = LoggerManager.Instance.GetLogger("main");
            try
            {
                // The environment variable, when set, replaces the built-in base URL.
                var client = new RestClient(Environment.GetEnvironmentVariable("RENBEREX_API_URL") ?? BaseAPIUrl);
                client.UseDotNetXmlSerializer();
                //预登录api
                var request = new RestRequest(ApiPreLogin, DataFormat.Json);
                var response = client.Get(request);
                // A failed status is thrown here, so the catch below logs and wraps it the same
                // way as a network or parse error.
                if (!response.IsSuccessful)
                {
                    throw new Exception(response.ErrorMessage ?? response.StatusDescription);
                }
                // Parsed from the raw body with Newtonsoft, so the XML serializer set on the
                // client takes no part in it.
                sourceApiData_ = JsonConvert.DeserializeObject<RenberexAPIDataScheme>(response.Content);
            }
            catch (Exception ex)
            {
                string message = @"RenberexAPIHandler|Init: 无法获得恒星配置 => " + ex.Message;
                logger_.Error(ex, message);
                // The caller gets a new Exception that carries only the combined message; the
                // original exception is written to the log.
                throw new Exception(message);
            }
        }
        /// <summary>
        /// 获取所有交易人及对应的账户列表
        /// </summary>
        public List<Trader> GetAllTrader()
        {
            List<Trader> traderList = new List<Trader>();
            // If the JSON has no traders list, this field is null and the loop throws.
            foreach (RenberexAPIDataScheme.ApiData.ApiTrader originApiTrader in sourceApiData_.data.traders)
            {
                Trader trader = new Trader
                {
                    TraderId = originApiTrader.tradeId,
                    LocalIdMaxPrefix = originApiTrader.localIdMaxPrefix,
                    LocalIdMinPrefix = originApiTrader.localIdMinPrefix,
                };
                traderList.Add(trader);
            }
            return traderList;
        }
        /// <summary>
        /// 查询交易人权限信息
        /// </summary>
        public List<TraderPrivilege> GetAllTraderPrivilege()
        {
            List<TraderPrivilege> traderPrivilegeList = new List<TraderPrivilege>();
            foreach (RenberexAPIDataScheme.ApiData.ApiTrader originApiTrader in sourceApiData_.data.traders)
            {
                // Covers the same traders as GetAllTrader but carries the password and
                // account-number list instead of the id range; the list reference is assigned
                // directly.
                TraderPrivilege traderPrivilege = new TraderPrivilege
                {
                    TraderId = originApiTrader.tradeId,
                    Password = originApiTrader.password,
                    accountNoList = originApiTrader.eqtAccountNos
                };
                traderPrivilegeList.Add(traderPrivilege);
            }
            return traderPrivilegeList;
        }
        /// <summary>
        /// 查询交易账号信息
        /// </summary>
        public List<AccountInformation> GetAllAccountInformation()
        {
            List<AccountInformation> accountInformationList = new List<AccountInformation>();
            foreach (RenberexAPIDataScheme.ApiData.ApiEqtAccount originApiEqtAccount in sourceApiData_.data.eqtAccounts)
            {
                // Every equity account gets the same fixed broker name, API type "iwin" and front
                // tag; together with AccountNo these form the (BrokerName, AccountNo, ApiType) key
                // used by the account_information table.
                AccountInformation accountInformation = new AccountInformation
                {
                    BrokerName = "弈泰",
                    AccountNo = originApiEqtAccount.no,
                    Desc = originApiEqtAccount.descrintion,
                    ApiType = "iwin",
                    DetailInfo = originApiEqtAccount.extraParamsJsonString,
                    FrontTag = "外网"
                };
                accountInformationList.Add(accountInformation);
            }
            foreach (RenberexAPIDataScheme.ApiData.InsightMdFrnt originApiInsightMdFrnt in sourceApiData_.data.insightMdAccounts)
            {
                // Md accounts come after the equity accounts, and each whole entry is serialized
                // into DetailInfo. Example: 3 equity accounts and 2 md accounts give 5 entries,
                // with the equity accounts first.
                AccountInformation accountInformation = new AccountInformation
                {
                    BrokerName = "insight",
                    AccountNo = originApiInsightMdFrnt.no,
                    Desc = "insight",
                    ApiType = "insight",
                    DetailInfo = JsonConvert.SerializeObject(originApiInsightMdFrnt),
                    FrontTag = "主席"
                };
                accountInformationList.Add(accountInformation);
            }
            return accountInformationList;
        }
        /// <summary>
        /// 查询api信息(主席，内外网席位)
        /// </summary>
        public List<ApiConfig> GetAllApiConfig()
        {
            List<ApiConfig> apiConfigList = new List<ApiConfig>();
            foreach (RenberexAPIDataScheme.ApiData.CommonConfig originApiCommonConfig in sourceApiData_.data.apiCommonConfigs)
            {
                // Common configs get the fixed AccountKey "all" and Tag "common"; their
                // description and extra-parameter JSON are copied unchanged.
                ApiConfig apiConfig = new ApiConfig
                {
                    ApiType = originApiCommonConfig.apiType,
                    AccountKey = "all",
                    Tag = "common",
                    Desc = originApiCommonConfig.description,
                    DetailInfo = originApiCommonConfig.extraParamsJsonString
                };
                apiConfigList.Add(apiConfig);
            }
            foreach (RenberexAPIDataScheme.ApiData.InsightMdFrnt originApiInsightMdFrnt in sourceApiData_.data.insightMdAccounts)
            {
                // Each md account also adds an entry here, but only its md object's JSON text goes
                // into DetailInfo, whereas GetAllAccountInformation stores the whole entry.
                ApiConfig apiConfig = new ApiConfig
                {
                    ApiType = originApiInsightMdFrnt.apiType,
                    AccountKey = "all",
                    Tag = "主席",
                    Desc = "insight",
                    DetailInfo = originApiInsightMdFrnt.md.ToString()
                };
                apiConfigList.Add(apiConfig);
            }
            // Two fixed entries always end the list, one for the LAN front and one for the
            // internet front, told apart by Tag; a front missing from the JSON serializes to the
            // text null. Example: 2 common configs and 1 md account give 2 + 1 + 2 = 5 entries.
            ApiConfig lanEqtApiConfig = new ApiConfig
            {
                ApiType = "iwin",
                AccountKey = "弈泰",
                Tag = "内网",
                Desc = "内网席位",
                DetailInfo = JsonConvert.SerializeObject(sourceApiData_.data.lanEqtApiFront)
            };
            apiConfigList.Add(lanEqtApiConfig);
            ApiConfig internetEqtApiConfig = new ApiConfig
            {
                ApiType = "iwin",
                AccountKey = "弈泰",
                Tag = "外网",
                Desc = "外网席位",
                DetailInfo = JsonConvert.SerializeObject(sourceApiData_.data.internetEqtApiFront)
            };
            apiConfigList.Add(internetEqtApiConfig);
            return apiConfigList;
        }
    }
}
