#!/usr/bin/env bash
# Starts the back-end stand-in, then the app on the host stand-in; type 'help' for the touches.
set -e
cd "$(dirname "$0")"
dotnet build stubs/Server -v q -nologo >/dev/null
dotnet build stubs/Host -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/DrabeTor.Server.dll &
server=$!
trap 'kill $server' EXIT
until curl -s "${DRABETOR_HOST:-http://127.0.0.1:5080/}api/languages" >/dev/null; do sleep 0.5; done
# libvlc and ALSA report the missing sound card on standard error: that goes to a log.
dotnet stubs/Host/bin/Debug/net10.0/DrabeTor.Host.dll 2>>"${TMPDIR:-/tmp}/drabetor-host.log"
