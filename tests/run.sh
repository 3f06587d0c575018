#!/usr/bin/env bash
# Builds the library and its tests, then runs the tests under Mono.
set -eu
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build tests/Server.Tests/Server.Tests.csproj -c Release -nologo -v quiet
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mono "$runner" tests/Server.Tests/bin/Release/net48/Server.Tests.dll -noshadow "$@"
