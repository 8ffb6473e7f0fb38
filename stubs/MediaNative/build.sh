#!/bin/sh
# Compiles this folder's C files into the shared library under the name that
# Zalsabex.Media.Native imports (read from that file). $1: output folder; the rest: libraries to link.
set -e
here=$(dirname "$0")
out=$1; shift
name=$(sed -n 's/.*const string DLL = "\(.*\)";/\1/p' "$here/../../src/Zalsabex/Media/Native.cs")
mkdir -p "$out"
cc -shared -fPIC -O2 -Wall -o "$out/lib$name.so" "$here"/*.c "$@"
