#!/usr/bin/env bash
# Starts a throwaway Active Directory domain controller for BulkADManager: Debian's Samba AD DC,
# provisioned anew in a temporary folder and listening on 127.0.0.1 only. A second run stops the
# first and starts clean. Needs the packages samba and samba-ad-dc, and root.
set -e
DC_DIR="${BULKAD_DC_DIR:-${TMPDIR:-/tmp}/bulkad-dc}"
DC_PASSWORD='Passw0rd.Corp1'
PATH="$PATH:/usr/sbin:/sbin"

if [ -f "$DC_DIR/run/samba.pid" ]; then
	kill "$(cat "$DC_DIR/run/samba.pid")" 2>/dev/null || true
	for _ in $(seq 50); do
		(exec 3<>/dev/tcp/127.0.0.1/389) 2>/dev/null || break
		sleep 0.2
	done
fi
rm -rf "$DC_DIR"
mkdir -p "$DC_DIR"

samba-tool domain provision --realm=CORP.EXAMPLE --domain=CORP --server-role=dc \
	--dns-backend=NONE --host-name=dc1 --adminpass="$DC_PASSWORD" --targetdir="$DC_DIR" >"$DC_DIR/provision.log" 2>&1
mkdir -p "$DC_DIR/run"
sed -i "s|^\[global\]$|[global]\n\tinterfaces = lo\n\tbind interfaces only = yes\n\tldap server require strong auth = no\n\tpid directory = $DC_DIR/run|" \
	"$DC_DIR/etc/smb.conf"
CONF="--configfile=$DC_DIR/etc/smb.conf"

# Sample objects: enough users that a trial export passes its 10-row limit, a computer, a group
# with members and two contacts.
for i in $(seq -w 1 10); do
	samba-tool user create "user$i" "$DC_PASSWORD" --given-name="Given$i" --surname="Sur$i" \
		--description="Sample user $i" --use-username-as-cn "$CONF" >/dev/null
done
samba-tool computer create WS01 "$CONF" >/dev/null
samba-tool group add Sales "$CONF" >/dev/null
samba-tool group addmembers Sales user01,user02 "$CONF" >/dev/null
samba-tool contact create "John Contact" --given-name=John --surname=Contact "$CONF" >/dev/null
# A cn that holds the comma separator; samba-tool needs it escaped.
samba-tool contact create 'Roe\, Richard' --given-name=Richard --surname=Roe "$CONF" >/dev/null

samba "$CONF"
# Waits until port 389 answers a bind, which comes a little after it first accepts connections.
for _ in $(seq 60); do
	samba-tool user show Administrator -H ldap://127.0.0.1 -U"Administrator%$DC_PASSWORD" >/dev/null 2>&1 && break
	sleep 0.5
done
samba-tool user show Administrator -H ldap://127.0.0.1 -U"Administrator%$DC_PASSWORD" >/dev/null ||
	{ echo "The domain controller did not start." >&2; exit 1; }

echo "Domain controller running (pid $(cat "$DC_DIR/run/samba.pid")). Type into the domain dialog:"
echo "  Domain Controller address: 127.0.0.1"
echo "  Domain name:               corp.example"
echo "  User name:                 Administrator"
echo "  User password:             $DC_PASSWORD"
