#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) on a fresh data folder with the db/ scripts,
# runs BridetiaConnectorCmd with the arguments given, prints its exit code and stops the stand-in.
set -uo pipefail
cd "$(dirname "$0")"
export LANG=pt_PT.UTF-8
dotnet build BridetiaConnector.sln -nologo -v q > /dev/null || { echo "build falhou"; exit 1; }
dados=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStub.dll --port 51433 --dados "$dados" \
    --script BridetiaConnector=db/BridetiaConnector.sql --script BridetiaConnector=db/ConfiguracaoExemplo.sql \
    --script GCO=stubs/GCOAPI/GCO.sql > /dev/null &
stub=$!
for i in $(seq 150); do (echo > /dev/tcp/127.0.0.1/51433) 2> /dev/null && break; sleep 0.2; done
dotnet BridetiaConnectorCmd/bin/Debug/net10.0/BridetiaConnectorCmd.dll "$@"
codigo=$?
echo "Código de saída: $codigo"
kill $stub
rm -rf "$dados"
exit $codigo
