#!/usr/bin/env bash
# Prepares a scratch working folder from this sample (the program reads and writes X:/... and x:/...
# relative to it) and runs the built cutsceneFrameCapture in it with the given arguments.
# SCRATCH names the folder to use (default: a new temporary folder).
set -e
here=$(cd "$(dirname "$0")" && pwd)
repo=$(cd "$here/../.." && pwd)
scratch=${SCRATCH:-$(mktemp -d)}
mkdir -p "$scratch/X:/rdr3/assets/cuts"
cp -r "$here/tools" "$here/project" "$scratch/"
cp -r "$here/cuts/." "$scratch/X:/rdr3/assets/cuts/"
# XmlDocument.Load reads "X:/..." as a Windows drive path and opens it with backslashes.
for cut in "$here"/cuts/*/; do
  name=$(basename "$cut")
  cp "$cut/data.cutxml" "$scratch/X:\\rdr3\\assets\\cuts\\$name\\data.cutxml"
done
export LORVIVIO_TOOLSROOT="$scratch/tools"
export LORVIVIO_GAME_STANDIN="$repo/stubs/GameStandIn/bin/Debug/net10.0/GameStandIn.dll"
cd "$scratch"
echo "working folder: $scratch"
exec dotnet "$repo/cutsceneFrameCapture/bin/Debug/net10.0/cutsceneFrameCapture.dll" "$@"
