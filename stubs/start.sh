#!/usr/bin/env bash
# Builds if needed, starts the EFR stand-in in the background (port EFR_PORT, 5618 by default,
# which is the plug-in's default BaseUrl) and runs the host example with the plug-in loaded.
# Usage: stubs/start.sh [script]   Without a script the commands are typed at the prompt.
set -euo pipefail
cd "$(dirname "$0")/.."
build=$(dotnet build --nologo -v q 2>&1) || { echo "$build"; exit 1; }
mono stubs/EfrService/bin/Debug/net48/EfrService.exe "${EFR_PORT:-5618}" &
efr=$!
trap 'kill $efr 2>/dev/null' EXIT
sleep 1
mono stubs/HostExample/bin/Debug/net48/HostExample.exe "$@"
