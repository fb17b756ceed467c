#!/usr/bin/env bash
# Makes the self-signed certificate for "localhost" (and 127.0.0.1) that CopriServer serves.
# Usage: make-cert.sh [folder]    default folder: cert/ beside this script (git-ignored).
# Writes localhost.pem (certificate) and localhost.key (private key, mode 600) and prints the
# path of localhost.pem as the only line on stdout: a client process trusts the server through
#   SSL_CERT_FILE=<that path>
# and CopriServer takes the pair through --cert <pem> --key <key> (the defaults are this folder).
# A certificate that is still valid for more than a day is kept; delete the folder for a new one.
set -euo pipefail

dir="${1:-$(cd "$(dirname "$0")" && pwd)/cert}"
mkdir -p "$dir"
dir="$(cd "$dir" && pwd)"
pem="$dir/localhost.pem"
key="$dir/localhost.key"

if [[ -s "$pem" && -s "$key" ]] && openssl x509 -in "$pem" -noout -checkend 86400 >/dev/null 2>&1; then
    echo "make-cert: keeping $pem" >&2
else
    umask 077
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 365 \
        -keyout "$key" -out "$pem" -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
    chmod 644 "$pem"
    echo "make-cert: made $pem and $key" >&2
fi
echo "$pem"
