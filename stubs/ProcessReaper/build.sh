#!/bin/sh
# Compiles ProcessReaper.c into the executable Eldelin.ProcessReaperInfo.Exe names. $1: output folder.
set -e
here=$(dirname "$0")
out=$1
mkdir -p "$out"
cc -O2 -Wall -o "$out/ProcessReaper" "$here/ProcessReaper.c"
