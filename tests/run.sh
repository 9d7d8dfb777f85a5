#!/bin/bash
# Builds the program and drives its own modes as a user runs them.
# A fixed X auth file: xvfb-run sometimes fails (exit 5) removing its own temporary one.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q || exit 1
out=/tmp/tracker-out.txt pass=0 fail=0
# expect NAME EXIT OUTPUT ARGS...: OUTPUT, if not empty, is what --read-image writes to $out.
expect() {
    local name=$1 code=$2 text=$3; shift 3; rm -f $out
    xvfb-run -a -f /tmp/tracker-xauth mono bin/Debug/net48/Program.exe "$@"; local got=$?
    if [ $got = $code ] && { [ -z "$text" ] || grep -q "$text" $out; }; then pass=$((pass + 1))
    else fail=$((fail + 1)); echo "FAIL: $name (exit $got)"; fi
}
expect check 0 '' --check
expect read-panel 0 '^4293/17500$' --read-image tests/panel.png $out
expect read-noscore 2 '^NO MATCH$' --read-image tests/noscore.png $out
expect read-missing 3 Exception --read-image tests/missing.png $out
expect window-panel 0 '' --check-window tests/panel.png
expect window-noscore 4 '' --check-window tests/noscore.png
echo "$pass passed, $fail failed"
[ $fail = 0 ]
