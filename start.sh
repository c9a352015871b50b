#!/usr/bin/env bash
# Builds DaldeMex, then serves it at http://127.0.0.1:$PORT/ (8080 by default):
# Debian's fastcgi-mono-server4 runs the application at "/", Debian's nginx forwards every request to it.
# Runs until stopped (Ctrl-C).
set -euo pipefail
PORT=${PORT:-8080}
root=$(cd "$(dirname "$0")" && pwd)
app="$root/src/elreDor_-_IXDEZO-Presentation/DaldeMex"
dotnet build "$app/DaldeMex.csproj" -nologo -v quiet >&2
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
cat > "$run/nginx.conf" <<CONF
daemon off;
master_process off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $app\$fastcgi_script_name;
            fastcgi_pass unix:$run/fastcgi.sock;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$app" /socket=unix:"$run/fastcgi.sock" >"$run/fastcgi.log" 2>&1 &
nginx -e "$run/error.log" -c "$run/nginx.conf" &
echo "DaldeMex: http://127.0.0.1:$PORT/IXDEZO_Index.aspx"
wait
