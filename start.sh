#!/usr/bin/env bash
# Starts the back end on 127.0.0.1, in order: PostgreSQL (a private cluster), the SQL Server
# stand-in, the HTTP stand-in (port 18080), fastcgi-mono-server4 with the web folder, and nginx in front of it. Waits until each
# answers, then prints the base URL. ./stop.sh ends what this started, by process id.
# Ports: HTTP_PORT (8080), FCGI_PORT (9081), PG_PORT (54329); the SQL Server stand-in listens on
# 14333, the port in Web.config's ConnectString.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/run"
HTTP_PORT="${HTTP_PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9081}"
PG_PORT="${PG_PORT:-54329}"
TDS_PORT=14333
WEB="$ROOT/MIROVIA.Services.YN.WebApi"
mkdir -p "$RUN"

wait_for() { # wait_for SECONDS DESCRIPTION COMMAND...
  local limit=$1 what=$2; shift 2
  for ((i = 0; i < limit * 2; i++)); do "$@" >/dev/null 2>&1 && return 0; sleep 0.5; done
  echo "start.sh: $what did not answer in ${limit}s (logs in $RUN)" >&2; exit 1
}
as_postgres() { if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$@"); else "$@"; fi; }

"$ROOT/stop.sh" >/dev/null 2>&1 || true
{ dotnet build "$ROOT/MIROVIAServicesYN.slnx" -nologo -v q &&
  dotnet build "$ROOT/stubs/SqlServer" -c Release -nologo -v q &&
  dotnet build "$ROOT/stubs/HttpServices" -c Release -nologo -v q; } >"$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }

# PostgreSQL: a private cluster owned by the postgres user, kept under /tmp so that the postgres
# user can reach it wherever the checkout lies
PGBIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)"
PGDIR="${TMPDIR:-/tmp}/mirovia-pg-$PG_PORT"
echo "$PGDIR" >"$RUN/pgdir"
if [ ! -s "$PGDIR/data/PG_VERSION" ]; then
  rm -rf "$PGDIR"; mkdir -p "$PGDIR/data"
  [ "$(id -u)" = 0 ] && chown -R postgres: "$PGDIR"
  as_postgres "$PGBIN/initdb" -D "$PGDIR/data" -U postgres --auth=trust -E UTF8 >"$RUN/initdb.log"
fi
as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" -l "$PGDIR/postgres.log" -w \
  -o "-p $PG_PORT -k $PGDIR -c listen_addresses=127.0.0.1" start >/dev/null

# SQL Server stand-in: builds the database afresh from MIROVIA.Services.YN.DAL/sql
(cd "$ROOT" && exec dotnet "$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll" --listen "127.0.0.1:$TDS_PORT" \
  --pg "Host=127.0.0.1;Port=$PG_PORT;Username=postgres" --database mirovia --schema MIROVIA.Services.YN.DAL/sql) >"$RUN/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"
wait_for 120 "the SQL Server stand-in" grep -qx ready "$RUN/sqlserver.log"

# The local HTTP stand-in for the outside services the code calls (WeChat, pay, captcha, push, partners)
(cd "$ROOT" && exec dotnet "$ROOT/stubs/HttpServices/bin/Release/net10.0/HttpServices.dll" --listen 127.0.0.1:18080 \
  --files "$RUN/httpservices" --config "$WEB/Web.config") >"$RUN/httpservices.log" 2>&1 &
echo $! >"$RUN/httpservices.pid"
wait_for 60 "the HTTP stand-in" grep -qx ready "$RUN/httpservices.log"

# The web folder under fastcgi-mono-server4, run from the checkout (Web.config's file paths are relative to it)
mkdir -p "$WEB/App_Data/logs" "$WEB/Image" "$WEB/Files/Export" "$RUN/oss/mirovia"
cd "$ROOT"
MONO_IOMAP=all setsid fastcgi-mono-server4 "/applications=/:$WEB/" "/socket=tcp:127.0.0.1:$FCGI_PORT" \
  "/logfile=$RUN/fastcgi.log" >"$RUN/fastcgi.out" 2>&1 </dev/null &
echo $! >"$RUN/fastcgi.pid"

# nginx in front of it
cat >"$RUN/nginx.conf" <<CONF
$([ "$(id -u)" = 0 ] && echo "user root;")
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  include /etc/nginx/mime.types;
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/nginx-body;
  fastcgi_temp_path $RUN/nginx-fastcgi;
  proxy_temp_path $RUN/nginx-proxy;
  uwsgi_temp_path $RUN/nginx-uwsgi;
  scgi_temp_path $RUN/nginx-scgi;
  client_max_body_size 100m;
  fastcgi_read_timeout 600s;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    location /oss/ { alias $RUN/oss/mirovia/; }
    location /files/ { alias $WEB/Files/; }
    location / {
      root $WEB;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN/"

# The API answers once ASP.NET has run Global.Application_Start
wait_for 180 "the Web API" sh -c "curl -sf -X POST -H 'Content-Type: application/json' -d '{}' \
  http://127.0.0.1:$HTTP_PORT/api/LoadingChannels/QueryLoadingChannels | grep -q '\"code\"'"
echo "http://127.0.0.1:$HTTP_PORT/"
