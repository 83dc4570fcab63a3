#!/usr/bin/env bash
# Builds everything and runs all tests under Mono in Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Host/WeldavikHost.csproj -nologo -v q
dotnet build tests/Archiver.Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
MONO_IOMAP=all xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/Archiver.Tests.dll -parallel none -noappdomain "$@"
