#!/bin/bash
# Stand-in for Microsoft SQL Server: starts MariaDB (if it is not running), makes sure the
# MariaDB user of the stand-in exists, builds the stand-in if needed and starts it in the
# background. Installs nothing (see install.sh).
# Usage: start.sh [port] [instance]     (defaults 1433 SQLEXPRESS)
# Environment: STANDIN_LOG (default /tmp/SqlServerStandIn.log), STANDIN_PID (default
# /tmp/SqlServerStandIn.pid), NTLM_USER_FILE (default /tmp/SqlServerStandIn.ntlm_user).
# Clients connect with Integrated Security through gss-ntlmssp, which needs NTLM_USER_FILE
# (one line DOMAIN:user:password) in the client's environment; this script writes that file if
# it is missing. Stop with: kill $(cat /tmp/SqlServerStandIn.pid)
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
PORT="${1:-1433}"
INSTANCE="${2:-SQLEXPRESS}"
LOG="${STANDIN_LOG:-/tmp/SqlServerStandIn.log}"
PIDFILE="${STANDIN_PID:-/tmp/SqlServerStandIn.pid}"

if ! command -v mysqld_safe >/dev/null || [ ! -f /etc/gss/mech.d/mech.ntlmssp.conf ]; then
	echo "MariaDB or gss-ntlmssp missing: run $HERE/install.sh first" >&2
	exit 1
fi

NTLM_FILE="${NTLM_USER_FILE:-/tmp/SqlServerStandIn.ntlm_user}"
[ -f "$NTLM_FILE" ] || echo "STANDIN:$(id -un):standin" >"$NTLM_FILE"

if ! mysqladmin ping >/dev/null 2>&1; then
	service mariadb start >/dev/null 2>&1 || (mysqld_safe >/tmp/mariadb.log 2>&1 &)
	for i in $(seq 1 60); do
		mysqladmin ping >/dev/null 2>&1 && break
		sleep 1
	done
	mysqladmin ping >/dev/null
fi

mariadb -uroot <<'SQL'
CREATE USER IF NOT EXISTS 'sqlstandin'@'localhost' IDENTIFIED BY 'sqlstandin';
CREATE USER IF NOT EXISTS 'sqlstandin'@'127.0.0.1' IDENTIFIED BY 'sqlstandin';
GRANT ALL PRIVILEGES ON *.* TO 'sqlstandin'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'sqlstandin'@'127.0.0.1';
SQL

EXE="$HERE/bin/Debug/SqlServerStandIn.exe"
if [ ! -f "$EXE" ]; then
	dotnet build "$HERE/SqlServerStandIn.csproj" >/dev/null
fi

if [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then
	echo "SQL Server stand-in already running, pid $(cat "$PIDFILE"), log $LOG"
	echo "Clients need: export NTLM_USER_FILE=$NTLM_FILE"
	exit 0
fi

nohup mono "$EXE" -port "$PORT" -instance "$INSTANCE" >"$LOG" 2>&1 &
echo $! >"$PIDFILE"
for i in $(seq 1 30); do
	grep -q "listening" "$LOG" 2>/dev/null && break
	if ! kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then
		cat "$LOG"
		exit 1
	fi
	sleep 1
done
echo "SQL Server stand-in pid $(cat "$PIDFILE") on 127.0.0.1:$PORT instance $INSTANCE, log $LOG"
echo "Clients need: export NTLM_USER_FILE=$NTLM_FILE"
