#!/usr/bin/env bash
# Starts the program here: builds the host example and the game-server stand-in, starts the stand-in on a free port
# and runs the host pointed at it, with the app-data folder given (kept between runs) or a fresh one.
#   stubs/start.sh [APP_DATA_FOLDER]
# Type lines (tap N, type N TEXT, pick N INDEX, slide N VALUE, tab NAME, back, account NAME, wait SECONDS, quit)
# or pipe them in. The stand-in's requests and the stand-ins' log go to files named at the start.
# ARTIFACTS=<folder> builds into that artifacts path instead of the projects' bin and obj folders.
set -euo pipefail
cd "$(dirname "$0")/.."
build=(-nologo -v q)
[ -n "${ARTIFACTS:-}" ] && build+=(--artifacts-path "$ARTIFACTS")
for project in stubs/GameServer stubs/Sidelines.Host; do
    out=$(dotnet build "$project" "${build[@]}" 2>&1) || { echo "$out" >&2; exit 1; }
done
server_dll=$(dotnet build stubs/GameServer "${build[@]}" -getProperty:TargetPath)
host_dll=$(dotnet build stubs/Sidelines.Host "${build[@]}" -getProperty:TargetPath)

app_data=${1:-$(mktemp -d "${TMPDIR:-/tmp}/sidelines-app.XXXXXX")}
logs=$(mktemp -d "${TMPDIR:-/tmp}/sidelines-logs.XXXXXX")
mkdir -p "$app_data"

dotnet "$server_dll" --port 0 > "$logs/server.log" 2>&1 &
server_pid=$!
trap 'kill $server_pid 2>/dev/null || true' EXIT
until grep -q "listening on" "$logs/server.log" 2>/dev/null; do
    kill -0 $server_pid 2>/dev/null || { cat "$logs/server.log" >&2; exit 1; }
    sleep 0.1
done
server=$(sed -n 's/.*listening on //p' "$logs/server.log" | head -n 1)
echo "game server: $server (requests: $logs/server.log); app data: $app_data; log: $logs/host.log" >&2

SIDELINES_APPDATA="$app_data" SIDELINES_SERVER="$server" dotnet "$host_dll" 2> "$logs/host.log"
