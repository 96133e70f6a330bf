#!/usr/bin/env bash
# Starts the server stand-in and the stand-in Outlook with the add-in loaded.
#   ./start.sh                       start (installs the add-in first when it is not installed)
#   ./start.sh install|update|uninstall
set -uo pipefail
cd "$(dirname "$0")"
dotnet build PriroVel.slnx -nologo -v q || exit 1
export MONO_IOMAP=all
example=example/bin/Debug/net48/OutlookExample.exe
case "${1:-}" in
  install|update|uninstall) exec mono "$example" "$1" ;;
esac
settings=stubs/Server/settings.json
port=$(sed -nE 's/.*"port": ([0-9]+).*/\1/p' "$settings")
export OUTLOOKLIB_SERVER=127.0.0.1:$port
mono stubs/Server/bin/Debug/net48/TDServer.exe "$settings" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
[ -d "$HOME/.mono/registry/CurrentUser/software/braritor/outlookaddin" ] || mono "$example" install
echo "Agent URL: http://127.0.0.1:$port (users and spaces in $settings); sent mail in ${TMPDIR:-/tmp}/outlook-sent"
mono "$example" "$@"
