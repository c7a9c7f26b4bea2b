#!/usr/bin/env bash
# Installs what the TV server leaves on a machine, for the start commands: the settings file, the
# add-ins' language file, and the built native library stand-in with a fresh copy of its data.
set -e
here=$(cd "$(dirname "$0")" && pwd)
target=/usr/share/tortetix/dvblink
make -s -C "$here"
mkdir -p "$target/languages" "$target/server"
cp "$here/dvblink_settings.xml" "$target/"
cp "$here/../../DVBLinkCommon/languages/English.xml" "$target/languages/"
cp "$here/build/mc_config_provider.dll" "$target/server/mc_config_provider.dll.new"
mv "$target/server/mc_config_provider.dll.new" "$target/server/mc_config_provider.dll"
rm -rf "$target/server/data"
cp -r "$here/data" "$target/server/data"
