#!/usr/bin/env bash
# Starts the SQL Server stand-in (built beforehand) on port 1433 unless a server answers there
# already; prints the PID of the one it started.
answers() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
answers && exit 0
dotnet "$(dirname "$0")/bin/Debug/SqlServer.dll" >"${TMPDIR:-/tmp}/zenleza-sqlserver.log" 2>&1 &
echo $!
for _ in $(seq 150); do answers && exit 0; sleep 0.2; done
echo "The SQL Server stand-in did not start; see ${TMPDIR:-/tmp}/zenleza-sqlserver.log" >&2
exit 1
