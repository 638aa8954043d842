#!/usr/bin/env bash
# Builds every project of Shizuku.sln into bin/ and runs all tests (xunit's console runner under Mono).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Shizuku.sln -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
# The client's forms need a display: without one, the tests run on a virtual one (Xvfb).
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a -s "-screen 0 1600x1000x24")
"${display[@]}" mono "$runner" tests/bin/Shizuku.Tests.dll -parallel none -noshadow "$@" | tee bin/test-output.txt
status=${PIPESTATUS[0]}
set -e
# The plain closing line: "N passed, N failed".
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' bin/test-output.txt | tail -1 |
    awk -F'[:,] *' '{ print ($2 - $6 - $8 - $4) " passed, " ($6 + $4) " failed, " $8 " skipped" }'
exit $status
