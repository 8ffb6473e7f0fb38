#!/bin/sh
# Compiles this folder's C files into libimagescaler.so, the name Meltelio's NativeUtils.scale imports.
# $1: output folder; the rest: libraries to link.
set -e
here=$(dirname "$0")
out=$1; shift
mkdir -p "$out"
cc -shared -fPIC -O2 -Wall -o "$out/libimagescaler.so" "$here"/*.c "$@"
