#!/usr/bin/env bash
# Serves Default.aspx on http://127.0.0.1:PORT/ (PORT: first argument, 8080 by default) with nginx and
# mono-fastcgi-server4 (FastCGI on PORT+1); DatePicker.js comes from Zentenor.ExLib. Ctrl+C stops both.
# Needs: apt-get install nginx mono-fastcgi-server4, and bin/ filled by: dotnet build ZentenorWebShop.slnx
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
	include /etc/nginx/mime.types;
	charset utf-8;
	access_log off;
	server {
		listen 127.0.0.1:$port;
		root $here;
		location = /DatePicker.js { alias $here/../../Zentenor.ExLib/WebControl/DatePicker.js; }
		location / {
			index Default.aspx;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:$((port + 1));
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:$((port + 1)) > "$run/fastcgi.log" 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
echo "http://127.0.0.1:$port/"
nginx -c "$run/nginx.conf" -g "daemon off;"
