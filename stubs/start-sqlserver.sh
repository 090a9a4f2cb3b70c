#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) and the MariaDB it hands the work to.
# Installs mariadb-server when it is missing, starts MariaDB and the stand-in when they are
# not running, creates the database, and waits until the stand-in's port answers. Safe to run twice.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${SQLSERVER_PORT:-1433}"

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (setsid mariadbd-safe >/dev/null 2>&1 &)
    for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS backend;
CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
CREATE USER IF NOT EXISTS 'backend'@'127.0.0.1' IDENTIFIED BY 'backend';
GRANT ALL ON backend.* TO 'backend'@'localhost';
GRANT ALL ON backend.* TO 'backend'@'127.0.0.1';
SQL

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; }
if ! answers; then
    dotnet build SqlServer -c Release -o SqlServer/bin/out
    (SQLSERVER_PORT="$PORT" setsid nohup dotnet SqlServer/bin/out/SqlServer.dll >SqlServer/bin/sqlserver.log 2>&1 &)
    for _ in $(seq 60); do answers && break; sleep 1; done
fi
answers || { echo "SQL Server stand-in did not start on port $PORT" >&2; exit 1; }
