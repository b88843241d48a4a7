#!/usr/bin/env bash
# Starts the stand-in for Microsoft's sign-in service (see README.md). Run it as root, with
# EWS_STANDIN_ROOT naming the EWS stand-in's server folder. Once, it makes a local CA and a
# certificate for login.microsoftonline.com and outlook.office365.com and trusts the CA (Mono's
# store too, through ca-certificates-mono); it maps both names to 127.0.0.1 in /etc/hosts, builds
# and starts the program on 127.0.0.1:443, waits until it answers, and writes its pid to
# /var/lib/pelravel-signin/signin.pid.
set -euo pipefail
: "${EWS_STANDIN_ROOT:?set EWS_STANDIN_ROOT to the server folder}"
here=$(cd "$(dirname "$0")" && pwd)
state=/var/lib/pelravel-signin
mkdir -p "$state" "$EWS_STANDIN_ROOT"

if [ ! -f "$state/server.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=PelraVel sign-in stand-in CA" \
    -keyout "$state/ca.key" -out "$state/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=login.microsoftonline.com" \
    -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:login.microsoftonline.com,DNS:outlook.office365.com\n' > "$state/san.ext"
  openssl x509 -req -days 3650 -in "$state/server.csr" -CA "$state/ca.crt" -CAkey "$state/ca.key" -CAcreateserial \
    -extfile "$state/san.ext" -out "$state/server.crt" 2>/dev/null
  openssl pkcs12 -export -passout pass: -inkey "$state/server.key" -in "$state/server.crt" -out "$state/server.pfx"
fi
if ! cmp -s "$state/ca.crt" /usr/local/share/ca-certificates/pelravel-signin-ca.crt; then
  cp "$state/ca.crt" /usr/local/share/ca-certificates/pelravel-signin-ca.crt
  update-ca-certificates >/dev/null 2>&1
fi
for host in login.microsoftonline.com outlook.office365.com; do
  grep -q "^127.0.0.1 $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done

pkill -f "$state/bin/SignIn.dll" && sleep 1 || true
dotnet build -c Release -o "$state/bin" "$here/SignIn.csproj" >/dev/null
nohup dotnet "$state/bin/SignIn.dll" "$state/server.pfx" > "$state/signin.log" 2>&1 &
echo $! > "$state/signin.pid"
for _ in $(seq 1 60); do
  if curl -s -o /dev/null https://login.microsoftonline.com/; then
    echo "sign-in stand-in answering on 127.0.0.1:443, pid $(cat "$state/signin.pid")"
    exit 0
  fi
  sleep 0.5
done
cat "$state/signin.log" >&2
exit 1
