#!/usr/bin/env bash
# Serves MagSiteMan1 and the MagSiteDist stand-in on http://127.0.0.1:8080: fastcgi-mono-server4
# behind nginx, both stopped when this script ends. An argument names another application folder.
set -e
root=$(cd "$(dirname "$0")" && pwd)
app=${1:-$root/MagSiteMan1}
export MONO_IOMAP=all
mkdir -p "$root/run"
fastcgi-mono-server4 /applications=/:"$app",/MagSiteDist:"$root/stubs/MagSiteDist" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
nginx -p "$root" -c nginx.conf &
nginx=$!
trap 'kill $fastcgi $nginx 2>/dev/null' EXIT
trap 'exit 0' INT TERM
wait
