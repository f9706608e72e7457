#!/usr/bin/env bash
# Builds every project, starts the SQL Server stand-in when nothing answers on port 1433, runs the
# tests on Mono under Xvfb, and stops the stand-in it started.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZenleZaGT.sln -nologo -v q
server=$(stubs/SqlServer/start.sh)
trap '[ -z "$server" ] || kill "$server"' EXIT
out=$(mktemp)
status=0
MONO_IOMAP=all xvfb-run -a dotnet test tests/ZenleZaGT.Tests --no-build "$@" 2>&1 | tee "$out" || status=$?
grep -q "Test Run Aborted" "$out" && status=1
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$out"
exit $status
