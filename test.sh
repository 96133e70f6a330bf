#!/usr/bin/env bash
# Builds the add-in, its stand-ins and its tests, starts the server stand-in on this machine,
# and runs every test under Mono in a virtual display. Ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build PriroVel.slnx -nologo -v q || exit 1

work=$(mktemp -d)
port=${TD_TEST_PORT:-8766}
sed -e "s#\"port\": [0-9]*#\"port\": $port#" -e "s#\"dataFolder\": \"[^\"]*\"#\"dataFolder\": \"$work/server\"#" \
    stubs/Server/settings.json > "$work/settings.json"
mono stubs/Server/bin/Debug/net48/TDServer.exe "$work/settings.json" > "$work/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$work"' EXIT
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done

export TD_SERVER_URL=http://127.0.0.1:$port TD_SERVER_DATA=$work/server OUTLOOKLIB_SERVER=127.0.0.1:$port MONO_IOMAP=all
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mkdir -p "$work/home"
HOME="$work/home" xvfb-run -a mono "$runner" tests/bin/Debug/net48/PriroVel.Tests.dll -noshadow -noappdomain "$@" | tee "$work/out"

summary=$(grep -E "Total: [0-9]+" "$work/out" | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
