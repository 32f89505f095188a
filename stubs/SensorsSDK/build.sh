#!/usr/bin/env bash
# Builds the SensorsSDK stand-in as "<dir>/wbsdk\SensorsSDK.dll", the file the runtime loads on Linux.
set -eu
mkdir -p "$1"
gcc -shared -fPIC -O2 -o "$1/wbsdk\\SensorsSDK.dll" "$(dirname "$0")/SensorsSDK.c"
