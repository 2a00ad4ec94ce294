/*
 * Keeps one trader's state for one trading day in a process-wide singleton. Traders, accounts and
 * API configs come either from two database contexts (when ElbeVelEdition is set) or from an API
 * handler, and the trader named in the preference config becomes the current one. Local order ids
 * are handed out from that trader's numeric range, and the next id is written to a text file so
 * ids are not reused after a restart. Order and T0 task changes are queued and written in batches
 * by SaveTradingData, at most once per 60 seconds unless forced; failed batches are put back on
 * the queue. InitTraderEnv depends on GetAllTraderId having filled the trader list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using NLog;

namespace Jupiter.BaseLib
{
    /**
     * 交易数据管理器，包含获取，保存与缓存交易数据的功能
     */
    public class TradingDataHandler
    {
        /// <summary>
        /// Each prefix from a trader's LocalIdMinPrefix to LocalIdMaxPrefix covers this many ids,
        /// e.g. prefixes 3 to 4 give local ids 300000 to 499999.
        /// </summary>
        private const int LocalOrderIdRange = 100000;
        /// <summary>
        /// Gap added above the highest id seen whenever the index jumps forward, so ids issued but
        /// not yet saved before a restart are skipped. It is also the growth that forces the index
        /// file to be rewritten.
        /// </summary>
        private const int LocalIdCacheSize = 3000;

        // 当前交易者可用的本地报单Id起始索引号
        private int currentLocalOrderIdIndex_ = (LocalOrderIdRange / 1000);
        // 上次已保存的本地报单Id索引号
        private int lastSavedLocalIdIndex_ = -1;
        // 上次保存id的时间
        private DateTime lastSavedLocalIdDateTime = DateTime.MinValue;

        /**
         * 当前交易者
         */
        private Trader? currentTrader_ = null;

        // 当前交易日期
        private DateTime currentTradingDate_ = DateTime.MinValue;

        // 存储orderInformation的dict
        private readonly ConcurrentDictionary<int, OrderInformation> orderInformationMap = new ConcurrentDictionary<int, OrderInformation>();

        // 报单唯一市场Id与本地Id连接Map
        private readonly ConcurrentDictionary<string, int> marketIdLocalIdMap_ = new ConcurrentDictionary<string, int>();

        // 更新的报单信息队列
        private readonly ConcurrentQueue<OrderInformation> updatedOrderInformationList_ = new ConcurrentQueue<OrderInformation>();

        // 存储t0Task的Dict
        private readonly Dictionary<string, T0Task> t0TaskMap_ = new Dictionary<string, T0Task>();

        // 更新的t0task队列
        private readonly ConcurrentQueue<T0Task> updatedT0TaskList_ = new ConcurrentQueue<T0Task>();

        /// <summary>
        /// 0 when idle, 1 while DoSaveTradingData runs. It is switched with Interlocked so a second
        /// save that starts during a running one (background task plus forced call) returns at once
        /// instead of writing the same queues twice.
        /// </summary>
        private int savingState_ = 0;

        // 上次更新时间
        private DateTime lastUpdateDateTime_ = DateTime.MinValue;
        /// <summary>
        /// Serves both as the minimum gap between non-forced saves and as the age after which
        /// SaveLocalIdIndex rewrites the index file even if the index barely moved.
        /// </summary>
        private const int SaveIntervalBySeconds = 60;

        // 交易者可用的最大localId
        private int maxLocalOrderId_ = OrderIdDefinition.InvalidLocalId;

        // 交易者可用的最小localId
        private int minLocalOrderId_ = OrderIdDefinition.InvalidLocalId;

        /// <summary>
        /// Assigned in Init, which the static constructor runs, so it is set before any caller can
        /// reach the instance.
        /// </summary>
        private NLog.Logger logger_;

        // 所有交易者的Map
        private List<Trader>? traderList_ = null;

        // 所有的AccountInformation
        private List<AccountInformation>? accountInformationList_ = null;

        // 所有的ApiConfig
        private List<ApiConfig>? apiConfigList_ = null;

        // tradingData上下文
        private RenberexStockTradingDataContext? tradingDataDbContext_ = null;

        // accounts上下文
        private RenberexAccountsContext? accountsDBContext_ = null;

        // api调用对象
        private RenberexAPIHandler? renberexAPIHandler_ = null;

        // Singleton instance
        public static TradingDataHandler Instance { get; }

        // 是否是交易任务模式
        public bool IsTaskMode
        {
            // Read from ConfigCenter on every access rather than cached, so it follows the
            // config's current value.
            get => ConfigCenter.Instance.IsTaskMode;
        }

        // Singleton constructor
        TradingDataHandler()
        {
        }

        // Singleton initializer
        static TradingDataHandler()
        {
            // Runs once, the first time the type is used; Init must follow construction because it
            // fills the logger and the data sources every other member relies on.
            Instance = new TradingDataHandler();
            Instance.Init();
        }

        /// <summary>
        /// Builds "&lt;current directory&gt;/data/&lt;TraderId&gt;/&lt;trading date as
        /// yyyyMMdd&gt;", so each trader and day get their own folder. It needs currentTrader_ and
        /// currentTradingDate_, which InitTraderEnv sets.
        /// </summary>
        private string GetTradingDataDirectory()
        {
            string directoryPath = Environment.CurrentDirectory;
            string tradingDateString = currentTradingDate_.ToString("yyyyMMdd");
            directoryPath += ("/data/" + currentTrader_.TraderId + "/" + tradingDateString);
            return directoryPath;
        }

        /// <summary>
        /// The index file holds a single line with the next local id index; see LoadLocalIdIndex
        /// and SaveLocalIdIndex.
        /// </summary>
        private string GetLocalIdIndexFilePath()
        {
            return GetTradingDataDirectory() + "/local_id_index.txt";
        }

        /**
         * 交易数据管理器初始化
         */
        private void Init()
        {
            // The logger is fetched before the try block so the catch below can use it.
            logger_ = LoggerManager.Instance.GetLogger("main");
            try
            {
                // Only one backend is built: the API handler when ElbeVelEdition is false, the two
                // database contexts when it is true. Each getter below branches on the same flag
                // to reach the one that exists. A failure is logged and swallowed, so the
                // singleton still exists without its data source.
                if (!ConfigCenter.Instance.ElbeVelEdition)
                {
                    renberexAPIHandler_ = new RenberexAPIHandler();
                    renberexAPIHandler_.Init();
                }
                else
                {
                    tradingDataDbContext_ = new RenberexStockTradingDataContext();
                    accountsDBContext_ = new RenberexAccountsContext();
                }
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "[Init] error occured => " + ex.Message);
            }
        }

        public List<string> GetAllTraderId()
        {
            // The cached list is used once it holds entries; a null or empty result is fetched
            // again on the next call. This call also fills traderList_, which InitTraderEnv walks.
            if (Utils.CheckEmpty(traderList_))
            {
                if (ConfigCenter.Instance.ElbeVelEdition)
                {
                    traderList_ = tradingDataDbContext_.GetAllTrader();
                }
                else
                {
                    traderList_ = renberexAPIHandler_.GetAllTrader();
                }
            }

            return traderList_.Select(i => i.TraderId).ToList();
        }

        public TraderPrivilege? GetTraderPrivilege(string TraderId)
        {
            // Privileges exist only in the API edition and are fetched fresh on every call; the
            // first entry whose TraderId matches wins. The database edition and a missing trader
            // both give null.
            if (!ConfigCenter.Instance.ElbeVelEdition)
            {
                var privilegesList = renberexAPIHandler_.GetAllTraderPrivilege();
                foreach (var privilege in privilegesList)
                {
                    if (privilege.TraderId == TraderId)
                    {
                        return privilege;
                    }
                }
            }

            return null;
        }

        public List<AccountInformation> GetAllAccountInformation()
        {
            // Same cache-until-non-empty rule as GetAllTraderId; the returned list is the cached
            // instance itself.
            if (Utils.CheckEmpty(accountInformationList_))
            {
                if (ConfigCenter.Instance.ElbeVelEdition)
                {
                    accountInformationList_ = accountsDBContext_.GetAllAccountInformation();
                }
                else
                {
                    accountInformationList_ = renberexAPIHandler_.GetAllAccountInformation();
                }
            }

            return accountInformationList_;
        }

        public List<ApiConfig> GetAllApiConfigs()
        {
            // Cached like the account list; an empty result is fetched again on the next call.
            if (Utils.CheckEmpty(apiConfigList_))
            {
                if (ConfigCenter.Instance.ElbeVelEdition)
                {
                    apiConfigList_ = accountsDBContext_.GetAllApiConfig();
                }
                else
                {
                    apiConfigList_ = renberexAPIHandler_.GetAllApiConfig();
                }
            }
            return apiConfigList_;
        }

        public List<StrategyConfig>? GetAllStrategyConfigs()
        {
            // Not cached, and only the database edition has strategy configs; the API edition
            // returns null.
            if (ConfigCenter.Instance.ElbeVelEdition)
            {
                return tradingDataDbContext_.GetAllStrategyConfig();
            }
            return null;
        }

        public bool InitTraderEnv()
        {
            // Picks the first trader whose id equals the preferred one; if none matches, returns
            // false with no date, directory or id range set.
            PreferenceConfig preference = ConfigCenter.Instance.PreferenceConfigSection;
            string preferTraderId = preference.TraderId;
            foreach (Trader trader in traderList_)
            {
                if (trader.TraderId == preferTraderId)
                {
                    currentTrader_ = trader;
                    break;
                }
            }

            if (currentTrader_ == null)
            {
                return false;
            }

            // The trading date must be set before GetTradingDataDirectory, because the folder name
            // includes it.
            currentTradingDate_ = preference.TradingDate;

            string tradingDataDirectory = GetTradingDataDirectory();
            if (!Directory.Exists(tradingDataDirectory))
            {
                Directory.CreateDirectory(tradingDataDirectory);
            }

            // The saved index is read first, then InitLocalIdIndex sets the trader's range and
            // moves past it. LoadOrderInformation comes after both, since its range check needs
            // min and max and it may move the index further.
            int lastLocalIdIndex = LoadLocalIdIndex();
            InitLocalIdIndex(lastLocalIdIndex);

            LoadOrderInformation();
            // T0 tasks are loaded only in task mode, so GetAccountTask returns empty lists
            // otherwise.
            if (IsTaskMode)
            {
                LoadT0Task();
            }

            return true;
        }

        /**
         * 保存交易数据
         */
        public void SaveTradingData(bool forceSave = false)
        {
            // Nothing is saved until InitTraderEnv has picked a trader, because every file path
            // and record depends on it.
            if (currentTrader_ == null)
            {
                return;
            }

            // lastUpdateDateTime_ only moves after DoSaveTradingData finishes without an
            // exception. E.g. with the last save 45 seconds ago the call returns; at 61 seconds it
            // saves.
            if (!forceSave && ((DateTime.Now - lastUpdateDateTime_).TotalSeconds <= SaveIntervalBySeconds))
            {
                return;
            }

            // Forced saves and debugger sessions write on the calling thread, so the caller knows
            // the write has finished; otherwise the work runs on a thread-pool task and this
            // returns at once.
            if (forceSave || System.Diagnostics.Debugger.IsAttached)
            {
                DoSaveTradingData();
            }
            else
            {
                Task.Run(DoSaveTradingData);
            }
        }

        private void DoSaveTradingData()
        {
            // If a save is already running, this one is dropped rather than waiting; its queued
            // items stay for the next save.
            if (Interlocked.CompareExchange(ref savingState_, 1, 0) != 0)
            {
                return;
            }
            try
            {
                // Order: the index file (only when due, not forced), then orders, then T0 tasks.
                // The two upsert steps catch their own database errors and requeue, so the
                // timestamp below still advances after such a failure and the retry waits a full
                // interval.
                SaveLocalIdIndex(false);
                SaveOrderInformation();
                SaveT0Task();
                lastUpdateDateTime_ = DateTime.Now;
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "[DoSaveTradingData] error occured ");
            }
            finally
            {
                // Reset in finally so an exception cannot leave the flag stuck at 1 and block
                // every later save.
                Interlocked.Exchange(ref savingState_, 0);
            }
        }

        /**
         * 更新T0Task
         */
        public void UpdateT0Task(T0Task task)
        {
            // Only queues the task for the next save; t0TaskMap_ is not touched, so GetAccountTask
            // keeps returning the objects loaded at start-up.
            updatedT0TaskList_.Enqueue(task);
        }

        /**
         * 更新报单信息
         */
        public void UpdateOrderInformation(OrderInformation newInfo)
        {
            // Orders outside the current trader's id range are ignored, as are invalid ids.
            if (!CheckIsValidTraderOrderInformation(newInfo))
            {
                return;
            }

            OrderInformation info;
            // For a known order, only missing fields are filled: a valid MarketId replaces an
            // invalid one, and a valid TaskId (with its StrategyName) replaces an invalid one.
            // Fields that are already valid are never overwritten. The stored object is changed in
            // place and queued only if something changed.
            if (orderInformationMap.TryGetValue(newInfo.LocalId, out info))
            {
                var doUpdate = false;
                if (OrderIdDefinition.IsValidMarketId(newInfo.MarketId) && !OrderIdDefinition.IsValidMarketId(info.MarketId))
                {
                    info.MarketId = newInfo.MarketId;
                    AddMarketIdLocalIdConnection(Utils.MakeAccountId(newInfo.BrokerName, newInfo.AccountNo), newInfo.MarketId, newInfo.LocalId);
                    doUpdate = true;
                }
                if (OrderIdDefinition.IsValidTaskId(newInfo.TaskId) && !OrderIdDefinition.IsValidTaskId(info.TaskId))
                {
                    info.TaskId = newInfo.TaskId;
                    info.StrategyName = newInfo.StrategyName;
                    doUpdate = true;
                }
                if (doUpdate)
                {
                    updatedOrderInformationList_.Enqueue(info);
                }
            }
            else if (OrderIdDefinition.IsValidLocalId(newInfo.LocalId))
            {
                // 只保存本地报单的数据，即localId在允许的范围内
                newInfo.TraderId = currentTrader_.TraderId;
                // Together with the TraderId set just above, this stamps a new order with the
                // current trader and trading date before it is stored and queued.
                newInfo.TradingDate = currentTradingDate_;
                // TryAdd fails if another thread stored the same LocalId after the TryGetValue
                // above. That is only logged; newInfo is still queued, so the saved record can be
                // this object rather than the one in the map.
                if (!orderInformationMap.TryAdd(newInfo.LocalId, newInfo))
                {
                    logger_.Error("TradingDataHandler|UpdateOrderInformation: add duplicated new order information => " + Newtonsoft.Json.JsonConvert.SerializeObject(newInfo, Newtonsoft.Json.Formatting.Indented));
                }
                updatedOrderInformationList_.Enqueue(newInfo);

                // The market id link is made only once the exchange has assigned a valid market
                // id; otherwise it is added later by the update branch above.
                if (OrderIdDefinition.IsValidMarketId(newInfo.MarketId))
                {
                    AddMarketIdLocalIdConnection(Utils.MakeAccountId(newInfo.BrokerName, newInfo.AccountNo), newInfo.MarketId, newInfo.LocalId);
                }

                // An id above the next id to hand out means ids were issued outside FetchLocalId,
                // so the index jumps past it and is written at once. E.g. index 300050 and LocalId
                // 300120 give 303120.
                if (newInfo.LocalId > currentLocalOrderIdIndex_)
                {
                    currentLocalOrderIdIndex_ = newInfo.LocalId + LocalIdCacheSize;
                    logger_.Trace($"TradingDataHandler|UpdateOrderInformation: currentLocalOrderIdIndex_ moved forward by UpdateOrderInformation => {currentLocalOrderIdIndex_}, newInfo.LocalId => {newInfo.LocalId}");
                    SaveLocalIdIndex(true);
                }
            }
        }

        /**
         * 加载本地Id索引记录
         */
        private int LoadLocalIdIndex()
        {
            // Returns 0 when the file is missing or empty, or when reading or parsing fails
            // (logged). 0 is never above the range start, so InitLocalIdIndex then keeps the index
            // at the start.
            try
            {
                string filePath = GetLocalIdIndexFilePath();
                if (!File.Exists(filePath))
                {
                    return 0;
                }

                using (StreamReader file = File.OpenText(filePath))
                {
                    string line = file.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Only the first line is read; text that is not an integer makes int.Parse
                        // throw, which the catch turns into 0.
                        return int.Parse(line);
                    }
                }
            }
            catch(Exception ex)
            {
                logger_.Error(ex, $"TradingDataHandler|LoadLocalIdIndex: error occured ");
            }
            return 0;
        }

        public void SaveLocalIdIndex(bool forceSave)
        {
            // Writes when forced, when the index has moved more than 3000 past the last saved
            // value, or when the last write is over 60 seconds old. The initial -1 and
            // DateTime.MinValue make the first call always write.
            if (forceSave || (currentLocalOrderIdIndex_ - lastSavedLocalIdIndex_ > LocalIdCacheSize) || ((DateTime.Now - lastSavedLocalIdDateTime).TotalSeconds > SaveIntervalBySeconds))
            {
                try
                {
                    string filePath = GetLocalIdIndexFilePath();
                    // CreateText overwrites the file, so it only ever holds the latest index. The
                    // saved-value bookkeeping changes only after the write succeeded; a failed
                    // write is logged and retried on the next call.
                    using (StreamWriter file = File.CreateText(filePath))
                    {
                        file.WriteLine(currentLocalOrderIdIndex_.ToString());
                        lastSavedLocalIdIndex_ = currentLocalOrderIdIndex_;
                        lastSavedLocalIdDateTime = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    logger_.Error(ex, $"{nameof(TradingDataHandler)}|{nameof(LoadLocalIdIndex)}: error occured, currentLocalOrderIdIndex_ => {currentLocalOrderIdIndex_} ");
                }
            }
        }

        private void InitLocalIdIndex(int lastLocalIdIndex = 0)
        {
            // The range runs from LocalIdMinPrefix × 100000 to (LocalIdMaxPrefix + 1) × 100000 −
            // 1, inclusive. E.g. prefixes 3 and 4 give 300000 to 499999, and the index starts at
            // 300000.
            minLocalOrderId_ = currentTrader_.LocalIdMinPrefix * LocalOrderIdRange;
            currentLocalOrderIdIndex_ = minLocalOrderId_;
            maxLocalOrderId_ = (currentTrader_.LocalIdMaxPrefix + 1) * LocalOrderIdRange - 1;

            // A saved index is used only if it lies in this trader's range and above the start.
            // E.g. a saved 300500 moves the index to 303500; values from outside the range are
            // ignored.
            if (CheckIsLocal(lastLocalIdIndex) && currentLocalOrderIdIndex_ < lastLocalIdIndex)
            {
                currentLocalOrderIdIndex_ = lastLocalIdIndex + LocalIdCacheSize;
                logger_.Info($"{nameof(TradingDataHandler)}|{nameof(InitLocalIdIndex)}: currentLocalOrderIdIndex_ moved forward by init => {currentLocalOrderIdIndex_}, lastLocalIdIndex => {lastLocalIdIndex}");
            }
        }

        public int FetchLocalId()
        {
            // The atomic increment returns the new value, so the first id after start-up is one
            // above the index, e.g. 300000 gives 300001. Concurrent callers always get different
            // ids.
            return Interlocked.Increment(ref currentLocalOrderIdIndex_);
        }

        /**
         * 添加市场报单唯一ID和本地ID的联系
         */
        public void AddMarketIdLocalIdConnection(string accountId, string marketId, int localId)
        {
            // The key joins market id and account id; TryAdd keeps the first local id stored for a
            // key and ignores later ones.
            string uniqueMarketId = MakeOrderUniqueMarketId(accountId, marketId);
            marketIdLocalIdMap_.TryAdd(uniqueMarketId, localId);
        }

        /**
         * 检查LocalId是否本地Id
         */
        public bool CheckIsLocal(int localId)
        {
            // Both bounds are inclusive and are set by InitLocalIdIndex.
            return localId >= minLocalOrderId_ && localId <= maxLocalOrderId_;
        }

        public bool GetCorrespondingLocalId(string accountId, string marketId, out int localId)
        {
            // On a miss TryGetValue sets localId to 0, replacing this assignment, so callers
            // should go by the return value, which is false for a miss or an invalid stored id.
            localId = OrderIdDefinition.InvalidLocalId;
            string uniqueMarketId = MakeOrderUniqueMarketId(accountId, marketId);
            return marketIdLocalIdMap_.TryGetValue(uniqueMarketId, out localId) && OrderIdDefinition.IsValidLocalId(localId);
        }

        private static string MakeOrderUniqueMarketId(string accountId, string marketId)
        {
            // Market id first, then a dot, then the account id, e.g. market id "123" with account
            // "B.456" gives "123.B.456".
            return marketId + "." + accountId;
        }

        private bool CheckIsValidTraderOrderInformation(OrderInformation info)
        {
            // An order belongs to this trader only if its LocalId lies in the trader's range and
            // is also valid by OrderIdDefinition.
            return CheckIsLocal(info.LocalId) && OrderIdDefinition.IsValidLocalId(info.LocalId);
        }

        /**
         * 加载报单信息
         */
        private void LoadOrderInformation()
        {
            // Only the database edition stores orders, so the API edition starts with an empty
            // map.
            if (!ConfigCenter.Instance.ElbeVelEdition)
            {
                return;
            }

            // Orders read here are not queued, since the database already has them. For a
            // duplicate LocalId the first record wins, and only the stored one gets a market id
            // link.
            List<OrderInformation> infoList = tradingDataDbContext_.GetOrderInformation(currentTrader_.TraderId, currentTradingDate_);
            bool shouldSave = false;
            foreach (OrderInformation info in infoList)
            {
                if (CheckIsValidTraderOrderInformation(info))
                {
                    if (orderInformationMap.TryAdd(info.LocalId, info))
                    {
                        AddMarketIdLocalIdConnection(Utils.MakeAccountId(info.BrokerName, info.AccountNo), info.MarketId, info.LocalId);
                    }
                    // Each loaded id above the index moves it to that id plus 3000; ids within
                    // that gap do not move it again. The file is written once after the loop.
                    if (info.LocalId > currentLocalOrderIdIndex_)
                    {
                        currentLocalOrderIdIndex_ = info.LocalId + LocalIdCacheSize;
                        shouldSave = true;
                    }
                }
            }

            if (shouldSave)
            {
                SaveLocalIdIndex(true);
            }
        }

        // 保存OrderInformation
        private void SaveOrderInformation()
        {
            // In the API edition the queue is neither read nor cleared here.
            if (!ConfigCenter.Instance.ElbeVelEdition)
            {
                return;
            }

            logger_.Info($"{nameof(TradingDataHandler)}|{nameof(SaveOrderInformation)}: called, updatedOrderInformationList_.Count => {updatedOrderInformationList_.Count}");
            if (updatedOrderInformationList_.Count == 0)
            {
                return;
            }

            // The queue can hold the same order many times; the first object per LocalId is kept.
            // For an order already in the map, every update queues that same map object, so it
            // carries the latest fields.
            Dictionary<int, OrderInformation> uniqueOrderInfo = new Dictionary<int, OrderInformation>();
            while (updatedOrderInformationList_.TryDequeue(out var info))
            {
                if (!uniqueOrderInfo.ContainsKey(info.LocalId))
                {
                    logger_.Info($"{nameof(TradingDataHandler)}|{nameof(SaveOrderInformation)}: info.LocalId => {info.LocalId}");
                    uniqueOrderInfo.Add(info.LocalId, info);
                }
            }

            logger_.Info($"{nameof(TradingDataHandler)}|{nameof(SaveOrderInformation)}: uniqueOrderInfo.Count => {uniqueOrderInfo.Count}");
            if (uniqueOrderInfo.Count <= 0)
            {
                return;
            }

            try
            {
                // All unique orders are sent in one upsert call.
                var result = tradingDataDbContext_.UpsertOrderInformation(uniqueOrderInfo.Values.ToList());

                logger_.Info($"{nameof(TradingDataHandler)}|{nameof(SaveOrderInformation)}: UpsertOrderInformation result => {result}");
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "[SaveOrderInformation] error occured ");
                // On failure every order goes back on the queue to be retried on the next save,
                // together with anything queued in the meantime.
                foreach (var info in uniqueOrderInfo.Values)
                {
                    logger_.Warn($"{nameof(TradingDataHandler)}|{nameof(SaveOrderInformation)}: updatedT0TaskList_.Enqueue for next update LocalId => {info.LocalId}, MarketId => {info.MarketId}");
                    updatedOrderInformationList_.Enqueue(info);
                }
            }
        }

        /**
         * 加载T0Task
         */
        private void LoadT0Task()
        {
            // Tasks are kept only in the database edition; each TraderTask is wrapped in a T0Task,
            // and a later task with the same UniqueId replaces an earlier one.
            if (!ConfigCenter.Instance.ElbeVelEdition)
            {
                return;
            }

            List<TraderTask> taskList = tradingDataDbContext_.GetTraderTask(currentTrader_.TraderId, currentTradingDate_);
            foreach (TraderTask task in taskList)
            {
                T0Task t0Task = new T0Task(task);
                t0TaskMap_[t0Task.UniqueId] = t0Task;
            }
        }

        // 保存T0Task
        private void SaveT0Task()
        {
            if (!ConfigCenter.Instance.ElbeVelEdition)
            {
                return;
            }

            logger_.Info($"{nameof(TradingDataHandler)}|{nameof(SaveT0Task)}: called, updatedT0TaskList_.Count => {updatedT0TaskList_.Count}");
            if (updatedT0TaskList_.Count == 0)
            {
                return;
            }

            // Keeps the first queued object per UniqueId, so several updates to one task become
            // one write.
            Dictionary<string, T0Task> uniqueT0Task = new Dictionary<string, T0Task>();
            while (updatedT0TaskList_.TryDequeue(out var task))
            {
                if (!uniqueT0Task.ContainsKey(task.UniqueId))
                {
                    uniqueT0Task.Add(task.UniqueId, task);
                }
            }

            try
            {
                // Only the wrapped Task of each T0Task is written, through the traded-info upsert.
                var result = tradingDataDbContext_.UpsertTraderTaskTradedInfo(uniqueT0Task.Values.Select(i => i.Task).ToList());

                logger_.Info($"{nameof(TradingDataHandler)}|{nameof(SaveT0Task)}: UpsertTraderTaskTradedInfo result => {result}");
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "[SaveT0Task] error occured ");
                // Failed tasks are put back on the queue and retried with the next save.
                foreach (var task in uniqueT0Task.Values)
                {
                    logger_.Warn($"{nameof(TradingDataHandler)}|{nameof(SaveT0Task)}: updatedT0TaskList_.Enqueue for next update UniqueId => {task.UniqueId}");
                    updatedT0TaskList_.Enqueue(task);
                }
            }
        }

        public List<T0Task> GetAccountTask(string accountId)
        {
            // Filters the tasks loaded at start-up by AccountId; the result is empty when none
            // match or none were loaded.
            return t0TaskMap_.Values.Where(i => i.AccountId == accountId).ToList();
        }

        public List<string> GetUniqueAccountIdFromT0Task()
        {
            // Returns each distinct AccountId once, in the order it first appears among the loaded
            // tasks.
            return t0TaskMap_.Values.GroupBy(i => i.AccountId).Select(group => group.Key).ToList();
        }
    }
}
