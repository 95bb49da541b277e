#!/usr/bin/env bash
# Installs what SmsServer needs on Debian, starts MariaDB with the project's database and builds
# the solution with the modem stand-in (stubs/). Safe to run again.
set -e
cd "$(dirname "$0")"
PKGS="mono-complete mariadb-server unixodbc odbc-mariadb socat gcc"
if ! dpkg -s $PKGS >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PKGS >/dev/null
fi
# The connection strings in the code name these two drivers.
DRIVER=$(find /usr/lib -name libmaodbc.so | head -n 1)
for name in "MySQL ODBC 5.1 Driver" "MySQL ODBC 3.51 Driver"; do
  grep -q "^\[$name\]" /etc/odbcinst.ini 2>/dev/null || printf '[%s]\nDriver=%s\n\n' "$name" "$DRIVER" >> /etc/odbcinst.ini
done
if ! mysqladmin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql <<SQL
CREATE DATABASE IF NOT EXISTS smsserver;
CREATE USER IF NOT EXISTS 'smsserver'@'localhost' IDENTIFIED BY 'smsserver';
GRANT ALL ON smsserver.* TO 'smsserver'@'localhost';
SQL
mysql smsserver < SmsServer/schema.sql
gcc -shared -fPIC -o stubs/ioctlshim.so stubs/ioctlshim.c -ldl
dotnet build SmsServer.slnx -v q -nologo
