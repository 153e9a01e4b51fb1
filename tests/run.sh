#!/usr/bin/env bash
# Builds the program and its tests, runs the tests under Mono, and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
# No sound card here: the warning sounds play on ALSA's null device (stubs/alsa/asound.conf).
export ALSA_CONFIG_PATH="$PWD/../stubs/alsa/asound.conf"
dotnet build Tests.csproj -c Debug -v q -clp:NoSummary -nologo || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# The program keeps its files under HOME (Settings, Charts, Routes ...): each run starts from an empty one,
# so what an earlier run saved (a cached METAR, settings) does not reach the tests.
home=$(mktemp -d); trap 'rm -rf "$home"' EXIT
run_tests() {
  rm -f bin/results.xml
  HOME=$home mono "$runner" bin/Debug/net48/Tests.dll -noshadow -xml bin/results.xml "$@" &
  pid=$!
  # Mono can hang unloading the test domain after the results are written: once they are, give it a
  # few seconds to exit and then end it.
  while kill -0 $pid 2>/dev/null; do
    if python3 -c "import sys,xml.etree.ElementTree as E; E.parse('bin/results.xml')" 2>/dev/null; then
      sleep 10; kill -9 $pid 2>/dev/null; break
    fi
    sleep 2
  done
  wait $pid
}
run_tests "$@"
# A native crash of Mono before any results were written is run once more.
[ -f bin/results.xml ] || { echo "The test runner ended without results; running it again."; run_tests "$@"; }
python3 - bin/results.xml <<'PY'
import sys, xml.etree.ElementTree as E
a = E.parse(sys.argv[1]).getroot().find('assembly')
failed = int(a.get('failed', '0')) + int(a.get('errors', '0'))
print('%s passed, %d failed' % (a.get('passed', '0'), failed))
sys.exit(1 if failed or a.get('passed', '0') == '0' else 0)
PY
