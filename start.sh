#!/bin/bash
# Builds the game and starts it; with no display it runs under a virtual one.
set -e
cd "$(dirname "$0")"
bash ./install.sh
dotnet build 003_DORRATRO/DORRATRO.csproj -c Release -nologo -v q
exe=003_DORRATRO/bin/Release/net48/DORRATRO.exe
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$exe"
fi
exec mono "$exe"
