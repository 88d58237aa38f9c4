#!/bin/sh
# Stands in for w2p.exe, the maker's tool that turns a Word document into page pictures, which can't be had here.
# The COM automation stand-in (WindowsCommand in AutomationFactory.cs) runs it for "w2p.exe <document> <folder> <name>", as
# LoadUtils.doctoimages and CreateQRCode.doctoimages call it: it writes <folder>/<name>1.jpg, <name>2.jpg, ... one
# picture a page, and ends with a failure when the file is no Word document, so the callers' "&&md" is not reached.
# The work is done by LibreOffice's headless writer (the document to PDF) and Ghostscript (the pages to JPEG).
doc=$1 folder=$2 name=$3
# LibreOffice keeps a profile under a home it can write to: one of its own for each run.
work=$(mktemp -d) || exit 1
trap 'rm -rf "$work"' EXIT
# The Word filter is named, so that a file that is no Word document isn't read as plain text.
case "$doc" in
  *.[dD][oO][cC]) filter="MS Word 97" ;;
  *) filter="MS Word 2007 XML" ;;
esac
cp "$doc" "$work/document" || exit 1
HOME="$work" soffice -env:UserInstallation="file://$work/profile" --headless --infilter="$filter" \
  --convert-to pdf --outdir "$work" "$work/document" >/dev/null 2>&1
[ -s "$work/document.pdf" ] || { echo "w2p: $doc is no Word document" >&2; exit 1; }
gs -q -r150 -dSAFER -dBATCH -dNOPAUSE -sDEVICE=jpeg -dGraphicsAlphaBits=4 -dTextAlphaBits=4 \
  -sOutputFile="$folder/$name%d.jpg" "$work/document.pdf"
