#!/usr/bin/env bash
# Starts the host stand-in on PROJECT_DIR and USER_DIR, building it first if needed.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/stubs/Host/bin/Debug/net48/WeldavikHost.exe"
[ -f "$exe" ] || dotnet build "$here/stubs/Host/WeldavikHost.csproj" -nologo -v q
MONO_IOMAP=all exec mono "$exe" "$@"
