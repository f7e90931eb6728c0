#!/usr/bin/env bash
# Creates the project's Firebird user and database and applies the schema files of db/ in name
# order. Safe to run again: the database is dropped and made anew each time.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
DB_USER=${WELROTIX_DB_USER:-WELROTIX}
DB_PASSWORD=${WELROTIX_DB_PASSWORD:-welrotix}
DB_FILE=${WELROTIX_DB_FILE:-/var/lib/firebird/3.0/data/welrotix.fdb}
. /etc/firebird/3.0/SYSDBA.password

# Users are managed through any database connection; a database of SYSDBA's serves for that and
# is dropped again, so the project's database is created and owned by its own user.
if [ -f "$DB_FILE" ]; then
  echo "DROP DATABASE;" | isql-fb -q -user "$ISC_USER" -password "$ISC_PASSWORD" "localhost:$DB_FILE"
fi
isql-fb -q -user "$ISC_USER" -password "$ISC_PASSWORD" <<SQL
CREATE DATABASE 'localhost:$DB_FILE';
CREATE OR ALTER USER $DB_USER PASSWORD '$DB_PASSWORD' USING PLUGIN Srp;
GRANT CREATE DATABASE TO USER $DB_USER;
COMMIT;
DROP DATABASE;
SQL
echo "CREATE DATABASE 'localhost:$DB_FILE' USER '$DB_USER' PASSWORD '$DB_PASSWORD' PAGE_SIZE 8192 DEFAULT CHARACTER SET ISO8859_1;" \
  | isql-fb -q
for schema in "$here"/*.sql; do
  [ -e "$schema" ] || continue
  isql-fb -q -bail -user "$DB_USER" -password "$DB_PASSWORD" "localhost:$DB_FILE" -i "$schema"
done
echo "database $DB_FILE ready for $DB_USER"
