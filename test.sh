#!/usr/bin/env bash
# Builds everything (program, stand-ins, tests) and runs the tests from the output folder under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/SysFrame.Tests.csproj -nologo -v q
cd out
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" mono xunit.console.exe SysFrame.Tests.dll -appdomains denied -parallel none "$@"
