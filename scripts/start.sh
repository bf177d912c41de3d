#!/usr/bin/env bash
# Inicia el servicio en http://127.0.0.1:8080/: PostgreSQL, la base obvaria (creada y cargada
# desde el esquema si aún no existe), el servidor FastCGI de Mono y nginx delante.
set -euo pipefail
. "$(dirname "$0")/comun.sh"
cd "$RAIZ"
iniciar_postgres
existe_base obvaria || crear_base obvaria
dotnet build RestObvaria -nologo -v q
mkdir -p /tmp/RestObvaria/nginx
fastcgi-mono-server4 /applications=/:"$RAIZ/RestObvaria" /socket=tcp:127.0.0.1:9000 &
trap 'kill $!' EXIT
nginx -c "$RAIZ/scripts/nginx.conf" -p /tmp/RestObvaria/nginx
