#!/usr/bin/env bash
# Recomputes the left-out list of src/Game.csproj: starts from every file under src/, builds, leaves out each file
# with an error, and builds again until the build is clean. Run from the checkout's root: bash tools/leftout.sh
set -u
cd "$(dirname "$0")/.."
proj=src/Game.csproj
export BUILD_SLOT=${BUILD_SLOT:-leftout}
write_list() {
  python3 - "$proj" "$1" <<'PY'
import sys, re
proj, listfile = sys.argv[1], sys.argv[2]
names = sorted(set(l.strip() for l in open(listfile) if l.strip()))
items = "".join('    <LeftOut Include="%s" />\n' % n for n in names)
text = open(proj).read()
text = re.sub(r'(<ItemGroup Label="LeftOut">\n).*?(  </ItemGroup>)', lambda m: m.group(1) + items + m.group(2), text, flags=re.S)
open(proj, "w").write(text)
PY
}
list=$(mktemp); : > "$list"
[ "${1:-}" = "--keep" ] && grep -oE 'LeftOut Include="[^"]+"' "$proj" | sed 's/.*="\(.*\)"/\1/' > "$list"
for round in $(seq 1 60); do
  write_list "$list"
  dotnet build "$proj" -nologo -v:q -clp:NoSummary > /tmp/leftout.$$.log 2>&1
  new=$(grep -E ': error ' /tmp/leftout.$$.log | grep -oE '^/[^(]+\.cs' | grep "/src/" | sed "s#^$PWD/src/##" | sort -u)
  if grep -E ': error ' /tmp/leftout.$$.log | grep -v '/src/[^(]*\.cs' | grep -q .; then
    grep -E ': error ' /tmp/leftout.$$.log | grep -v '/src/[^(]*\.cs' | sort -u | head -20; echo "errors outside src/"; exit 1
  fi
  [ -z "$new" ] && break
  printf '%s\n' "$new" >> "$list"
  echo "round $round: $(echo "$new" | wc -l) more left out, $(sort -u "$list" | wc -l) in all"
done
echo "left out: $(sort -u "$list" | wc -l) of $(find src -name '*.cs' | wc -l)"
