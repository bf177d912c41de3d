# Funciones comunes de scripts/start.sh y scripts/test.sh (se cargan con ".").
RAIZ="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
ESQUEMA="$RAIZ/002_RestObvaria/Database/RestObvaria.sql"

iniciar_postgres() {
    pg_lsclusters -h | grep -q online || pg_ctlcluster 15 main start
    su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'obvaria'\"" | grep -q 1 ||
        su postgres -c "psql -qc \"CREATE ROLE obvaria LOGIN PASSWORD 'obvaria'\""
}

existe_base() {
    su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$1'\"" | grep -q 1
}

crear_base() {
    su postgres -c "createdb -O obvaria $1"
    PGPASSWORD=obvaria psql -h 127.0.0.1 -U obvaria -d "$1" -v ON_ERROR_STOP=1 -q -f "$ESQUEMA"
}
