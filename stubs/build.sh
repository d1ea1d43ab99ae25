#!/usr/bin/env bash
# Compila i sostituti nativi (stand-in) in stubs/out/, prima di "dotnet build".
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -O2 -Wall -o out/libkernel32.so kernel32/kernel32.c
gcc -shared -fPIC -O2 -Wall -o out/criptagrafici.so criptagrafici/criptagrafici.c -l:libcrypto.so.3
