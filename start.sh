#!/usr/bin/env bash
# Starts CopriServer, the backend stand-in, unless it runs, and the app on the text screen of the
# Android stand-in. The app's commands come from standard input (type them, or pipe a script);
# the phone's personal folder is NORTENIX_PHONE (default ~/.nortenix-phone), where the app's
# settings file is made to point at https://localhost/APIjsonserver.
set -euo pipefail
cd "$(dirname "$0")"
export SSL_CERT_FILE="$(stubs/CopriServer/start.sh)"
export NORTENIX_DATA="$PWD/stubs/data"
phone="${NORTENIX_PHONE:-$HOME/.nortenix-phone}"
mkdir -p "$phone"
python3 - "$phone/Settings.json" <<'PY'
import json, os, sys
path = sys.argv[1]
settings = json.load(open(path)) if os.path.exists(path) else {}
settings["CopriHostUri"] = json.dumps("https://localhost/APIjsonserver")
json.dump(settings, open(path, "w"))
PY
dotnet build 002_NORTENIX/NORTENIX.Droid.csproj -nologo -v q >&2
HOME="$phone" exec dotnet 002_NORTENIX/bin/Debug/net10.0/NORTENIX.Droid.dll
