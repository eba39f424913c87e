#!/usr/bin/env bash
# Starts the SQL Server stand-in: PostgreSQL 15 (Debian cluster 15/main, role tds/tds) and the TDS listener on
# 127.0.0.1:PORT. Run as root: stubs/SqlServer/start.sh [PORT=14330] [database ...]  (the databases are created if missing)
set -e
here="$(cd "$(dirname "$0")" && pwd)"; port="${1:-14330}"; shift || true
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
q() { su postgres -c "psql -qtAX -c \"$1\""; }
[ "$(q "SELECT 1 FROM pg_roles WHERE rolname = 'tds'")" = 1 ] || q "CREATE ROLE tds LOGIN SUPERUSER PASSWORD 'tds'" >/dev/null
for db in "$@"; do db="${db,,}"; [ "$(q "SELECT 1 FROM pg_database WHERE datname = '$db'")" = 1 ] || q "CREATE DATABASE \\\"$db\\\" OWNER tds" >/dev/null; done
exe="$here/bin/Debug/net48/SqlServer.exe"; [ -f "$exe" ] || dotnet build -v q "$here/SqlServer.csproj" >/dev/null
nohup mono "$exe" "$port" "Host=127.0.0.1;Username=tds;Password=tds" >"${TMPDIR:-/tmp}/sqlserver-standin.log" 2>&1 &
echo $! >"${TMPDIR:-/tmp}/sqlserver-standin.pid"
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/"$port") 2>/dev/null && exit 0; sleep 0.2; done
echo "stand-in did not start, see ${TMPDIR:-/tmp}/sqlserver-standin.log" >&2; exit 1
