#!/bin/bash
# usage: diag.sh [filter]  (rebuilds probe, then roslyn diagnostics for all trees)
cd /work/main/.a3probe; ./gen.sh; export BUILD_SLOT=a3p
dotnet build AndroidTransfer.csproj -nologo -v:d 2>&1 > build_d.log
L=$(grep -n 'Task "Csc"' build_d.log | tail -1 | cut -d: -f1)
sed -n "$((L+1)),$((L+8))p" build_d.log | grep -m1 "bincore/csc " | sed 's#^ */usr/share/dotnet/sdk/10.0.401/Roslyn/bincore/csc ##' > csc.rsp
dotnet diag/bin/Debug/diag.dll csc.rsp /work/main/.a3probe "$1" | sed 's#.*001_AndroidTransfer/src/##' | sort -u > diag.txt
wc -l < diag.txt
