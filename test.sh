#!/usr/bin/env bash
# Builds the tests, starts the site with start.sh on a free port, runs the tests against it over HTTP
# (xunit's console runner under Mono), then stops the site.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
tests="$root/tests/DaldeMex.Tests"
dotnet build "$tests/DaldeMex.Tests.csproj" -nologo -v quiet
export PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
export DALDEMEX_URL="http://127.0.0.1:$PORT/" DALDEMEX_APP="$root/src/elreDor_-_IXDEZO-Presentation/DaldeMex"
log=$(mktemp)
"$root/start.sh" >"$log" 2>&1 &
site=$!
trap 'kill $site; wait $site; rm -f "$log"' EXIT
for i in $(seq 120); do
    curl -sf -o /dev/null "${DALDEMEX_URL}MultiMediaHandler.ashx" && break
    kill -0 $site 2>/dev/null || { cat "$log"; exit 1; }
    sleep 1
done
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" "$tests/bin/Debug/net48/DaldeMex.Tests.dll"
