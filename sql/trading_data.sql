-- Tables of the trading database, as RenberexStockTradingDataContext maps them.
-- Load into renberex_stock_trading_data (or, for the ElbeVel edition, into elbevel).
CREATE TABLE stock_strategy_config (
    broker_name VARCHAR(64) NOT NULL,
    account_no VARCHAR(64) NOT NULL,
    muxing TINYINT UNSIGNED NOT NULL DEFAULT 0,
    PRIMARY KEY (broker_name, account_no)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE trader (
    trader_id VARCHAR(64) NOT NULL,
    local_id_min_prefix INT NOT NULL,
    local_id_max_prefix INT NOT NULL,
    PRIMARY KEY (trader_id)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE order_information (
    trading_date DATE NOT NULL,
    trader_id VARCHAR(64) NOT NULL,
    local_id INT NOT NULL,
    update_time DATETIME NULL,
    broker_name VARCHAR(64) NULL,
    account_no VARCHAR(64) NULL,
    market_id VARCHAR(64) NULL,
    task_id INT NOT NULL DEFAULT -1,
    strategy_name VARCHAR(64) NULL,
    PRIMARY KEY (trading_date, trader_id, local_id)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE task_order (
    trading_date DATE NOT NULL,
    trader_id VARCHAR(64) NOT NULL,
    task_id INT NOT NULL,
    update_time DATETIME NULL DEFAULT NULL,
    instrument_id VARCHAR(32) NULL,
    broker_name VARCHAR(64) NULL,
    account_no VARCHAR(64) NULL,
    direction VARCHAR(16) NULL,
    task_volume INT NOT NULL DEFAULT 0,
    traded_volume INT NOT NULL DEFAULT 0,
    traded_price DOUBLE NOT NULL DEFAULT 0,
    strategy_name VARCHAR(64) NULL,
    Tasker VARCHAR(64) NULL,
    PRIMARY KEY (trading_date, trader_id, task_id)
) DEFAULT CHARSET = utf8mb4;
