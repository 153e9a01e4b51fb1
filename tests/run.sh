#!/usr/bin/env bash
# Builds the program and its tests, runs the tests under Mono, and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Tests.csproj -c Debug -v q -clp:NoSummary -nologo || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mono "$runner" bin/Debug/net48/Tests.dll -noshadow -xml bin/results.xml "$@"
rc=$?
python3 - bin/results.xml <<'PY'
import sys, xml.etree.ElementTree as E
a = E.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %d failed' % (a.get('passed', '0'), int(a.get('failed', '0')) + int(a.get('errors', '0'))))
PY
exit $rc
