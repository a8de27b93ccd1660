#!/usr/bin/env bash
# Builds every part (RenteNix.slnx) and runs all test assemblies under Mono with xunit.runner.console.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build RenteNix.slnx -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
out=$(mktemp)
rc=0
for dll in tests/*/bin/Debug/*.Tests.dll; do
  # The runner copied beside each test assembly is the entry program.
  mono "$(dirname "$dll")/xunit.console.exe" "$dll" -noappdomain "$@" 2>&1 | tee -a "$out"
  [ "${PIPESTATUS[0]}" -eq 0 ] || rc=1
done
read -r total failed errors < <(grep -oP 'Total:\s+\d+, Errors:\s+\d+, Failed:\s+\d+' "$out" | awk -F'[:,] *' '{t+=$2; e+=$4; f+=$6} END {print t+0, f+0, e+0}')
echo "$((total - failed - errors)) passed, $((failed + errors)) failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
