#!/usr/bin/env bash
# Starts what MivaLia needs to run headless on this machine (run as root; safe to run again):
#  - MariaDB (installed from Debian's packages if missing), loaded with MivaLia/db/mivalia.sql
#  - stubs/WebServer, the stand-in for the company's web server, on http://127.0.0.1:5080
#    (port from MIVALIA_WEB_PORT; log /tmp/mivalia-web.log, pid /tmp/mivalia-web.pid)
# At the end it prints the MIVALIA_DB and MIVALIA_UPLOAD settings for the app (it exports nothing).
set -euo pipefail
exec </dev/null  # piped host commands after this script are for the app, not for apt or dotnet

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(dirname "$here")"
port="${MIVALIA_WEB_PORT:-5080}"
web_log=/tmp/mivalia-web.log
web_pid=/tmp/mivalia-web.pid

db_up() { mariadb -e 'select 1' >/dev/null 2>&1; }
port_up() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }

# --- MariaDB ---------------------------------------------------------------
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  echo "installing mariadb-server"
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! db_up; then
  echo "starting MariaDB"
  if ! service mariadb start; then
    echo "service mariadb start failed; starting mysqld_safe in the background"
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    setsid nohup mysqld_safe >/tmp/mivalia-mariadb.log 2>&1 </dev/null &
  fi
  for _ in $(seq 60); do db_up && break; sleep 1; done
  db_up || { echo "MariaDB did not answer within 60 s" >&2; exit 1; }
fi

echo "loading MivaLia/db/mivalia.sql"
mariadb < "$repo/MivaLia/db/mivalia.sql"

# --- web server stand-in ---------------------------------------------------
if ! port_up; then
  echo "building stubs/WebServer"
  dotnet build "$here/WebServer/WebServer.csproj" -c Release -nologo -v q
  dll="$(ls "$here"/WebServer/bin/Release/*/WebServer.dll | head -n 1)"
  echo "starting WebServer on http://127.0.0.1:$port (log $web_log)"
  setsid nohup dotnet "$dll" --urls "http://127.0.0.1:$port" >"$web_log" 2>&1 </dev/null &
  echo $! >"$web_pid"
  for _ in $(seq 60); do port_up && break; sleep 1; done
  port_up || { echo "WebServer did not answer within 60 s; see $web_log" >&2; exit 1; }
else
  echo "port $port already answers; WebServer not started"
fi

echo
echo "Settings for the app:"
echo "MIVALIA_DB='Server=127.0.0.1;Port=3306;Database=mivalia;User ID=mivalia;Password=mivalia'"
echo "MIVALIA_UPLOAD='http://127.0.0.1:$port/mivalia/'"
