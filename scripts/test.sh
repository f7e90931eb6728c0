#!/usr/bin/env bash
# The project's test command: installs and starts what the tests need, builds and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
export LANG=de_DE.UTF-8 LC_ALL=de_DE.UTF-8 MONO_IOMAP=all
dotnet test tests/Welrotix.Tests.csproj
