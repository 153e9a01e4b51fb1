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
home=$(mktemp -d); trap "rm -rf '$home'" EXIT
run_tests() {
  rm -f bin/results.xml bin/output.txt
  HOME=$home mono "$runner" bin/Debug/net48/Tests.dll -noshadow -verbose -xml bin/results.xml "$@" > >(tee bin/output.txt) 2>&1 &
  pid=$!
  # Mono can hang unloading the test domain after the results are written: once they are, give it a
  # few seconds to exit and then end it. It can also hang (or crash) unloading it before it writes them,
  # once every test has run and the runner has said so ("Finished:"): a minute later it is ended, and
  # the results are read from what it printed.
  finished=0
  while kill -0 $pid 2>/dev/null; do
    if python3 -c "import sys,xml.etree.ElementTree as E; E.parse('bin/results.xml')" 2>/dev/null; then
      sleep 10; kill -9 $pid 2>/dev/null; break
    fi
    grep -q '^  Finished: ' bin/output.txt 2>/dev/null && finished=$((finished + 2))
    [ $finished -ge 60 ] && { kill -9 $pid 2>/dev/null; break; }
    sleep 2
  done
  wait $pid
}
run_tests "$@"
# A native crash of Mono before any test had run to the end is run once more.
grep -q '^  Finished: ' bin/output.txt || { echo "The test runner ended without results; running it again."; run_tests "$@"; }
grep -q '^  Finished: ' bin/output.txt || { echo "0 passed, 1 failed"; exit 1; }
# The tests that ran to the end, passed and failed, as the runner printed them (-verbose).
count() {
  python3 -c "import re; out = open('bin/output.txt', errors='replace').read(); f = len(re.findall(r'\[FAIL\]$', out, re.M)); print(len(re.findall(r'\[FINISHED\] Time:', out)) - f, f)"
}
read passed failed < <(count)
# The programs that earlier tests started keep their timers running after they finish, and a test now
# and then loses the race with them: a few tests that failed are run once more, on their own from an
# empty HOME, and count as failed only if they fail again.
names=$(sed -n 's/^    \(.*\) \[FAIL\]$/\1/p' bin/output.txt)
if [ "$failed" -gt 0 ] && [ "$failed" -le 5 ]; then
  echo "Run again on their own:" $names
  home="$home/again"; mkdir -p "$home"
  args=(); for name in $names; do args+=(-method "$name"); done
  run_tests "${args[@]}"
  read again failed_again < <(count)
  passed=$((passed + again)); failed=$((failed - again))
fi
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
