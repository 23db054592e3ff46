#!/bin/bash
# Builds the game and runs every test under a virtual display, with a scratch HOME so the
# player's own save is never touched, and OpenAL Soft writing to a file instead of a sound card.
set -e
cd "$(dirname "$0")"
bash ./install.sh
dotnet build tests/DORRATRO.Tests/DORRATRO.Tests.csproj -c Release -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
scratch="$(mktemp -d)"
printf '[general]\ndrivers=wave\n[wave]\nfile=%s/out.wav\n' "$scratch" > "$scratch/alsoft.conf"
set +e
HOME="$scratch" ALSOFT_CONF="$scratch/alsoft.conf" xvfb-run -a -s "-screen 0 1280x1024x24" \
    mono "$runner" tests/DORRATRO.Tests/bin/Release/net48/DORRATRO.Tests.dll -parallel none -noappdomain "$@" | tee "$scratch/log"
status=${PIPESTATUS[0]}
grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" "$scratch/log" | tail -1 | awk -F'[:,] *' '{print $2-$4-$6 " passed, " $4+$6 " failed"}'
rm -rf "$scratch"
exit $status
