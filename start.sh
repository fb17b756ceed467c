#!/usr/bin/env bash
# Starts CopriServer, the backend stand-in, unless it runs, and the app on the text screen of the
# Android stand-in. The app's commands come from standard input (type them, or pipe a script);
# the phone is the folder NORTENIX_PHONE (default ~/.nortenix-phone), the app's home; its personal
# folder Documents holds the settings file, which is made to point at
# https://localhost/APIjsonserver.
set -euo pipefail
cd "$(dirname "$0")"
export SSL_CERT_FILE="$(stubs/CopriServer/start.sh)"
export NORTENIX_DATA="$PWD/stubs/data"
phone="${NORTENIX_PHONE:-$HOME/.nortenix-phone}"
mkdir -p "$phone/Documents"
python3 - "$phone/Documents/Settings.json" <<'PY'
import json, os, sys
path = sys.argv[1]
settings = json.load(open(path)) if os.path.exists(path) else {}
settings["CopriHostUri"] = json.dumps("https://localhost/APIjsonserver")
json.dump(settings, open(path, "w"))
PY
dotnet build NORTENIX/NORTENIX.Droid.csproj -nologo -v q >&2
HOME="$phone" exec dotnet NORTENIX/bin/Debug/net10.0/NORTENIX.Droid.dll
