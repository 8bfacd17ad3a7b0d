#!/usr/bin/env bash
# Starts a throwaway MariaDB server, the stand-in for a MySQL server, on 127.0.0.1 for tests and
# tries, with one login that holds all privileges. The MYSQL_* variables below, which the tests
# read too, change its settings.
set -euo pipefail
host=${MYSQL_HOST:-127.0.0.1}
port=${MYSQL_PORT:-3306}
user=${MYSQL_USER:-tester}
password=${MYSQL_PASSWORD:-tester-password}
data=${MYSQL_DATA_DIR:-/tmp/mysqlcmdlet-server}

if mariadb --protocol=tcp -h "$host" -P "$port" -u "$user" -p"$password" -e 'SELECT 1' >/dev/null 2>&1; then
  echo "server already running on $host:$port"
  exit 0
fi

rm -rf "$data"
mkdir -p "$data"
mariadb-install-db --user=root --datadir="$data/db" >"$data/install.log" 2>&1
nohup mariadbd --user=root --datadir="$data/db" --bind-address="$host" --port="$port" \
  --socket="$data/mysqld.sock" --pid-file="$data/mysqld.pid" --log-error="$data/error.log" \
  >/dev/null 2>&1 &

for _ in $(seq 60); do
  mariadb-admin --socket="$data/mysqld.sock" -u root ping >/dev/null 2>&1 && break
  sleep 1
done
mariadb-admin --socket="$data/mysqld.sock" -u root ping >/dev/null 2>&1 || { cat "$data/error.log"; exit 1; }

# Anonymous accounts shadow a 'user'@'%' login from localhost, and MariaDB's PUBLIC role row,
# which a MySQL server does not have, is refused by SHOW CREATE USER in a grant dump.
mariadb --socket="$data/mysqld.sock" -u root <<SQL
DELETE FROM mysql.global_priv WHERE User='' OR User='PUBLIC';
FLUSH PRIVILEGES;
CREATE USER '$user'@'%' IDENTIFIED BY '$password';
GRANT ALL PRIVILEGES ON *.* TO '$user'@'%' WITH GRANT OPTION;
SQL
echo "server running on $host:$port, login $user"
