#!/usr/bin/env bash
# Runs testrun as its code expects: the test page served at http://127.0.0.1/smtp-mailer-tests/ (nginx on
# port 80) and the SMTP stand-in on 127.0.0.1:25, both as root. The mail lands in the folder named
# C:\inetpub\mailroot\drop under Dalvotra/testrun. testrun waits for Enter at the end.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
here=$root/Dalvotra/testrun
bin=$here/bin/Debug
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
cat > "$run/nginx.conf" <<CONF
daemon off;
user root;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  include /etc/nginx/mime.types;
  access_log off;
  server { listen 127.0.0.1:80; root $here; index index.html; }
}
CONF
nginx -c "$run/nginx.conf" &
cd "$here"
mono "$root/stubs/SmtpServer/bin/Debug/SmtpServer.exe" 127.0.0.1 25 &
sleep 2
mono "$bin/testrun.exe"
