#!/bin/bash
# Installs the machine packages the game needs when they are missing (as root, Debian).
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
ldconfig -p | grep -q libopenal.so.1 || missing="$missing libopenal1"
ldconfig -p | grep -q libGL.so.1 || missing="$missing libgl1 libgl1-mesa-dri"
if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
