#!/bin/bash
# make probe csproj from real one, dropping Remove lines that match patterns in mine.txt
cd /work/main/.a3probe
python3 - <<'PY'
import re
src=open('/work/main/001_AndroidTransfer/AndroidTransfer.csproj').read()
pats=[l.strip() for l in open('/work/main/.a3probe/mine.txt') if l.strip() and not l.startswith('#')]
out=[]
for line in src.splitlines():
    m=re.search(r'(Compile|Page) Remove="(src/[^"]+)"',line)
    if m and any(m.group(2).startswith(p) for p in pats) and 'Language' not in m.group(2):
        continue
    line=line.replace('"src/','"../001_AndroidTransfer/src/').replace('"../0','"../0').replace('"../stubs','"../stubs')
    out.append(line)
excl=[l.strip() for l in open('/work/main/.a3probe/excl.txt') if l.strip()]
out.insert(-1,'<ItemGroup>'+''.join('<Page Remove="../001_AndroidTransfer/%s" />'%e for e in excl)+'</ItemGroup>')
out.insert(-1,'<ItemGroup><ProjectReference Include="../stubs/IMBaseLibrary/IMBaseLibrary.csproj" /></ItemGroup>')
t="\n".join(out).replace('>src/app.config<','>../001_AndroidTransfer/src/app.config<').replace('<Compile Include="../001_AndroidTransfer/src/**/*.cs" />','<Compile Include="../001_AndroidTransfer/src/**/*.cs" />')
open('/work/main/.a3probe/AndroidTransfer.csproj','w').write(t)
PY
