#!/bin/sh
# Stand-in for SelvaVia's own launcher script, which this repo does not hold:
# prints its file name, its working directory and each argument, one a line.
basename "$0"
pwd
for arg in "$@"; do printf '%s\n' "$arg"; done
