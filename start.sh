#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:PORT/ (default 8080): fastcgi-mono-server4 for the site folder
# (default src/) behind an nginx of its own. Run files and logs go to run/PORT/. Ctrl+C stops both.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${1:-8080}
SITE=$(cd "${2:-$ROOT/src}" && pwd)
FCGI=$((PORT + 1))
RUN=$ROOT/run/$PORT
"$ROOT/build.sh"
[ -f "$SITE/App_Data/GRSalas.db" ] || sqlite3 "$SITE/App_Data/GRSalas.db" < "$SITE/App_Data/schema.sql"
mkdir -p "$RUN/temp"
sed -e "s|@PORT@|$PORT|g" -e "s|@FCGI@|$FCGI|g" -e "s|@SITE@|$SITE|g" -e "s|@ROOT@|$ROOT|g" -e "s|@RUN@|$RUN|g" \
    "$ROOT/nginx.conf" > "$RUN/nginx.conf"
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI > "$RUN/fastcgi.log" 2>&1 &
FASTCGI_PID=$!
nginx -p "$RUN" -c "$RUN/nginx.conf" &
NGINX_PID=$!
trap 'kill $FASTCGI_PID $NGINX_PID 2>/dev/null' EXIT
trap 'exit 0' TERM INT
echo "GRSalas: http://127.0.0.1:$PORT/ (the first request compiles the site: allow a minute)"
wait
