#!/usr/bin/env bash
# Stand-in for Active Directory: starts a throwaway OpenLDAP slapd on ldap://127.0.0.1:3890/ for
# dc=example,dc=test, with AD's schema (msuser) and the AD-shaped users of users.ldif.
# Binds: -u cn=admin,dc=example,dc=test -p secret. Running it again replaces the server it started before.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dir=${TMPDIR:-/tmp}/adextractor-ldap
url=ldap://127.0.0.1:3890/

if [ -f "$dir/slapd.pid" ]; then
	kill "$(cat "$dir/slapd.pid")" 2>/dev/null || true
	while ldapsearch -x -H "$url" -b "" -s base >/dev/null 2>&1; do sleep 0.2; done
fi
rm -rf "$dir"
mkdir -p "$dir/db"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include /etc/ldap/schema/nis.schema
include /etc/ldap/schema/msuser.schema
pidfile $dir/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=test"
rootdn "cn=admin,dc=example,dc=test"
rootpw secret
directory $dir/db
CONF
slapd -f "$dir/slapd.conf" -h "$url"
for i in $(seq 50); do
	ldapsearch -x -H "$url" -b "" -s base >/dev/null 2>&1 && break
	sleep 0.2
done
ldapadd -x -H "$url" -D cn=admin,dc=example,dc=test -w secret -f "$here/users.ldif" >/dev/null
echo "Active Directory stand-in: $url dc=example,dc=test"
