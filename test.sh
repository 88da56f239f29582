#!/usr/bin/env bash
# The test command: installs Mono when it is missing, builds the solution, runs the tests under
# Mono with xunit's console runner and ends with the line "N passed, N failed".
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
dotnet build MovieMaker.sln
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=tests/bin/results.xml
rm -f "$results"
mono "$runner" tests/bin/Debug/net48/MovieMaker.Tests.dll -noappdomain -xml "$results" || true
summary=$(grep -o '<assembly [^>]*>' "$results")
total=$(echo "$summary" | grep -o ' total="[0-9]*"' | grep -o '[0-9]*')
passed=$(echo "$summary" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
echo "$passed passed, $((total - passed)) failed"
[ "$passed" -gt 0 ] && [ "$passed" -eq "$total" ]
