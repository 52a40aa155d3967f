-- カメラ録画DB(kbnCamera.db)：保存した動画の一覧。新規インストール時は空
-- 録画アプリの登録は作成日時を渡さないので既定値で入れる(日付ごとの集計に使う)
CREATE TABLE t_saved_file_info (content_id TEXT, file_name TEXT, display_name TEXT, period_tag_name TEXT, category_name TEXT,
 free_tag_name TEXT, favorite_flg INTEGER NOT NULL DEFAULT 0, create_datetime TEXT DEFAULT (datetime('now', 'localtime')),
 update_datetime TEXT DEFAULT (datetime('now', 'localtime')));
