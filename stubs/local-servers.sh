#!/usr/bin/env bash
# Local FTP and SFTP servers standing in for the ones ElneTor uploads to, on loopback only:
#   FTP  (pyftpdlib)     127.0.0.1:2121  user elnetor / elnetor-pass, home /tmp/elnetor-ftp
#   SFTP (second sshd)   127.0.0.1:2222  user elnetor / elnetor-pass, home /home/elnetor
# Run as root. Idempotent: a server whose port already listens is left alone. Returns once both
# ports accept connections. `bash stubs/local-servers.sh stop` stops what this script started.
# The machine's own sshd (port 22, /etc/ssh/sshd_config) is not touched.
set -euo pipefail

USER_NAME=elnetor
USER_PASS=elnetor-pass
FTP_PORT=2121
SFTP_PORT=2222
FTP_HOME=/tmp/elnetor-ftp
STATE=/tmp/elnetor-servers          # config, host key, pid files and logs

listening() {   # listening PORT: true when something listens on 127.0.0.1:PORT
    if command -v ss >/dev/null 2>&1; then
        ss -ltnH "sport = :$1" 2>/dev/null | grep -q .
    else
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
    fi
}

stop_pidfile() {
    local f=$1
    if [ -f "$f" ]; then
        local pid
        pid=$(cat "$f")
        if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then kill "$pid"; fi
        rm -f "$f"
    fi
}

if [ "${1:-}" = "stop" ]; then
    stop_pidfile "$STATE/ftpd.pid"
    stop_pidfile "$STATE/sshd.pid"
    echo "local servers stopped"
    exit 0
fi

if [ "$(id -u)" != 0 ]; then
    echo "run as root" >&2
    exit 1
fi

missing=""
for p in python3-pyftpdlib openssh-server iproute2; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

mkdir -p "$STATE" "$FTP_HOME"

# --- FTP -------------------------------------------------------------------------------------
if listening "$FTP_PORT"; then
    echo "FTP already listening on 127.0.0.1:$FTP_PORT"
else
    cat > "$STATE/ftpd.py" <<'EOF'
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

port, user, password, home = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, home, perm="elradfmwMT")
FTPHandler.authorizer = authorizer
FTPHandler.permit_foreign_addresses = False
server = FTPServer(("127.0.0.1", port), FTPHandler)
server.serve_forever()
EOF
    # Debian's pyftpdlib belongs to the system python, not to any other python3 on PATH.
    setsid nohup /usr/bin/python3 "$STATE/ftpd.py" "$FTP_PORT" "$USER_NAME" "$USER_PASS" "$FTP_HOME" \
        >"$STATE/ftpd.log" 2>&1 </dev/null &
    echo $! > "$STATE/ftpd.pid"
    echo "FTP starting on 127.0.0.1:$FTP_PORT (home $FTP_HOME, log $STATE/ftpd.log)"
fi

# --- SFTP ------------------------------------------------------------------------------------
if ! id "$USER_NAME" >/dev/null 2>&1; then
    useradd -m -s /bin/bash "$USER_NAME"
fi
echo "$USER_NAME:$USER_PASS" | chpasswd
user_home=$(getent passwd "$USER_NAME" | cut -d: -f6)
mkdir -p "$user_home"
chown "$USER_NAME:" "$user_home"

if listening "$SFTP_PORT"; then
    echo "SFTP already listening on 127.0.0.1:$SFTP_PORT"
else
    [ -f "$STATE/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$STATE/ssh_host_ed25519_key"
    cat > "$STATE/sshd_config" <<EOF
# Written by stubs/local-servers.sh: a second sshd for ElneTor's SFTP uploads.
Port $SFTP_PORT
ListenAddress 127.0.0.1
HostKey $STATE/ssh_host_ed25519_key
PidFile $STATE/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
AllowUsers $USER_NAME
X11Forwarding no
Subsystem sftp internal-sftp
EOF
    mkdir -p /run/sshd            # sshd's privilege-separation directory
    /usr/sbin/sshd -t -f "$STATE/sshd_config"
    /usr/sbin/sshd -f "$STATE/sshd_config" -E "$STATE/sshd.log"
    echo "SFTP starting on 127.0.0.1:$SFTP_PORT (home $user_home, log $STATE/sshd.log)"
fi

# --- wait until both accept connections --------------------------------------------------------
for port in "$FTP_PORT" "$SFTP_PORT"; do
    for _ in $(seq 1 100); do
        if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then continue 2; fi
        sleep 0.2
    done
    echo "nothing accepts connections on 127.0.0.1:$port; see $STATE/*.log" >&2
    exit 1
done
echo "FTP 127.0.0.1:$FTP_PORT and SFTP 127.0.0.1:$SFTP_PORT ready (user $USER_NAME / $USER_PASS)"
