#!/usr/bin/env bash
# Starts a smart-document solution in the example host (Word's part, on the Word stand-in):
#   ./start.sh SmartLetter|SmartEstimate|SmartOffer
# Builds, starts the SQL Server stand-in unless one answers on port 1433, points the registry key
# HKCU\SOFTWARE\ZenleZa\ZenleZa GT\SmartDocs\Path at the shipped settings, then reads host commands
# from standard input.
set -euo pipefail
cd "$(dirname "$0")"
case "${1:-}" in
	SmartLetter) folder=ZenleZa.GT.SmartDocs.SmartLetter/SmartLetter; doc=letter.xml ;;
	SmartEstimate) folder=ZenleZa.GT.SmartDocs.SmartEstimate/SmartEstimate; doc=estimate.xml ;;
	SmartOffer) folder=ZenleZa.GT.SmartDocs.SmartOffer/SmartOffer; doc=offer.xml ;;
	*) echo "usage: $0 SmartLetter|SmartEstimate|SmartOffer" >&2; exit 2 ;;
esac
dotnet build ZenleZaGT.sln -nologo -v q >&2
stubs/SqlServer/start.sh >/dev/null
key="$HOME/.mono/registry/CurrentUser/software/zenleza/zenleza gt/smartdocs"
mkdir -p "$key"
settings=$(pwd)/ZenleZa.GT.Configuration
printf '<values>\n<value name="Path" type="string">%s</value>\n</values>\n' \
	"$(printf '%s' "$settings" | sed 's/&/\&amp;/g; s/</\&lt;/g')" >"$key/values.xml"
work=$(mktemp -d)
cp "$folder/$doc" "$work/"
export MONO_IOMAP=all
exec mono example/SmartDocHost/bin/Debug/SmartDocHost.exe \
	"example/SmartDocHost/bin/Debug/ZenleZa.GT.SmartDocs.$1.dll" "$work/$doc" "$folder"
