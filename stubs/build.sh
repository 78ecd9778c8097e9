#!/bin/sh
# Builds the native stand-ins into stubs/out with the system C compiler; the test and example
# projects copy them beside their assemblies, where DllImport finds them.
set -e
cd "$(dirname "$0")"
mkdir -p out
cc -shared -fPIC -O2 -Wall -o out/iisuSDK.dll.so iisuSDK.c
cc -shared -fPIC -O2 -Wall -o out/lmgract.dll.so licensing.c
cc -shared -fPIC -O2 -Wall -o out/FNP_Act_Installer.so licensing.c
