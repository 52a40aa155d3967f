-- サブコンテンツ情報DB(info.db)。コンテンツzipの Contents/SubContents/info.db と配信サーバの subcontents/<content_id>/info.db
CREATE TABLE t_sub_content_info (sub_content_id TEXT, grade TEXT, standard_id TEXT, material_id TEXT,
 common_install_type INTEGER NOT NULL DEFAULT 0, zip_file_name TEXT);
INSERT INTO t_sub_content_info VALUES ('sub01', '1', '01', 'M01', 0, 'digitoku_sub01.zip');
