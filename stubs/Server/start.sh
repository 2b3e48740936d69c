#!/usr/bin/env bash
# Starts the server stand-in (stubs/Server) in the background on 127.0.0.1 and prints its URL and
# process id. Makes and trusts its certificate on first use (openssl; Mono's cert-sync --user),
# builds the program if needed.
# Usage: start.sh [--qts] [--port N] [--register] [other server options, see Program.cs]
#   --register  also writes the URL as ServerUrl (with AuthenticateWithAd=0, Tenant, ServerType) for
#               Word and Excel into Mono's registry (~/.mono/registry/CurrentUser/...).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=${BRATATO_SERVER_HOME:-$HOME/.bratato-server}
mkdir -p "$state"

register=0; qts=0; args=()
while [ $# -gt 0 ]; do
  case "$1" in
    --register) register=1 ;;
    --qts) qts=1; args+=("$1") ;;
    *) args+=("$1") ;;
  esac
  shift
done

if [ ! -f "$state/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=BrataTo stand-in CA" \
    -keyout "$state/ca.key" -out "$state/ca.crt" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=127.0.0.1" -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  printf 'subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' > "$state/server.ext"
  openssl x509 -req -in "$state/server.csr" -CA "$state/ca.crt" -CAkey "$state/ca.key" -CAcreateserial \
    -days 3650 -extfile "$state/server.ext" -out "$state/server.crt" 2>/dev/null
  rm -f "$state/ca.trusted"
fi
if [ ! -f "$state/ca.trusted" ]; then
  cert-sync --quiet --user "$state/ca.crt" >/dev/null
  touch "$state/ca.trusted"
fi

dll="$here/bin/out/BrataTo.ServerStandIn.dll"
if [ ! -f "$dll" ] || [ -n "$(find "$here" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$dll")" ]; then
  dotnet build "$here/Server.csproj" -nologo -v q -o "$here/bin/out" >&2
fi

log="$state/server-$$.log"
: > "$log"
nohup dotnet "$dll" --cert "$state/server.crt" --key "$state/server.key" "${args[@]}" >"$log" 2>&1 &
pid=$!
for _ in $(seq 1 300); do
  url=$(sed -n 's/^Listening on //p' "$log" || true)
  [ -n "$url" ] && break
  kill -0 "$pid" 2>/dev/null || { cat "$log" >&2; exit 1; }
  sleep 0.1
done
[ -n "$url" ] || { echo "server did not start" >&2; kill "$pid"; exit 1; }

if [ "$register" = 1 ]; then
  type=cloud; [ "$qts" = 1 ] && type=qts
  for app in bratatoword bratatoexcel; do
    key="$HOME/.mono/registry/CurrentUser/software/seldeno/$app"
    mkdir -p "$key"
    cat > "$key/values.xml" <<XML
<values>
<value name="ServerUrl" type="string">$url</value>
<value name="AuthenticateWithAd" type="int">0</value>
<value name="Tenant" type="string">bratato</value>
<value name="ServerType" type="string">$type</value>
</values>
XML
  done
fi
echo "PID $pid"
echo "$url"
