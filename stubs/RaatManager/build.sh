#!/bin/sh
# Compiles this folder's C files into the shared library under the name the RAATServer imports
# (read from its DllImport). $1: output folder.
set -e
here=$(dirname "$0")
out=$1; shift
name=$(sed -n 's/.*DllImport( "\([a-z]*\)".*/\1/p' "$here/../../build/RAATServer/Zalsabex/Main.cs" | head -1)
mkdir -p "$out"
cc -shared -fPIC -O2 -Wall -o "$out/lib$name.so" "$here"/*.c -lpthread "$@"
