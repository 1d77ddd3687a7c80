#!/bin/bash
# Starts PostgreSQL, the SQL Server stand-in (stubs/SqlServer), the site (fastcgi-mono-server4 behind nginx)
# and, when it is there, the poll example; "./start.sh stop" stops them again. Run it after the build.
# Settings (environment): SITE_DIR, POLL_DIR, HTTP_PORT, POLL_PORT, SQL_PORT, DB_PREFIX, RUN_DIR.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
SITE_DIR="${SITE_DIR:-$ROOT/src/Vote}"
POLL_DIR="${POLL_DIR:-$ROOT/examples/Poll}"
HTTP_PORT="${HTTP_PORT:-8080}"
POLL_PORT="${POLL_PORT:-8081}"
SQL_PORT="${SQL_PORT:-1433}"
DB_PREFIX="${DB_PREFIX:-}"
RUN_DIR="${RUN_DIR:-$ROOT/.run}"
export MONO_IOMAP=all

stop() { # kills each process of a pid file and waits until it has ended, so its port is free again
  local pids=""
  for f in "$RUN_DIR"/*.pid; do
    [ -f "$f" ] && pids="$pids $(cat "$f")" && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
  for p in $pids; do
    for i in $(seq 100); do kill -0 "$p" 2>/dev/null || break; sleep 0.1; done
  done
}
if [ "$1" = "stop" ]; then stop; exit 0; fi
stop
mkdir -p "$RUN_DIR"

# 1. PostgreSQL and the role the stand-in uses
PG=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$PG" main status >/dev/null 2>&1 || pg_ctlcluster "$PG" main start
su postgres -c "psql -qtAc \"select 1 from pg_roles where rolname='sqlstub'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role sqlstub login superuser createdb password 'sqlstub'\""

# 2. The SQL Server stand-in
STUB="dotnet $ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port $SQL_PORT --db-prefix \"$DB_PREFIX\""
[ -f "$POLL_DIR/poll.sql" ] && eval "$STUB --run-sql \"$POLL_DIR/poll.sql\" --database poll" >"$RUN_DIR/poll-sql.log"
eval "exec $STUB" >"$RUN_DIR/sqlserver.log" 2>&1 &
echo $! >"$RUN_DIR/sqlserver.pid"

# 3. and 4. fastcgi-mono-server4 for each site, nginx passing every request to it
serve() { # name dir port
  [ -d "$2" ] || return 0
  fastcgi-mono-server4 --applications=/:"$2" --socket=tcp:127.0.0.1:$(($3 + 1000)) >"$RUN_DIR/$1.log" 2>&1 &
  echo $! >"$RUN_DIR/$1.pid"
  cat >"$RUN_DIR/$1-nginx.conf" <<CONF
worker_processes 1;
pid $RUN_DIR/$1-nginx.pidfile;
error_log $RUN_DIR/$1-nginx.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN_DIR/$1-body;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$3;
    charset utf-8;
    location ~* ^/(bin|app_data)(/|\$) { return 404; }   # never served, as under IIS
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $2\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$(($3 + 1000));
    }
  }
}
CONF
  nginx -c "$RUN_DIR/$1-nginx.conf" -g "daemon off;" >>"$RUN_DIR/$1-nginx.log" 2>&1 &
  echo $! >"$RUN_DIR/$1-nginx.pid"
  for i in $(seq 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$3/" || true)
    [ "$code" != 000 ] && [ "$code" != 502 ] && { echo "$1 on http://127.0.0.1:$3/"; return 0; }
    sleep 1
  done
  echo "$1 did not answer on port $3" >&2; return 1
}
serve site "$SITE_DIR" "$HTTP_PORT"
serve poll "$POLL_DIR" "$POLL_PORT"
