#!/usr/bin/env bash
# Stops what start.sh started, by process id: nginx, fastcgi-mono-server4, the HTTP and SQL Server stand-ins, PostgreSQL.
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/run"
for name in nginx fastcgi httpservices sqlserver; do
  if [ -s "$RUN/$name.pid" ]; then
    pid=$(cat "$RUN/$name.pid")
    if [ "$name" = fastcgi ]; then kill -- -"$pid" 2>/dev/null || kill "$pid" 2>/dev/null; else kill "$pid" 2>/dev/null; fi
    for _ in $(seq 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
    kill -9 "$pid" 2>/dev/null
    rm -f "$RUN/$name.pid"
  fi
done
PGDIR="$(cat "$RUN/pgdir" 2>/dev/null)"
if [ -n "$PGDIR" ] && [ -s "$PGDIR/data/postmaster.pid" ]; then
  PGBIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)"
  if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PGDIR/data" -m fast stop); else "$PGBIN/pg_ctl" -D "$PGDIR/data" -m fast stop; fi
fi
exit 0
