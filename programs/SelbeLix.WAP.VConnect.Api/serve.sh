#!/usr/bin/env bash
# Serves the vConnect web API: fastcgi-mono-server4 on 127.0.0.1:9050 behind nginx on 127.0.0.1:8050.
# Starts PostgreSQL (.ci/postgres) with the database selbelix_vconnect, the SQL Server stand-in (.ci/sqlserver), and builds the app first when its bin/ is missing. Log: /tmp/selbelix-vconnect-api.log, event log (EventLogLogger) under /tmp/selbelix-vconnect-eventlog
set -euo pipefail
app=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$app/../.." && pwd)
bash "$root/.ci/postgres"
# The start checks the database through SqlConnection (the SQL Server stand-in) before it builds the schema in it.
PGPASSWORD=selbelix psql -h 127.0.0.1 -U selbelix -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname='selbelix_vconnect'" | grep -q 1 ||
    PGPASSWORD=selbelix psql -h 127.0.0.1 -U selbelix -d postgres -qc "CREATE DATABASE selbelix_vconnect"
[ -f "$app/bin/SelbeLix.WAP.VConnect.Api.dll" ] || (cd "$root" && dotnet build "$app" -v q -clp:NoSummary)
bash "$root/.ci/sqlserver"
run=/tmp/selbelix-vconnect-api
mkdir -p "$run"
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null ||
    { apt-get update -qq && apt-get install -y -qq mono-fastcgi-server4 nginx-light; }
cat > "$run/nginx.conf" <<CONF
daemon on;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi-temp;
    server {
        listen 127.0.0.1:8050;
        root $app;
        location / {
            fastcgi_pass 127.0.0.1:9050;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$run/nginx.conf"
pidfile=/tmp/selbelix-vconnect-api.pid
[ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
MONO_EVENTLOG_TYPE=local:/tmp/selbelix-vconnect-eventlog MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9050 \
    >/tmp/selbelix-vconnect-api.log 2>&1 &
echo $! > "$pidfile"
sleep 5
# The app starts (database, deployment service, scheduled tasks) on its first request.
curl -s -o /dev/null -m 600 -u selbelix:selbelix http://127.0.0.1:8050/ || true
echo "vConnect API: http://127.0.0.1:8050/ (fastcgi pid $(cat "$pidfile"))"
