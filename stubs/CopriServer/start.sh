#!/usr/bin/env bash
# Starts CopriServer, the backend stand-in, on https://localhost (port 443) unless it answers
# already, and waits until it does. Prints the certificate that clients trust through
# SSL_CERT_FILE as the only line on stdout. The server's output goes to cert/server.log.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
pem="$("$here/make-cert.sh")"

answers() { curl -s --cacert "$pem" -o /dev/null -X POST -d '{}' https://localhost/APIjsonserver; }

if ! answers; then
    dotnet build "$here/CopriServer.csproj" -nologo -v q >&2
    nohup dotnet run --no-build --project "$here/CopriServer.csproj" >"$here/cert/server.log" 2>&1 &
    for _ in $(seq 1 60); do
        answers && break
        sleep 1
    done
    answers || { cat "$here/cert/server.log" >&2; exit 1; }
fi
echo "$pem"
