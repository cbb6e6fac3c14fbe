#!/usr/bin/env bash
# Starts WebBudget on this machine: the database stand-in, fastcgi-mono-server4 and nginx.
# Ctrl-C stops them all. Ports and the run folder may be set: HTTP_PORT (8080), FCGI_PORT (9000),
# DB_PORT (14330), UPLOAD_PORT (14340), REPORT_PORT (14350), RUN_DIR (./run); NO_BUILD=1 skips the build.
set -euo pipefail
cd "$(dirname "$0")"
HTTP_PORT=${HTTP_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
DB_PORT=${DB_PORT:-14330}
UPLOAD_PORT=${UPLOAD_PORT:-14340}
REPORT_PORT=${REPORT_PORT:-14350}
RUN_DIR=$(mkdir -p "${RUN_DIR:-run}" && cd "${RUN_DIR:-run}" && pwd)
export MONO_IOMAP=all

[ "${NO_BUILD:-0}" = 1 ] || dotnet build WebBudget.sln -nologo -v q

rm -rf "$RUN_DIR/site" "$RUN_DIR/nginx"
mkdir -p "$RUN_DIR/nginx"
cp -r site "$RUN_DIR/site"
sed -i -e "s/127\.0\.0\.1,14330/127.0.0.1,$DB_PORT/" -e "s|127\.0\.0\.1:14340|127.0.0.1:$UPLOAD_PORT|" \
    -e "s|127\.0\.0\.1:14350|127.0.0.1:$REPORT_PORT|" "$RUN_DIR/site/web.config"
rm -rf "$RUN_DIR/uploads"
cp -r stubs/UploadService/files "$RUN_DIR/uploads"
sed -e "s|@RUN_DIR@|$RUN_DIR|g" -e "s|@HTTP_PORT@|$HTTP_PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" \
    004_WebBudget/nginx.conf > "$RUN_DIR/nginx/nginx.conf"

pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 0' INT TERM

mono stubs/BudgetKsServer/bin/Debug/net48/BudgetKsServer.exe --port "$DB_PORT" \
    --seed stubs/BudgetKsServer/seed.sql --log "$RUN_DIR/database.log" > "$RUN_DIR/database.out" 2>&1 &
pids+=($!)
mono stubs/UploadService/bin/Debug/net48/UploadService.exe --port "$UPLOAD_PORT" \
    --root "$RUN_DIR/uploads" --log "$RUN_DIR/upload.log" > "$RUN_DIR/upload.out" 2>&1 &
pids+=($!)
mono stubs/ReportService/bin/Debug/net48/ReportService.exe --port "$REPORT_PORT" \
    --bin "$RUN_DIR/site/bin" --log "$RUN_DIR/report.log" > "$RUN_DIR/report.out" 2>&1 &
pids+=($!)
# run in the site's folder: a file path that the database keeps relative to the site (a primary
# document's image, TEMP/primary/...) is read from there
(cd "$RUN_DIR/site" && exec mono /usr/lib/mono/4.5/fastcgi-mono-server4.exe /applications=/:"$RUN_DIR/site" \
    /socket=tcp:127.0.0.1:"$FCGI_PORT") > "$RUN_DIR/fastcgi.log" 2>&1 &
pids+=($!)
nginx -p "$RUN_DIR/nginx" -c "$RUN_DIR/nginx/nginx.conf" > "$RUN_DIR/nginx/out.log" 2>&1 &
pids+=($!)

echo "WebBudget: http://127.0.0.1:$HTTP_PORT/LogIn.aspx (logs in $RUN_DIR; Ctrl-C stops)"
wait
