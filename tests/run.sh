#!/usr/bin/env bash
# Builds the library, its tests and the stand-ins, then runs the tests under Mono with the
# modem-line shim that lets Mono's SerialPort open a pty.
set -eu
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
gcc -shared -fPIC -o stubs/serial/modem_lines_shim.so stubs/serial/modem_lines_shim.c -ldl
dotnet build tests/Server.Tests/Server.Tests.csproj -c Release -nologo -v quiet
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
LD_PRELOAD="$PWD/stubs/serial/modem_lines_shim.so" mono "$runner" tests/Server.Tests/bin/Release/net48/Server.Tests.dll -noshadow "$@"
