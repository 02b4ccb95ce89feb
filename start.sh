#!/usr/bin/env bash
# Starts the app on the phone stand-in against the server stand-in, both on this machine.
# Usage: ./start.sh [port]   (the server's port, 5080 by default)
set -e
cd "$(dirname "$0")"
port=${1:-5080}
dotnet build Financial.sln -nologo -v q -clp:NoSummary
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" &
server=$!
trap 'kill $server' EXIT
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll "http://127.0.0.1:$port/"
