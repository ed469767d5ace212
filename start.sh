#!/usr/bin/env bash
# Creates the database and its user when missing, loads the schema and seed, builds the site and
# serves it on http://127.0.0.1:8080/ (nginx in front of fastcgi-mono-server4) until stopped.
# MariaDB is started here when it is not running, and stopped with the site.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run site/App_Data
pids=""
trap 'kill $pids 2>/dev/null; wait; exit' INT TERM
trap 'kill $pids 2>/dev/null' EXIT
if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql: /run/mysqld
    mariadbd --user=mysql >run/mariadb.log 2>&1 &
    pids="$!"
    for _ in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS transport;
CREATE USER IF NOT EXISTS 'transport'@'localhost' IDENTIFIED BY 'transport';
CREATE USER IF NOT EXISTS 'transport'@'127.0.0.1' IDENTIFIED BY 'transport';
GRANT ALL ON transport.* TO 'transport'@'localhost', 'transport'@'127.0.0.1';
SQL
mysql -uroot transport <db/transport.sql
dotnet build site --nologo -v q
fastcgi-mono-server4 /applications=/:"$PWD/site/" /socket=tcp:127.0.0.1:9080 >run/fastcgi.log 2>&1 &
pids="$pids $!"
nginx -p "$PWD/" -c nginx.conf &
pids="$pids $!"
echo "Serving http://127.0.0.1:8080/Login.aspx (Ctrl+C stops)"
wait
