#!/bin/sh
# Builds the stand-in for the device engine (dse.c) as DSE.dll into the folder given (default: here).
# Needs gcc, python3, libzstd-dev and libcbor-dev.
set -e
src=$(cd "$(dirname "$0")" && pwd)
out=${1:-$src}
mkdir -p "$out"
tmp="$out/DSE.dll.$$"  # renamed into place when done, so that builds running together do not mix
gcc -shared -fPIC -O2 -Wall -o "$tmp" "$src/dse.c" -Wl,--hash-style=sysv -lcbor -lzstd -lpthread -lm
python3 "$src/fixsyms.py" "$tmp"
mv -f "$tmp" "$out/DSE.dll"
