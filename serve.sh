#!/usr/bin/env bash
# Builds SyriVex.Web into example/bin and serves example/ on 127.0.0.1:$PORT (default 8080):
# nginx in front of Mono's ASP.NET host (fastcgi-mono-server4), in the foreground until Ctrl-C.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8080}
site=$PWD/example
dotnet build src/SyriVex.Web.csproj -o "$site/bin" -nologo -v q
tmp=$(mktemp -d)
cat > "$tmp/nginx.conf" <<CONF
daemon off;
user $(id -un);
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
	access_log off;
	client_body_temp_path $tmp/body;
	fastcgi_temp_path $tmp/fastcgi;
	proxy_temp_path $tmp/proxy;
	uwsgi_temp_path $tmp/uwsgi;
	scgi_temp_path $tmp/scgi;
	server {
		listen 127.0.0.1:$port;
		root $site;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass unix:$tmp/fastcgi.sock;
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=unix /filename="$tmp/fastcgi.sock" &
pids=$!
nginx -c "$tmp/nginx.conf" -p "$tmp" &
pids="$pids $!"
trap 'kill $pids 2>/dev/null; wait; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
echo "Serving $site on http://127.0.0.1:$port/ (Ctrl-C stops)"
wait
