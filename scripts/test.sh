#!/usr/bin/env bash
# Compila y corre las pruebas contra una base obvaria_test nueva, cargada desde el esquema.
set -euo pipefail
. "$(dirname "$0")/comun.sh"
cd "$RAIZ"
iniciar_postgres
su postgres -c "dropdb --if-exists obvaria_test"
crear_base obvaria_test
iniciar_sftp
dotnet build RestObvaria.Tests -nologo -v q
mkdir -p /tmp/RestObvaria
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    RestObvaria.Tests/bin/Debug/net48/RestObvaria.Tests.dll
