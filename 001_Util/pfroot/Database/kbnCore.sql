-- システムDB(kbnCore.db)：新規インストール時の状態。ビルドで暗号化して Database/kbnCore.db を作る(build/makedb.py)
-- 日時は 'yyyy/MM/dd HH:mm:ss'、日付は 'yyyyMMdd'。int のプロパティに対応する列は NULL にしない

-- 基本設定(1行)
CREATE TABLE t_common_setting (mode INTEGER NOT NULL DEFAULT 1, grade TEXT, class TEXT, number TEXT,
 history_type INTEGER NOT NULL DEFAULT 1, history_save_type INTEGER NOT NULL DEFAULT 1, history_save_path TEXT,
 terminal_type INTEGER NOT NULL DEFAULT 1, teacher_terminal_type INTEGER NOT NULL DEFAULT 0, user_change_type TEXT,
 use_place_type TEXT, nendo TEXT NOT NULL, display_unapproved_content INTEGER NOT NULL DEFAULT 0,
 app_setting_auth_code TEXT, teacher_mode_auth_code TEXT, learning_history_local_capacity INTEGER NOT NULL DEFAULT 100,
 pelbenia_sensei_install_path TEXT, install_key TEXT, yearly_update_notification_flg INTEGER NOT NULL DEFAULT 0,
 update_notification_version TEXT, yearly_update_notification_version TEXT, del_flg INTEGER NOT NULL DEFAULT 0,
 create_datetime TEXT, update_datetime TEXT);

-- コンテンツ設定(コンテンツ・学年ごと)
CREATE TABLE t_content_setting (content_id TEXT NOT NULL, grade INTEGER NOT NULL DEFAULT 0, disc_id TEXT, material_id TEXT,
 standard_id TEXT, authentication_flg INTEGER NOT NULL DEFAULT 0, install_flg INTEGER NOT NULL DEFAULT 0, auth_code TEXT,
 special_auth_code TEXT, content_size INTEGER DEFAULT 0, startup_path TEXT, content_root_path TEXT, web_startup_path TEXT,
 web_install_src_path TEXT, web_install_src_path_2 TEXT, multi_grade_install_flg INTEGER NOT NULL DEFAULT 0, install_date TEXT,
 pre_install_flg INTEGER NOT NULL DEFAULT 0, content_open_flg INTEGER NOT NULL DEFAULT 0, rank INTEGER NOT NULL DEFAULT 0,
 sub_content_info_db_path TEXT, sub_content_info_db_path_2 TEXT, required_flash_player TEXT DEFAULT '0',
 del_flg INTEGER NOT NULL DEFAULT 0, create_datetime TEXT, update_datetime TEXT, PRIMARY KEY (content_id, grade));

-- マスタ
CREATE TABLE m_content (content_id TEXT PRIMARY KEY, content_name TEXT, content_short_name TEXT, content_image_path TEXT,
 content_video_flg INTEGER NOT NULL DEFAULT 0, content_video_path TEXT, content_type INTEGER NOT NULL DEFAULT 1, external_link TEXT,
 content_testimonials_path TEXT, description TEXT, startup_type TEXT, content_install_type INTEGER NOT NULL DEFAULT 1,
 content_introduction_url TEXT, content_thumbnail_path TEXT, split_install_type TEXT, demo_code_type TEXT,
 grade_input_flg INTEGER NOT NULL DEFAULT 0, menu_display_type TEXT, material_setting_flg INTEGER NOT NULL DEFAULT 0,
 standard_setting_flg INTEGER NOT NULL DEFAULT 0, rom_image_path TEXT);
CREATE TABLE m_material (content_id TEXT NOT NULL, material_id TEXT NOT NULL, material_name TEXT, material_image_path TEXT,
 detail_display_name TEXT, external_link TEXT, detail_display_flg INTEGER NOT NULL DEFAULT 0, rank INTEGER NOT NULL DEFAULT 0,
 PRIMARY KEY (content_id, material_id));
