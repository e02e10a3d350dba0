#!/usr/bin/env bash
# Starts on 127.0.0.1 what the web service needs (redis-server, the stand-ins under stubs/, fastcgi-mono-server4
# and nginx) and prints the service's address; `./start.sh stop` stops them again.
# Extra SQL files (data for a try) are loaded after the schema: ./start.sh mydata.sql
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
run=$root/.run
mkdir -p "$run"
stop() {
  for p in "$run"/*.pid; do
    [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true
    rm -f "$p"
  done
}
stop
[ "${1:-}" = stop ] && exit 0

dotnet build Wholesale.sln -nologo -v q >/dev/null
dotnet build 003_Web/Web.csproj -nologo -v q >/dev/null
data=()
for f in "$@"; do data+=(--data "$(readlink -f "$f")"); done

redis-server --bind 127.0.0.1 --port 6379 --save "" --appendonly no --notify-keyspace-events Ex \
  --daemonize yes --pidfile "$run/redis.pid" --logfile "$run/redis.log"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14330 --schema 001_MySqlDAL/sql/schema.sql "${data[@]}" \
  >"$run/sqlserver.log" 2>&1 & echo $! >"$run/sqlserver.pid"
dotnet stubs/WeChat/bin/Debug/net10.0/WeChat.dll 18931 >"$run/wechat.log" 2>&1 & echo $! >"$run/wechat.pid"
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$root/003_Web/" /socket=tcp:127.0.0.1:9000 \
  >"$run/fastcgi.log" 2>&1 & echo $! >"$run/fastcgi.pid"
cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:8080;
    root $root/003_Web;
    location /UploadFile/ { }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" -p "$run"
for i in $(seq 1 90); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:8080/" || true)
  [ "$code" != 000 ] && [ "$code" != 502 ] && break
  sleep 1
done
echo "http://127.0.0.1:8080/"
