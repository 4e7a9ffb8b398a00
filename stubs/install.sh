#!/bin/bash
# Stand-in for the installers of the Financial Management add-in and of Excel.
# Usage: MONO_REGISTRY_PATH=<folder> stubs/install.sh <add-in folder> <Excel folder>
# Writes InstallLocation and Path at the HKLM keys that src/StaticStrings.cs names into Mono's registry,
# creates <Excel folder>/Library and puts the FMRegisterUtility.exe stand-in into the add-in folder.
set -e
[ $# -eq 2 ] && [ -n "$MONO_REGISTRY_PATH" ] || { echo "usage: MONO_REGISTRY_PATH=<folder> $0 <add-in folder> <Excel folder>" >&2; exit 2; }
addin=$(realpath -m "$1"); excel=$(realpath -m "$2")
machine="$MONO_REGISTRY_PATH/LocalMachine"

# set_value <key> <name> <value>: Mono keeps a key as a lower-cased folder, its values in values.xml.
set_value() {
    local key="$machine/${1,,}"
    mkdir -p "$key"
    printf '<values>\n<value name="%s" type="string">%s</value>\n</values>\n' "$2" "$3" > "$key/values.xml"
}
set_value "SOFTWARE/GARRETRA Institute Inc./Financial Management Add-In for Microsoft Office/5.3" InstallLocation "$addin"
set_value "Software/Microsoft/Office/15.0/Excel/InstallRoot" Path "$excel"

mkdir -p "$addin" "$excel/Library"
cp "$(dirname "$0")/FMRegisterUtility/bin/Debug/net48/FMRegisterUtility.exe" "$addin/"
echo "Installed: add-in at $addin, Excel at $excel (registry $MONO_REGISTRY_PATH)"
