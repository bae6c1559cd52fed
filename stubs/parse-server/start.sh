#!/usr/bin/env bash
# Starts the game's Parse backend: a PostgreSQL cluster (127.0.0.1 only), its database, and
# parse-server (server.js) on http://127.0.0.1:$PARSE_PORT/parse with the seed rows the game reads.
# Idempotent: parts already running are left as they are. Stop with stop.sh.
# Settings: PARSE_DATA_DIR (/tmp/jigsaw-pg), PARSE_PG_PORT (5432), PARSE_DB_NAME (jigsaw),
# PARSE_PORT (1337), PARSE_APP_ID (jigsaw), PARSE_MASTER_KEY (jigsaw-master).
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
export PARSE_DATA_DIR="${PARSE_DATA_DIR:-/tmp/jigsaw-pg}" PARSE_PG_PORT="${PARSE_PG_PORT:-5432}" \
  PARSE_DB_NAME="${PARSE_DB_NAME:-jigsaw}" PARSE_PORT="${PARSE_PORT:-1337}" \
  PARSE_APP_ID="${PARSE_APP_ID:-jigsaw}" PARSE_MASTER_KEY="${PARSE_MASTER_KEY:-jigsaw-master}"
PGDATA="$PARSE_DATA_DIR/data"
HEALTH="http://127.0.0.1:$PARSE_PORT/parse/health"

# PostgreSQL binaries: on PATH, else Debian's versioned folder; installed if missing and root.
find_pg() { PGBIN="$(dirname "$(readlink -f "$(command -v initdb 2>/dev/null || ls -d /usr/lib/postgresql/*/bin/initdb 2>/dev/null | sort -V | tail -1)")")"; }
find_pg
if [ ! -x "$PGBIN/initdb" ]; then
  [ "$(id -u)" = 0 ] || { echo "PostgreSQL is not installed (apt-get install postgresql)" >&2; exit 1; }
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
  find_pg
fi
# PostgreSQL refuses to run as root: run its tools as the postgres user then.
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

mkdir -p "$PARSE_DATA_DIR"
[ "$(id -u)" = 0 ] && chown postgres: "$PARSE_DATA_DIR"
if [ ! -f "$PGDATA/PG_VERSION" ]; then
  as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres --auth=trust -E UTF8 >/dev/null
fi
if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
  as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PARSE_DATA_DIR/postgres.log" -w -t 60 start \
    -o "-c listen_addresses=127.0.0.1 -c port=$PARSE_PG_PORT -c unix_socket_directories='$PARSE_DATA_DIR'" >/dev/null
fi
PSQL=("$PGBIN/psql" -h 127.0.0.1 -p "$PARSE_PG_PORT" -U postgres -d postgres -tAq -v ON_ERROR_STOP=1)
if [ -z "$("${PSQL[@]}" -v db="$PARSE_DB_NAME" <<< "SELECT 1 FROM pg_database WHERE datname = :'db'")" ]; then
  "$PGBIN/createdb" -h 127.0.0.1 -p "$PARSE_PG_PORT" -U postgres "$PARSE_DB_NAME"
fi

if curl -sf -o /dev/null "$HEALTH"; then echo "parse-server already running at ${HEALTH%/health}"; exit 0; fi
[ -d "$HERE/node_modules/parse-server" ] || (cd "$HERE" && npm install --no-audit --no-fund >/dev/null)
LOG="$PARSE_DATA_DIR/parse-server.log"
(cd "$HERE" && exec nohup node server.js >"$LOG" 2>&1 </dev/null) &
echo $! >"$PARSE_DATA_DIR/parse-server.pid"
# Ready once the server has answered and seeded (server.js prints the line), or failed.
for _ in $(seq 1 120); do
  grep -q "parse-server ready" "$LOG" && { tail -1 "$LOG"; exit 0; }
  kill -0 "$(cat "$PARSE_DATA_DIR/parse-server.pid")" 2>/dev/null || break
  sleep 0.5
done
echo "parse-server failed to start; log $LOG:" >&2; tail -20 "$LOG" >&2; exit 1
