#!/bin/bash
# コンテンツ配信サーバ(皆と先生データセンタ)のスタンドイン。
# 本物はコンテンツzip・サブコンテンツzip・サブコンテンツ情報DB・バージョンDB・最新通知ファイルを配信するWebサーバ。
# ここでは src/ の読めるソースから dist/server/ (git対象外) に静的ファイルを作り、127.0.0.1:8765 で配信する。
#   contents/digitoku.zip          コンテンツ(301digitoku/Contents/conf/contents.xml, Contents/index.html, Contents/SubContents/info.db)
#   contents/digitoku_sub01.zip    サブコンテンツ(sub01/conf/subContents.xml, sub01/index.html)
#   subcontents/digitoku/info.db   サブコンテンツ情報DB
#   version/kbnVersion.db          バージョンDB(配布元 kbnVersion.sql + src/version/kbnVersion.sql)
#   notification/*.txt             最新通知ファイル(バージョン文字列)
#   web/<content_id>/index.html    オンライン起動ページ
# 使い方: serve.sh [--build-only]
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
OUT="$HERE/dist/server"
python3 - "$HERE" "$OUT" <<'PY'
import os, shutil, sqlite3, sys, zipfile
here, out = sys.argv[1], sys.argv[2]
src = os.path.join(here, "src")
repo = os.path.dirname(os.path.dirname(here))
shutil.rmtree(out, ignore_errors=True)
for d in ("contents", "subcontents/digitoku", "version", "web"):
    os.makedirs(os.path.join(out, d))

def make_db(path, *sql_files):
    con = sqlite3.connect(path)
    for f in sql_files:
        con.executescript(open(f, encoding="utf-8").read())
    con.commit()
    con.close()

def make_zip(path, root, extra=()):
    with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
        for d, _, files in os.walk(root):
            for f in sorted(files):
                full = os.path.join(d, f)
                z.write(full, os.path.relpath(full, os.path.dirname(root)))
        for name, full in extra:
            z.write(full, name)

info_db = os.path.join(out, "subcontents", "digitoku", "info.db")
make_db(info_db, os.path.join(src, "subcontents", "info.sql"))
make_zip(os.path.join(out, "contents", "digitoku.zip"), os.path.join(src, "contents", "301digitoku"),
         [("301digitoku/Contents/SubContents/info.db", info_db)])
make_zip(os.path.join(out, "contents", "digitoku_sub01.zip"), os.path.join(src, "subcontents", "sub01"))
make_db(os.path.join(out, "version", "kbnVersion.db"),
        os.path.join(repo, "001_Util", "pfroot", "Database", "kbnVersion.sql"), os.path.join(src, "version", "kbnVersion.sql"))
shutil.copytree(os.path.join(src, "notification"), os.path.join(out, "notification"))
for cid in ("digikan", "digikei", "digitoku", "dikytoku", "digihor2", "dikyho"):
    os.makedirs(os.path.join(out, "web", cid))
    shutil.copy(os.path.join(src, "web", "index.html"), os.path.join(out, "web", cid, "index.html"))
PY
echo "built $OUT"
[ "$1" = "--build-only" ] && exit 0
exec python3 -m http.server 8765 --bind 127.0.0.1 --directory "$OUT"
