#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a free loopback port with a fresh data
# folder, runs every test under Mono (and Xvfb when there is no display), then stops the stand-in.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo || exit 1
dotnet build tests/SetupDatabase.Tests/SetupDatabase.Tests.csproj -v q -nologo || exit 1

port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port "$port" --data "$data" > "$data/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
export WELTAZO_TEST_SERVER="127.0.0.1,$port"

runner=tests/SetupDatabase.Tests/bin/Debug/net48/xunit.console.exe
xvfb=""; [ -z "${DISPLAY:-}" ] && xvfb="xvfb-run -a"
# In the runner's own app domain: unloading a test domain aborts Mono's timer thread, which can
# leave the runner hanging after the last test.
$xvfb mono "$runner" tests/SetupDatabase.Tests/bin/Debug/net48/SetupDatabase.Tests.dll -noshadow -parallel none -appdomains denied 2>&1 | tee "$data/tests.log"
summary=$(grep -E 'Total: [0-9]+' "$data/tests.log" | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
passed=$((total - failed - skipped))
echo "$passed passed, $((failed + errors)) failed"
[ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
