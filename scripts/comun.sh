# Funciones comunes de scripts/start.sh y scripts/test.sh (se cargan con ".").
RAIZ="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
ESQUEMA="$RAIZ/RestObvaria/Database/RestObvaria.sql"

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

# Servidor SFTP local (OpenSSH en 127.0.0.1:22) con el usuario obvariasftp, clave obvariasftp, y
# la carpeta Archivos en su home, adonde RepositorioIntegracion.EnviarArchivo sube los archivos.
iniciar_sftp() {
    id obvariasftp >/dev/null 2>&1 || useradd -m -s /bin/bash obvariasftp
    echo 'obvariasftp:obvariasftp' | chpasswd
    install -d -o obvariasftp -g obvariasftp /home/obvariasftp/Archivos
    if ! pgrep -x sshd >/dev/null; then
        ssh-keygen -A
        mkdir -p /run/sshd
        /usr/sbin/sshd -o ListenAddress=127.0.0.1 -o PasswordAuthentication=yes
    fi
    # El servicio solo confía en las llaves que su known_hosts tiene para el host: las de este sshd.
    install -d -m 700 ~/.ssh
    ssh-keygen -R 127.0.0.1 >/dev/null 2>&1 || true
    for llave in /etc/ssh/ssh_host_*_key.pub; do echo "127.0.0.1 $(cut -d' ' -f1,2 "$llave")"; done >> ~/.ssh/known_hosts
}
