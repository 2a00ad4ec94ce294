/*
 * Checks what ConfigCenter.Instance holds after the fixture's single Init. This covers the
 * edition, name and version from the config API, the account lists and their API configs, the
 * traders, the preferences read from and saved to the local file, and the price formats by
 * instrument code. Every test reads the same singleton, so a test that changes its state puts that
 * state back before it returns.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace Jupiter.BaseLib.Tests
{
    [Collection("ConfigApi")]
    public class ConfigCenterTests
    {
        private readonly ConfigCenter configCenter_ = ConfigCenter.Instance;

        [Fact]
        public void InitLoadsTheRenberexEditionFromTheConfigApi()
        {
            Assert.True(configCenter_.RenberexEdition);
            Assert.Equal("恒星综合交易平台", configCenter_.AppName);
            Assert.Equal("1.90.01", configCenter_.Version);
        }

        [Fact]
        public void ApiHandlerInitFailsWhenTheConfigApiAnswersAnError()
        {
            // The variable is process-wide, so the finally block must restore it; otherwise later
            // tests in the collection would keep getting the server's 404.
            string apiUrl = Environment.GetEnvironmentVariable("RENBEREX_API_URL");
            Environment.SetEnvironmentVariable("RENBEREX_API_URL", apiUrl + "/missing");
            try
            {
                // The extra path segment keeps the request off /api/pre_login, so the server
                // answers 404. Assert.Throws expects exactly System.Exception, not a subclass.
                Assert.Throws<Exception>(() => new RenberexAPIHandler().Init());
            }
            finally
            {
                Environment.SetEnvironmentVariable("RENBEREX_API_URL", apiUrl);
            }
        }

        [Fact]
        public void TradeAccountsAreSortedAndCarryTheirApiConfigs()
        {
            // Account ids are the broker name and the account number joined by a dot, and the list
            // is expected in sorted order.
            Assert.Equal(new[] { "弈泰.A1", "弈泰.A2", "弈泰.A3" }, configCenter_.TradeAccountDisplayInfoList.Select(i => i.AccountId));
            Assert.Equal("first", configCenter_.TradeAccountDisplayInfoList[0].Desc);

            AccountConfig account = configCenter_.GetTradeAccountConfig("弈泰.A2");
            Assert.Equal("A2", account.AccountInformation.AccountNo);
            Assert.Equal("外网", account.FrontConfig.Tag);
            Assert.Contains("internet", account.FrontConfig.DetailInfo);
            Assert.Equal("iwin common", account.ApiCommonConfig.Desc);
            // Neither id is among the trade accounts, so null is expected rather than an
            // exception.
            Assert.Null(configCenter_.GetTradeAccountConfig("弈泰.I1"));
            Assert.Null(configCenter_.GetTradeAccountConfig("弈泰.A9"));
        }

        [Fact]
        public void InsightAccountsAndQqConfigAreKeptApart()
        {
            AccountConfig insight = Assert.Single(configCenter_.InsightAccountConfigList);
            Assert.Equal("insight.I1", insight.AccountId);
            Assert.Equal("主席", insight.FrontConfig.Tag);
            Assert.Contains("9362", insight.FrontConfig.DetailInfo);
            Assert.Empty(configCenter_.ToraMdAccountConfigList);
            Assert.Equal("qq quotes", configCenter_.QqApiConfig.Desc);
            // The qq config is held apart in QqApiConfig, so the specific lookup finds nothing for
            // qq.
            Assert.Null(configCenter_.GetSpecificApiConfig("qq", "all", "x", "common"));
        }

        [Fact]
        public void SpecificApiConfigFallsBackFromAccountToBrokerToAll()
        {
            // Fallback traced: A1 of 弈泰 has its own 内网 entry; broker other has no entries, so B1
            // common falls through to the all-level common; no all-level 内网 exists, which gives
            // null; and there are no tora entries at all.
            Assert.Equal("内网席位", configCenter_.GetSpecificApiConfig("iwin", "弈泰", "A1", "内网").Desc);
            Assert.Equal("iwin common", configCenter_.GetSpecificApiConfig("iwin", "other", "B1", "common").Desc);
            Assert.Null(configCenter_.GetSpecificApiConfig("iwin", "other", "B1", "内网"));
            Assert.Null(configCenter_.GetSpecificApiConfig("tora", "弈泰", "A1", "common"));
        }

        [Fact]
        public void TradersAndTheirPrivileges()
        {
            Assert.Equal(new[] { "T1", "T2" }, configCenter_.AvailableTraderIdList);
            TraderPrivilege privilege = configCenter_.GetTraderPrivilege("T1");
            Assert.Equal("p1", privilege.Password);
            Assert.Equal(new[] { "A1", "A2" }, privilege.accountNoList);
            Assert.Null(configCenter_.GetTraderPrivilege("nobody"));
        }

        [Fact]
        public void PreferencesAreReadAtInitAndSavedBack()
        {
            PreferenceConfig preference = configCenter_.PreferenceConfigSection;
            Assert.True(configCenter_.IsComboAccountMode);
            Assert.True(configCenter_.IsTaskMode);
            Assert.Equal("L2", preference.MdLine);
            // Neither TradingDate nor TradingFilePath is in PreferenceJson, so Init fills them:
            // today's date and a path from the loaded config.
            Assert.Equal(DateTime.Today, preference.TradingDate.Date);
            Assert.Equal("C:\\trading_files", preference.TradingFilePath);

            // Saving rewrites the shared preference file, so the test restores both the in-memory
            // MdLine and the file text for the other tests and for later runs.
            string filePath = ConfigCenter.GetLocalConfigDirectoryPath() + "/local_preference_config.txt";
            preference.MdLine = "L3";
            configCenter_.SavePreferenceConfig();
            PreferenceConfig saved = JsonConvert.DeserializeObject<PreferenceConfig>(File.ReadAllText(filePath));
            Assert.Equal("L3", saved.MdLine);
            Assert.True(saved.EnableComboMode);
            preference.MdLine = "L2";
            File.WriteAllText(filePath, ConfigApiFixture.PreferenceJson);
        }

        [Fact]
        public void PriceFormatsOfFundsRepoAndShenzhenBondsDifferFromStocks()
        {
            // ETFs 510300 and 159919, repo 204001 and the Shenzhen bond 128001 share the fund
            // format; Shanghai bond 110030 keeps the default format.
            foreach (string fundLike in new[] { "510300", "159919", "204001", "128001" })
            {
                Assert.Equal("fund", configCenter_.GetInstrumentPriceFormat(fundLike).Id);
            }
            ConfigCenter.InstrumentPriceFormat stock = configCenter_.GetInstrumentPriceFormat("600000");
            Assert.Equal("default", stock.Id);
            Assert.Equal("F2", stock.OrderPriceFormat);
            Assert.Equal("default", configCenter_.GetInstrumentPriceFormat("110030").Id);
            Assert.Equal(0.001M, configCenter_.GetInstrumentPriceFormat("510300").Increment);
        }
    }
}
