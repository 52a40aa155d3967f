-- 学習履歴DB(kbnHistory.db)：端末内・共有・学習者ごとの履歴DBの雛形。新規インストール時は空
CREATE TABLE t_learning_history (seq INTEGER PRIMARY KEY AUTOINCREMENT, key_seq INTEGER NOT NULL DEFAULT 0, content_id TEXT,
 grade INTEGER NOT NULL DEFAULT 0, class INTEGER NOT NULL DEFAULT 0, number INTEGER NOT NULL DEFAULT 0, study_date TEXT,
 start_datetime TEXT, answer_datetime TEXT, period TEXT, nendo INTEGER NOT NULL DEFAULT 0, data_type TEXT, data TEXT,
 history_flg INTEGER NOT NULL DEFAULT 0, file_info TEXT, sync_flg INTEGER NOT NULL DEFAULT 0, del_flg INTEGER NOT NULL DEFAULT 0,
 create_datetime TEXT, update_datetime TEXT);
-- ログイン状態(多重ログインチェック)
CREATE TABLE t_login_info (content_id TEXT, grade INTEGER, class INTEGER, number INTEGER, ip_address TEXT,
 login_flg INTEGER NOT NULL DEFAULT 0, login_datetime TEXT, logout_datetime TEXT);
-- 強制ログアウト
CREATE TABLE t_force_logout (content_id TEXT, grade INTEGER, class INTEGER, number INTEGER, trigger_ip_address TEXT,
 del_flg INTEGER NOT NULL DEFAULT 0, create_datetime TEXT, update_datetime TEXT);
