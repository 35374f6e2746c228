#!/usr/bin/env bash
# Serves the vConnect web API (issue 19): fastcgi-mono-server4 on 127.0.0.1:9050 behind nginx on 127.0.0.1:8050.
# Starts PostgreSQL (.ci/postgres) and builds the app first when its bin/ is missing. Log: /tmp/selbelix-vconnect-api.log
set -euo pipefail
app=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$app/../.." && pwd)
bash "$root/.ci/postgres"
[ -f "$app/bin/SelbeLix.WAP.VConnect.Api.dll" ] || (cd "$root" && dotnet build "$app" -v q -clp:NoSummary)
cat > /etc/nginx/conf.d/selbelix-vconnect-api.conf <<CONF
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
CONF
nginx -t -q
if pgrep -x nginx >/dev/null; then nginx -s reload; else nginx; fi
pidfile=/tmp/selbelix-vconnect-api.pid
[ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9050 \
    >/tmp/selbelix-vconnect-api.log 2>&1 &
echo $! > "$pidfile"
echo "vConnect API: http://127.0.0.1:8050/ (fastcgi pid $(cat "$pidfile"))"
