-- 端末内バージョンDB(kbnLocalVersion.db)：インストール済みコンテンツのバージョン。新規インストール時は空
-- 同じ id・年度の行は重複させない(登録時の重複は無視される)
CREATE TABLE t_version (id INTEGER NOT NULL, content_id TEXT NOT NULL, sub_content_id TEXT, grade TEXT,
 type INTEGER NOT NULL DEFAULT 1, version TEXT, prev_update_version TEXT, notification_type INTEGER NOT NULL DEFAULT 0,
 nendo INTEGER NOT NULL, del_flg INTEGER NOT NULL DEFAULT 0, create_datetime TEXT, update_datetime TEXT, PRIMARY KEY (id, nendo));
