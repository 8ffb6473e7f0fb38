#!/bin/sh
# Compiles this folder's C files into libjpegdds.so, the name Meltelio image codecs import.
# $1: output folder; the rest: libraries to link.
set -e
here=$(dirname "$0")
out=$1; shift
mkdir -p "$out"
cc -shared -fPIC -O2 -Wall -o "$out/libjpegdds.so" "$here"/*.c "$@"