CREATE TABLE m_standard (standard_id TEXT PRIMARY KEY, standard_name TEXT);
CREATE TABLE m_rel_content (content_id TEXT NOT NULL, grade INTEGER NOT NULL DEFAULT 0, standard_id TEXT, material_id TEXT,
 demo_flg INTEGER NOT NULL DEFAULT 0);
CREATE TABLE m_rel_content_authcode (content_id TEXT, grade TEXT, authentication_code TEXT, authentication_type INTEGER);
CREATE TABLE m_authentication_code (authentication_code TEXT PRIMARY KEY, period_from TEXT, period_to TEXT,
 del_flg INTEGER NOT NULL DEFAULT 0);
CREATE TABLE m_update_content (content_id TEXT, grade INTEGER NOT NULL DEFAULT 0, notify_date TEXT, update_flg INTEGER NOT NULL DEFAULT 0);
CREATE TABLE m_rel_introduction_content (content_id TEXT, rel_content_id TEXT, rank INTEGER NOT NULL DEFAULT 0, description TEXT);
CREATE TABLE m_share_leaning_history (content_id TEXT, grade TEXT, share_content_id TEXT, share_content_grade INTEGER NOT NULL DEFAULT 0);

-- 体験版(認証スキップ期間中にインストールしたコンテンツは trial_period 日だけ使える)
CREATE TABLE t_trial (content_id TEXT, grade INTEGER NOT NULL DEFAULT 0, use_trial_flg INTEGER NOT NULL DEFAULT 0,
 trial_period INTEGER NOT NULL DEFAULT 0, auth_skip_period_from TEXT, auth_skip_period_to TEXT, del_flg INTEGER NOT NULL DEFAULT 0,
 create_datetime TEXT, update_datetime TEXT);
CREATE TABLE t_access_log (grade TEXT, class TEXT, number TEXT, url TEXT, del_flg INTEGER NOT NULL DEFAULT 0, create_datetime TEXT,
 update_datetime TEXT);

-- 初期データ：インストールキーは設置した別の機械のもの(この機械では有効でない)、認証コードは空(利用者が登録する)
INSERT INTO t_common_setting (mode, history_type, history_save_type, history_save_path, terminal_type, teacher_terminal_type,
 user_change_type, use_place_type, nendo, display_unapproved_content, app_setting_auth_code, teacher_mode_auth_code,
 learning_history_local_capacity, install_key, update_notification_version, yearly_update_notification_version,
 create_datetime, update_datetime)
VALUES (1, 1, 1, '', 1, 0, '1', '1', '2020', 0, '', '', 100, 'HP-INSTALLED-ON-ANOTHER-PC', '0', '0', '2020/04/01 00:00:00', '2020/04/01 00:00:00');

INSERT INTO m_standard VALUES ('01', '標準'), ('02', '教科書準拠');

INSERT INTO m_content (content_id, content_name, content_short_name, content_image_path, content_type, description, startup_type,
 content_install_type, grade_input_flg, menu_display_type, material_setting_flg, standard_setting_flg) VALUES
 ('digikan', 'デジタル教科書', 'デジ教', 'img/content/digikan.png', 1, 'デジタル教科書', '1', 1, 1, '1', 0, 0),
 ('digikei', 'デジタル教科書「学習記録」', '学習記録', 'img/content/digikei.png', 1, 'デジタル教科書の学習記録', '1', 1, 1, '1', 0, 0),
 ('digitoku', 'デジタル道徳', 'デジ道徳', 'img/content/digitoku.png', 1, '道徳の教材', '1', 1, 1, '1', 1, 0),
 ('dikytoku', 'デジタル教科書 道徳', '教科書道徳', 'img/content/dikytoku.png', 1, '道徳の教科書', '1', 1, 1, '1', 0, 0),
 ('digihor2', 'デジタル保健', 'デジ保健', 'img/content/digihor2.png', 1, '保健の教材', '1', 1, 1, '1', 0, 1),
 ('dikyho', 'デジタル教科書 保健', '教科書保健', 'img/content/dikyho.png', 1, '保健の教科書', '1', 1, 1, '1', 0, 0);

