#!/usr/bin/env bash
# Builds every part into bin/ and, with "test", runs all tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libwin32standin.so stubs/win32/win32standin.c -lpthread
dotnet build tests/Tests.csproj -nologo -v:q
if [ "${1:-}" = "test" ]; then
  runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472)/xunit.console.exe
  export MONO_IOMAP=all
  xvfb-run -a mono "$runner" bin/MediaControl.Tests.dll -noshadow -parallel none -xml bin/results.xml | tee bin/test.log
fi
