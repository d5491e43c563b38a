#!/bin/bash
cd /work/main/.a3probe; ./gen.sh; export BUILD_SLOT=a3p
dotnet build AndroidTransfer.csproj -nologo -v q 2>&1 | grep -E "error" | sed 's/\[.*//' | sort -u > errs.txt; wc -l < errs.txt; grep -v "error CS" errs.txt | cut -c1-300 | head -20
