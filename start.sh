#!/usr/bin/env bash
# Starts the contact book at http://127.0.0.1:${PORT:-8080}/login.aspx in nginx with mono-fastcgi-server4,
# the update-feed stand-in (stubs/UpdateFeed) at http://127.0.0.1:${FEED_PORT:-8081}/updates.xml, and the SMTP
# stand-in (stubs/SmtpServer) at 127.0.0.1:${SMTP_PORT:-2525}, dropping mail into App_Data/mail of the web folder.
# Builds the database from App_Data/contactbook.sql when it is missing. Runs until stopped (Ctrl-C).
# WEBROOT may name another copy of the web folder, as the tests do.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
web=$(cd "${WEBROOT:-$root/RalreLor.ContactBook/web}" && pwd)
port=${PORT:-8080}
feed_port=${FEED_PORT:-8081}
smtp_port=${SMTP_PORT:-2525}
[ -f "$web/bin/RalreLor.ContactBook.dll" ] || { echo "build first: dotnet build" >&2; exit 1; }
[ -f "$web/App_Data/contactbook.db" ] || sqlite3 "$web/App_Data/contactbook.db" < "$web/App_Data/contactbook.sql"
mkdir -p "$web/photos"
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
cat > "$run/nginx.conf" <<CONF
daemon off;
$( [ "$(id -u)" = 0 ] && echo "user root;" )
pid $run/nginx.pid;
error_log $run/error.log;
worker_processes 1;
events {}
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port;
    location = / { return 302 /login.aspx; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $web\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$run/fcgi.sock;
    }
  }
  server {
    listen 127.0.0.1:$feed_port;
    root $root/stubs/UpdateFeed;
  }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 --applications="/:$web" --socket=unix --filename="$run/fcgi.sock" --printlog=false &
nginx -c "$run/nginx.conf" &
mono "$root/stubs/SmtpServer/bin/Debug/SmtpServer.exe" 127.0.0.1 "$smtp_port" "$web/App_Data/mail" &
echo "contact book: http://127.0.0.1:$port/login.aspx"
wait
