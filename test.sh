#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Wholesale.sln -nologo -v q
# WeChat API stand-in on 127.0.0.1 (tests' WxApiBaseUrl), stopped on exit.
dotnet stubs/WeChat/bin/Debug/net10.0/WeChat.dll 18931 >/dev/null &
WX_PID=$!
# SQL Server stand-in on 127.0.0.1 (tests' ConnectionString), a fresh database from the schema, stopped on exit.
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14330 --schema 001_MySqlDAL/sql/schema.sql >/dev/null &
SQL_PID=$!
# Redis on 127.0.0.1 (tests' RedisConnection): expired-key events on, no persistence, shut down on exit.
redis-server --port 16379 --bind 127.0.0.1 --save '' --appendonly no --notify-keyspace-events Ex --daemonize yes --logfile '' --pidfile /tmp/wholesale-test-redis.pid >/dev/null
trap 'kill $WX_PID $SQL_PID 2>/dev/null || true; redis-cli -p 16379 shutdown nosave >/dev/null 2>&1 || true' EXIT
for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/18931) 2>/dev/null && break; sleep 0.2; done
for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
for _ in $(seq 50); do redis-cli -p 16379 ping >/dev/null 2>&1 && break; sleep 0.2; done
dotnet test tests/Tests.csproj --no-build -nologo
