#!/usr/bin/env bash
# Builds every program into bin/<program>/ (the tests project references each one) and the
# tests, then runs the tests under a virtual screen, since the programs are Windows Forms
# programs.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj
runner=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472 -name xunit.console.exe)
xvfb-run -a mono "$runner" bin/Tests/Tests.dll -parallel none -noappdomain
