#!/bin/bash
# Stand-in for Microsoft SQL Server: installs what the stand-in needs on Debian.
# MariaDB holds the data; gss-ntlmssp lets Mono's SqlClient do Integrated Security (NTLM).
set -e
export DEBIAN_FRONTEND=noninteractive
if ! dpkg -s mariadb-server gss-ntlmssp >/dev/null 2>&1; then
	apt-get update
	apt-get install -y mariadb-server gss-ntlmssp
fi
