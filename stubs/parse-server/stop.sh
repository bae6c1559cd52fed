#!/usr/bin/env bash
# Stops what start.sh started: parse-server (by its pid file), then the PostgreSQL cluster.
# Same settings as start.sh (PARSE_DATA_DIR).
PARSE_DATA_DIR="${PARSE_DATA_DIR:-/tmp/jigsaw-pg}"
PID_FILE="$PARSE_DATA_DIR/parse-server.pid"
if [ -f "$PID_FILE" ]; then kill "$(cat "$PID_FILE")" 2>/dev/null; rm -f "$PID_FILE"; fi
PG_CTL="$(command -v pg_ctl 2>/dev/null || ls -d /usr/lib/postgresql/*/bin/pg_ctl 2>/dev/null | sort -V | tail -1)"
if [ -f "$PARSE_DATA_DIR/data/PG_VERSION" ] && [ -n "$PG_CTL" ]; then
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$PG_CTL" -D "$PARSE_DATA_DIR/data" -m fast stop
  else "$PG_CTL" -D "$PARSE_DATA_DIR/data" -m fast stop; fi
fi
