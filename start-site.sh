#!/usr/bin/env bash
# Starts the SQL Server stand-in, fastcgi-mono-server4 on out/WebseitenMonitor and nginx in front of it.
# Settings: PORT (8080), FCGI_PORT (9000), SQL_PORT (1433), SQL_DATA (out/sqldata), SA_PASSWORD (WsmSa_2026).
# The database is made by the installer (start-installer.sh). Stop with Ctrl+C.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}; FCGI_PORT=${FCGI_PORT:-9000}; SQL_PORT=${SQL_PORT:-1433}
SQL_DATA=${SQL_DATA:-$PWD/out/sqldata}; SA_PASSWORD=${SA_PASSWORD:-WsmSa_2026}
SITE_DIR=$PWD/out/WebseitenMonitor; RUN_DIR=$PWD/out/run
mkdir -p "$SQL_DATA" "$RUN_DIR"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port "$SQL_PORT" --data "$SQL_DATA" --sa-password "$SA_PASSWORD" &
MONO_IOMAP=all MONO_URI_DOTNETRELATIVEORABSOLUTE=true fastcgi-mono-server4 /applications=/:"$SITE_DIR" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
sed -e "s|SITE_DIR|$SITE_DIR|g" -e "s|RUN_DIR|$RUN_DIR|g" -e "s|FCGI_PORT|$FCGI_PORT|g" -e "s|PORT|$PORT|g" \
	001_WebseitenMonitor/nginx.conf > "$RUN_DIR/nginx.conf"
nginx -c "$RUN_DIR/nginx.conf" &
echo "WebseitenMonitor: http://127.0.0.1:$PORT/Login.aspx"
wait
