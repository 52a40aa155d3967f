-- 配信サーバのバージョンDB：配布元バージョンDB(001_Util/pfroot/Database/kbnVersion.sql)の後に実行する
-- デジタル道徳(digitoku)の新しい版とそのサブコンテンツ(type=3)の版
UPDATE t_version SET version = '20.1.0', update_datetime = '2020/09/01 00:00:00' WHERE content_id = 'digitoku' AND nendo = 2020;
INSERT OR REPLACE INTO t_version (id, content_id, sub_content_id, grade, type, version, notification_type, nendo, create_datetime, update_datetime)
VALUES (9, 'digitoku', 'sub01', '1', 3, '20.1.0', 0, 2020, '2020/09/01 00:00:00', '2020/09/01 00:00:00');
