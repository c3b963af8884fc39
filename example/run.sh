#!/usr/bin/env bash
# Starts the SQL Server stand-in (with db/schema.sql) and Azurite on loopback, runs the example
# against them, and stops both again. Ports: SQL_PORT (default 14330), BLOB_PORT (default 10010).
set -euo pipefail
cd "$(dirname "$0")/.."
sql_port=${SQL_PORT:-14330}
blob_port=${BLOB_PORT:-10010}
[ -x node_modules/.bin/azurite-blob ] || npm ci --no-audit --no-fund
dotnet build stubs/SqlServer -v q -nologo > /dev/null
dotnet build example -v q -nologo > /dev/null
blob_dir=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port "$sql_port" --schema db/schema.sql > /dev/null &
sql_pid=$!
node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort "$blob_port" --skipApiVersionCheck --silent --location "$blob_dir" > /dev/null &
blob_pid=$!
# Azurite's graceful stop waits out its idle connections; its data is thrown away, so it is killed.
trap 'kill $sql_pid 2>/dev/null; kill -9 $blob_pid 2>/dev/null; wait $sql_pid $blob_pid 2>/dev/null || true; rm -rf "$blob_dir"' EXIT
for port in "$sql_port" "$blob_port"; do
  for _ in $(seq 1 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
dotnet example/bin/Debug/net10.0/Example.dll \
  "Server=127.0.0.1,$sql_port;Database=activos;User Id=sa;Password=example" \
  "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:$blob_port/devstoreaccount1;"
