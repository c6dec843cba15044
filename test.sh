#!/usr/bin/env bash
# Builds the library, the stand-ins, the example and the tests, then runs the tests under Mono
# with a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build example/Example.csproj -c Release -nologo -v q
dotnet build tests/Tests.csproj -c Release -nologo -v q
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -parallel none "$@"
