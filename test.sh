#!/usr/bin/env bash
# Builds BaseLib and runs all its tests. The data-context tests need MariaDB: installed from
# Debian's packages when missing, started when not running, and given fresh databases from sql/.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi
mariadb <<'SQL'
DROP DATABASE IF EXISTS renberex_stock_trading_data;
DROP DATABASE IF EXISTS renberex_accounts;
CREATE DATABASE renberex_stock_trading_data CHARACTER SET utf8mb4;
CREATE DATABASE renberex_accounts CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'baselib'@'127.0.0.1' IDENTIFIED BY 'baselib';
GRANT ALL ON renberex_stock_trading_data.* TO 'baselib'@'127.0.0.1';
GRANT ALL ON renberex_accounts.* TO 'baselib'@'127.0.0.1';
SQL
mariadb renberex_stock_trading_data < sql/trading_data.sql
mariadb renberex_accounts < sql/accounts.sql

export RENBEREX_DB_CONNECTION='Server=127.0.0.1;Port=3306;Uid=baselib;Pwd=baselib;Database={DataBaseName};convert zero datetime=True;TreatTinyAsBoolean=false'
dotnet test BaseLib.slnx
