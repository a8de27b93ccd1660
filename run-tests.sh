#!/usr/bin/env bash
# Builds every part (RenteNix.slnx) and runs all test assemblies under Mono with xunit.runner.console.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build RenteNix.slnx -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mapfile -t dlls < <(ls tests/*/bin/Debug/*.Tests.dll)
out=$(mktemp)
mono "$runner" "${dlls[@]}" -noappdomain "$@" 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
read -r total failed errors < <(grep -oP 'Total:\s+\d+, Errors:\s+\d+, Failed:\s+\d+' "$out" | awk -F'[:,] *' '{t+=$2; e+=$4; f+=$6} END {print t+0, f+0, e+0}')
echo "$((total - failed - errors)) passed, $((failed + errors)) failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
