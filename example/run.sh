#!/usr/bin/env bash
# Starts the example: the CheckBox API stand-in on 127.0.0.1:8089 beside the host stand-in that loads the plug-in.
# With --no-api the API stand-in is not started (the plug-in then falls back to its saved taxes).
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
api=""
if [ "${1:-}" != "--no-api" ]; then
  mono stubs/CheckBoxApi/bin/Debug/net48/CheckBoxApi.exe 8089 stubs/CheckBoxApi/taxes.json example-key &
  api=$!
  sleep 2
fi
mono example/bin/Debug/net48/Example.exe "${DATA_FOLDER:-example/bin/Debug/net48/data}"
rc=$?
[ -n "$api" ] && kill "$api"
exit $rc
