#!/usr/bin/env bash
# Starts the stand-in API on 127.0.0.1:5000 and the client on 127.0.0.1:5100; Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Kick_Events.sln
(cd stubs/KickEventsApi && exec dotnet run --no-build --urls http://127.0.0.1:5000) &
api=$!
trap 'kill $api 2>/dev/null' EXIT
cd src/Kick_Events && dotnet run --no-build --urls http://127.0.0.1:5100
