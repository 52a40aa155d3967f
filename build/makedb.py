#!/usr/bin/env python3
"""SQL ソース(001_Util/pfroot/Database/*.sql)から SQLite DB を作る。

使い方: makedb.py <libsqlite3mc.so> <出力フォルダ> <x.sql>...
SQLite3 Multiple Ciphers のネイティブライブラリ(SQLite3MC.PCLRaw.lib)を直接呼ぶ。
kbnCore.db は System.Data.SQLite が "password=" で開けるよう sqlite3_key で暗号化し、その他は平文で作る。
"""
import ctypes
import os
import sys

# CommonUtil.GetSystemDbConnection が渡すパスワード
PASSWORDS = {"kbnCore": "<DB_PASSWORD>"}


def make_db(lib, sql_path, out_dir):
    name = os.path.splitext(os.path.basename(sql_path))[0]
    db_path = os.path.join(out_dir, name + ".db")
    tmp_path = "%s.%d.tmp" % (db_path, os.getpid())
    with open(sql_path, encoding="utf-8") as f:
        script = f.read()

    db = ctypes.c_void_p()
    if lib.sqlite3_open(tmp_path.encode(), ctypes.byref(db)) != 0:
        raise SystemExit("%s: open failed" % tmp_path)
    key = PASSWORDS.get(name)
    if key:
        lib.sqlite3_key(db, key.encode(), len(key.encode()))
    err = ctypes.c_char_p()
    rc = lib.sqlite3_exec(db, script.encode("utf-8"), None, None, ctypes.byref(err))
    lib.sqlite3_close(db)
    if rc != 0:
        os.remove(tmp_path)
        raise SystemExit("%s: %s" % (sql_path, err.value.decode("utf-8", "replace")))
    os.replace(tmp_path, db_path)
    print("makedb: %s%s" % (db_path, " (encrypted)" if key else ""))


def main(argv):
    if len(argv) < 4:
        raise SystemExit(__doc__)
    lib = ctypes.CDLL(argv[1])
    lib.sqlite3_open.argtypes = [ctypes.c_char_p, ctypes.POINTER(ctypes.c_void_p)]
    lib.sqlite3_key.argtypes = [ctypes.c_void_p, ctypes.c_char_p, ctypes.c_int]
    lib.sqlite3_exec.argtypes = [ctypes.c_void_p, ctypes.c_char_p, ctypes.c_void_p, ctypes.c_void_p,
                                 ctypes.POINTER(ctypes.c_char_p)]
    lib.sqlite3_close.argtypes = [ctypes.c_void_p]
    os.makedirs(argv[2], exist_ok=True)
    for sql_path in argv[3:]:
        make_db(lib, sql_path, argv[2])


if __name__ == "__main__":
    main(sys.argv)
