#!/usr/bin/env bash
# Builds the example, starts the virtual serial line and the stand-in robot, runs the example
# against them and stops what it started.
set -eu
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
gcc -shared -fPIC -o stubs/serial/modem_lines_shim.so stubs/serial/modem_lines_shim.c -ldl
dotnet build example/Example.csproj -c Release -nologo -v quiet
dotnet build stubs/robot/StandInRobot.csproj -c Release -nologo -v quiet
work=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$work"' EXIT
socat pty,raw,echo=0,link="$work/tool" pty,raw,echo=0,link="$work/robot" &
sleep 0.5
log=()
for i in $(seq 0 9); do
  if [ "$i" = 0 ]; then values=(132776716 615 251 90 125); else values=(-1 65535 65535 65535 65535); fi
  ids=(32 117 107 131 97)
  for f in 0 1 2 3 4; do log+=(--param "$((ids[f] + i))=${values[f]}"); done
done
mono stubs/robot/bin/Release/net48/StandInRobot.exe --serial "$work/robot" --family 1 --configuration 3 \
  --release 300 --mainboard 7 --board-version MB-7 --robot-serial RS123 --mainboard-serial M456 \
  --messages 2,0,0,7 "${log[@]}" > /dev/null &
sleep 0.7
LD_PRELOAD="$PWD/stubs/serial/modem_lines_shim.so" mono example/bin/Release/net48/Example.exe "$work/tool" "$work"
