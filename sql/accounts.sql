-- Tables of the accounts database, as RenberexAccountsContext maps them.
-- Load into renberex_accounts (or, for the ElbeVel edition, into elbevel).
CREATE TABLE account_information (
    broker_name VARCHAR(64) NOT NULL,
    account_no VARCHAR(64) NOT NULL,
    api_type VARCHAR(32) NOT NULL,
    `desc` VARCHAR(255) NULL,
    front_tag VARCHAR(64) NULL,
    detail_info TEXT NULL,
    PRIMARY KEY (broker_name, account_no, api_type)
) DEFAULT CHARSET = utf8mb4;

-- One account key holds one config per tag (iwin/弈泰 has both 内网 and 外网).
CREATE TABLE api_config (
    api_type VARCHAR(32) NOT NULL,
    account_key VARCHAR(128) NOT NULL,
    tag VARCHAR(64) NOT NULL,
    `desc` VARCHAR(255) NULL,
    detail_info TEXT NULL,
    PRIMARY KEY (api_type, account_key, tag)
) DEFAULT CHARSET = utf8mb4;
