#!/usr/bin/env bash
# Starts the stand-in server on 127.0.0.1 and the app on the stand-in device host pointed at it;
# stops the server when the host ends. Usage: stubs/start.sh [PORT] [server options, e.g. --forced-version V3.1.0]
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${1:-5080}"; shift || true
dotnet build stubs/Server/Server.csproj -v q -nologo
dotnet build stubs/Host/Host.csproj -v q -nologo
dotnet run --no-build --project stubs/Server/Server.csproj -- --urls "http://127.0.0.1:$PORT" "$@" > server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
until grep -q "Now listening" server.log 2>/dev/null; do sleep 0.2; done
echo "server on 127.0.0.1:$PORT; its console (SMS and verification codes) is in server.log"
dotnet run --no-build --project stubs/Host/Host.csproj -- --api "http://127.0.0.1:$PORT/api/{0}"
