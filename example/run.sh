#!/usr/bin/env bash
# The start: builds the game, runs the server stand-in (stubs/Server, when there) in the background
# and the headless player (example/) in front with stdin passed through (one command a line:
# key <KeyCode> | click <object> | send <Component> <Method> [arg] | wait <seconds> | quit).
# Settings: GAME_SERVER_PORT (8085), GAME_SERVER_URL, UNITY_PERSISTENT_DATA_PATH, BUILD_DIR.
set -euo pipefail
cd "$(dirname "$0")/.."
export BUILD_DIR="${BUILD_DIR:-${TMPDIR:-/tmp}/slots-example-build}"
export GAME_SERVER_PORT="${GAME_SERVER_PORT:-8085}"
export GAME_SERVER_URL="${GAME_SERVER_URL:-http://127.0.0.1:$GAME_SERVER_PORT}"
mkdir -p "$BUILD_DIR"

dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly >&2

if [ -f stubs/Server/Server.csproj ]; then
	dotnet build stubs/Server/Server.csproj -nologo -v q -clp:ErrorsOnly >&2
	# Own session, so that the server and the process dotnet run starts stop together.
	setsid dotnet run --no-build --project stubs/Server < /dev/null > "$BUILD_DIR/server.log" 2>&1 &
	server=$!
	trap 'kill -- -$server 2>/dev/null || true' EXIT
	# Up when it says it listens (another program on the port would answer too).
	for i in $(seq 300); do
		grep -q '^game server stand-in:' "$BUILD_DIR/server.log" 2>/dev/null && break
		if ! kill -0 "$server" 2>/dev/null || [ "$i" = 300 ]; then
			echo "server stand-in did not come up, see $BUILD_DIR/server.log" >&2
			exit 1
		fi
		sleep 0.2
	done
fi

dotnet run --no-build --project example/Example.csproj
