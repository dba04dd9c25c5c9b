#!/usr/bin/env bash
# Starts or stops the example web app: nginx on 127.0.0.1:$PORT (default 8090) in front of
# Mono's FastCGI server on $PORT+1. Usage: bash examples/Web/web.sh start|stop
set -euo pipefail
dir=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8090}
fcgi=$((port + 1))
run=/tmp/cybetia-web-$port

stop() {
    for pid in "$run/nginx.pid" "$run/fastcgi.pid"; do
        [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
        rm -f "$pid"
    done
}

case "${1:-}" in
start)
    stop
    dotnet build "$dir/CybeTia.Example.csproj" >/dev/null
    mkdir -p "$run"
    setsid fastcgi-mono-server4 --applications=/:"$dir" --socket=tcp:127.0.0.1:$fcgi >"$run/fastcgi.log" 2>&1 </dev/null &
    echo $! >"$run/fastcgi.pid"
    cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log $run/access.log;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $dir;
        location / {
            fastcgi_pass 127.0.0.1:$fcgi;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    nginx -c "$run/nginx.conf" -p "$run"
    # The first request compiles the site; wait until the menu answers.
    for _ in $(seq 60); do
        if curl -sf "http://127.0.0.1:$port/service.ashx?sc=CybeTia.Example.ExampleService&op=Menu" >/dev/null; then
            echo "web example on http://127.0.0.1:$port/"
            exit 0
        fi
        sleep 1
    done
    echo "web example did not start; see $run" >&2
    stop
    exit 1
    ;;
stop)
    stop
    ;;
*)
    echo "usage: $0 start|stop" >&2
    exit 2
    ;;
esac
