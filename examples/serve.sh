#!/usr/bin/env bash
# Serves one portal example over HTTPS on 127.0.0.1 with a self-signed certificate, as the portals are served:
#   bash examples/serve.sh wap-admin-portal    # https://127.0.0.1:8091/, WAP admin API stand-in on http://127.0.0.1:30004/
#   bash examples/serve.sh wap-tenant-portal   # https://127.0.0.1:8092/, WAP tenant API stand-in on http://127.0.0.1:30005/,
#                                               # the billing API reached directly through http://127.0.0.1:30006/
#   bash examples/serve.sh azurestack-portal   # https://127.0.0.1:8093/ (the extension's home)
#   bash examples/serve.sh NAME stop            # stops it
# Builds the example (NO_BUILD=1 skips that), starts fastcgi-mono-server4 and nginx in front; nginx also stands in for
# the portal's API, forwarding a registered service's path to the API behind it (BILLING_API, VCONNECT_API).
set -euo pipefail
cd "$(dirname "$0")/.."
name=$1
app=$PWD/examples/$name
run=${RUN_DIR:-/tmp/selbelix-$name}
billing=${BILLING_API:-http://127.0.0.1:8081/}
vconnect=${VCONNECT_API:-http://127.0.0.1:8050/}
# WAP calls a registered resource provider with its registered Basic login (the vConnect API's Web.config one by default)
# and names the signed-in user (AuthenticatedUserName: here the name the extension sends on).
vconnect_login=$(printf %s "${VCONNECT_API_LOGIN:-selbelix:selbelix}" | base64)
case $name in
  wap-admin-portal) port=8091 fcgi=9091 api_port=30004 forward="
    location /services/selbelix-billing/ { proxy_pass ${billing}admin/; }
    location /services/selbelix-vconnect/ { proxy_pass ${vconnect}admin/; }" ;;
  wap-tenant-portal) port=8092 fcgi=9092 api_port=30005 forward="
    location ~ ^/subscriptions/([^/]+)/services/selbelix-billing/(.*)\$ { proxy_pass ${billing}subscriptions/\$1/\$2\$is_args\$args; }
    location ~ ^/subscriptions/([^/]+)/services/selbelix-vconnect/(.*)\$ { proxy_set_header Authorization \"Basic $vconnect_login\";
      proxy_set_header AuthenticatedUserName \$http_x_vconnect_username;
      proxy_pass ${vconnect}subscriptions/\$1/\$2\$is_args\$args; }
  }
  server {
    listen 127.0.0.1:30006;
    location / { proxy_pass $billing; }" ;;
  azurestack-portal) port=8093 fcgi=9093 api_port=30093 forward="" ;;
  *) echo "unknown example: $name" >&2; exit 2 ;;
esac
mkdir -p "$run"
for p in nginx fastcgi; do
  [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null || true
  rm -f "$run/$p.pid"
done
[ "${2:-}" = stop ] && exit 0

command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null && command -v openssl >/dev/null ||
  { apt-get update -qq && apt-get install -y -qq mono-fastcgi-server4 nginx-light openssl; }
[ -n "${NO_BUILD:-}" ] || dotnet build "$app" -v q -clp:NoSummary
# WAP's own data (plans, users, subscriptions) for the WAP stand-in, when the example brings some.
[ -f "$app/wap-store.json" ] && cp "$app/wap-store.json" "$run/" && export WAP_STANDIN_STORE=$run/wap-store.json
[ -f "$run/portal.crt" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=127.0.0.1 \
  -keyout "$run/portal.key" -out "$run/portal.crt" 2>/dev/null

cat > "$run/nginx.conf" <<CONF
daemon on;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi-temp;
  proxy_temp_path $run/proxy-temp;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port ssl;
    ssl_certificate $run/portal.crt;
    ssl_certificate_key $run/portal.key;
    root $app;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
  server {
    listen 127.0.0.1:$api_port;$forward
  }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:$fcgi \
  /logfile="$run/fastcgi.log" /loglevels=Standard >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
for i in $(seq 60); do
  code=$(curl -sk -o /dev/null -w '%{http_code}' "https://127.0.0.1:$port/" || true)
  [ "$code" != 000 ] && [ "$code" != 502 ] && break
  sleep 2
done
echo "$name on https://127.0.0.1:$port/ (logs in $run)"
