#!/usr/bin/env bash
# Serves the conversion pages of site/ on 127.0.0.1:CONVERSION_PORT (default 8014) until stopped:
# the Mono FastCGI server runs the site on 127.0.0.1:CONVERSION_FCGI_PORT (default 8015) and nginx hands it the requests.
set -euo pipefail
cd "$(dirname "$0")"
# web.config names the SQL Server stand-in by this setting
export SQLSERVER_PORT=${SQLSERVER_PORT:-14330}
SITE=$PWD/site
PORT=${CONVERSION_PORT:-8014}
FCGI_PORT=${CONVERSION_FCGI_PORT:-8015}
RUN=$(mktemp -d /tmp/conversion-site.XXXXXX)
sed -e "s#@RUN@#$RUN#g" -e "s#@SITE@#$SITE#g" -e "s#@PORT@#$PORT#g" -e "s#@FCGI_PORT@#$FCGI_PORT#g" nginx.conf > "$RUN/nginx.conf"
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
FCGI=$!
nginx -c "$RUN/nginx.conf" &
NGINX=$!
trap 'kill $NGINX $FCGI 2>/dev/null; wait; rm -rf "$RUN"' EXIT INT TERM
wait
