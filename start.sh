#!/usr/bin/env bash
# Builds the program and the SQL Server stand-in, starts the stand-in on 127.0.0.1,${PORT:-1433}
# with its databases in ${DATA:-./data}, and opens the main window under Mono (Xvfb when there is
# no display). Connect to server 127.0.0.1,1433 with SQL Server Authentication, any login name and
# password.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo || exit 1
dotnet build src/SetupDatabase.csproj -v q -nologo || exit 1
mkdir -p "${DATA:-data}"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port "${PORT:-1433}" --data "${DATA:-data}" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
xvfb=""; [ -z "${DISPLAY:-}" ] && xvfb="xvfb-run -a"
$xvfb mono src/bin/Debug/net48/SetupDatabase.exe
