#!/bin/bash
# Starts the MOMAdapter Web Service of out/web (made by the build): mono-fastcgi-server4 on port 9000
# behind nginx on port 8080, at http://localhost:8080/MOMAdapter/MOMAdapter.asmx. The message DB
# of UFMOMCF/MOMServer.xml is taken from the folder this is started in. "start.sh stop" stops both.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=$here/../../out/web-run
mkdir -p "$run"
if [ "$1" = stop ]; then
  nginx -c "$here/nginx.conf" -p "$run/" -s stop
  kill "$(cat "$run/fastcgi.pid")"
  exit
fi
MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/MOMAdapter:"$here/../../out/web" /socket=tcp:127.0.0.1:9000 \
  > "$run/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$run/fastcgi.pid"
for i in $(seq 100); do
  (exec 3<> /dev/tcp/127.0.0.1/9000) 2> /dev/null && break
  sleep 0.2
done
nginx -c "$here/nginx.conf" -p "$run/"