INSERT INTO m_material VALUES
 ('digikan', 'M01', 'デジタル教科書', 'img/material/digikan_m01.png', '教科書', NULL, 1, 1),
 ('digikei', 'M01', '学習記録', 'img/material/digikei_m01.png', '学習記録', NULL, 1, 1),
 ('digitoku', 'M01', '読み物教材', 'img/material/digitoku_m01.png', '読み物', NULL, 1, 1),
 ('digitoku', 'M02', '動画教材', 'img/material/digitoku_m02.png', '動画', NULL, 1, 2),
 ('dikytoku', 'M01', '道徳の教科書', 'img/material/dikytoku_m01.png', '教科書', NULL, 1, 1),
 ('digihor2', 'M01', '保健の教材', 'img/material/digihor2_m01.png', '教材', NULL, 1, 1),
 ('dikyho', 'M01', '保健の教科書', 'img/material/dikyho_m01.png', '教科書', NULL, 1, 1);

INSERT INTO m_rel_content VALUES ('digikan', 1, '01', 'M01', 0), ('digikei', 1, '01', 'M01', 0), ('digitoku', 1, '01', 'M01', 0),
 ('digitoku', 1, '01', 'M02', 0), ('dikytoku', 1, '01', 'M01', 0), ('digihor2', 3, '01', 'M01', 0), ('digihor2', 3, '02', 'M01', 0),
 ('digihor2', 4, '01', 'M01', 0), ('digihor2', 4, '02', 'M01', 0), ('dikyho', 3, '01', 'M01', 0), ('dikyho', 4, '01', 'M01', 0);

INSERT INTO m_rel_introduction_content VALUES ('digikan', 'digitoku', 1, '道徳の教材もあわせて使えます');

-- 未インストール・未認証。URL はコンテンツ配信サーバ(スタンドイン http://127.0.0.1:8765/)
INSERT INTO t_content_setting (content_id, grade, disc_id, material_id, standard_id, content_size, web_startup_path,
 web_install_src_path, web_install_src_path_2, multi_grade_install_flg, rank, sub_content_info_db_path, sub_content_info_db_path_2,
 create_datetime, update_datetime)
SELECT c, g, d, 'M01', '01', s, 'http://127.0.0.1:8765/web/' || c || '/index.html', 'http://127.0.0.1:8765/contents/' || c || '.zip',
 'http://127.0.0.1:8765/contents/' || c || '.zip', m, r, 'http://127.0.0.1:8765/subcontents/' || c || '/info.db',
 'http://127.0.0.1:8765/subcontents/' || c || '/info.db', '2020/04/01 00:00:00', '2020/04/01 00:00:00'
FROM (SELECT 'digikan' c, 1 g, '201digikan' d, 120 s, 0 m, 101 r UNION ALL SELECT 'digikei', 1, '202digikei', 10, 0, 102
 UNION ALL SELECT 'digitoku', 1, '301digitoku', 50, 0, 201 UNION ALL SELECT 'dikytoku', 1, '302dikytoku', 50, 0, 202
 UNION ALL SELECT 'digihor2', 3, '303digihor2', 40, 1, 203 UNION ALL SELECT 'digihor2', 4, '303digihor2', 40, 1, 203
 UNION ALL SELECT 'dikyho', 3, '304dikyho', 40, 1, 204 UNION ALL SELECT 'dikyho', 4, '304dikyho', 40, 1, 204);

-- 体験版：2020年度の認証スキップ期間(期限切れ)
INSERT INTO t_trial (content_id, grade, use_trial_flg, trial_period, auth_skip_period_from, auth_skip_period_to, create_datetime,
 update_datetime)
SELECT content_id, grade, 0, 30, '20200401', '20200630', create_datetime, update_datetime FROM t_content_setting;

-- 期限切れの認証コード(有効な認証コードは入れない)
INSERT INTO m_authentication_code VALUES ('KBN2019-0000-0001', '20190401', '20200331', 0);
INSERT INTO m_rel_content_authcode VALUES ('digitoku', '1', 'KBN2019-0000-0001', 1);
