#!/usr/bin/env bash
# The project's test command: installs and starts what the tests need, builds and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
export LANG=de_DE.UTF-8 LC_ALL=de_DE.UTF-8 MONO_IOMAP=all DOTNET_CLI_UI_LANGUAGE=en DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
# The tray host's tests need a display: a virtual one unless one is set.
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  # A socket left by an ended Xvfb is not a server: start one unless the lock's process lives.
  if ! kill -0 "$(tr -d ' \n' < /tmp/.X99-lock 2>/dev/null)" 2>/dev/null; then
    rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
    Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
    for _ in $(seq 50); do [ -e /tmp/.X11-unix/X99 ] && break; sleep 0.2; done
  fi
fi
dotnet test tests/Welrotix.Tests.csproj
