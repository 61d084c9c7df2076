#!/usr/bin/env bash
# Makes the certificate of the stand-in's https (127.0.0.1) with openssl, once, and trusts it for Mono
# (cert-sync --user, which keeps in the user's store only the certificates it is given: so one
# certificate per user, kept in DIR). Prints the two files for CloudApi's --cert and --key.
# cert.sh [DIR]   (default: CloudApi in the user's cache folder)
set -euo pipefail
dir=${1:-${XDG_CACHE_HOME:-$HOME/.cache}/CloudApi}
mkdir -p "$dir"
if [ ! -s "$dir/cert.pem" ] || [ ! -s "$dir/key.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
fi
cert-sync --user "$dir/cert.pem" >/dev/null
echo "--cert $dir/cert.pem --key $dir/key.pem"
