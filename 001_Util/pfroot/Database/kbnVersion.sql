-- 配布元バージョンDB(kbnVersion.db)：端末内バージョンDB(kbnLocalVersion.sql)と同じ形で、配布時点の各コンテンツのバージョンを持つ
CREATE TABLE t_version (id INTEGER NOT NULL, content_id TEXT NOT NULL, sub_content_id TEXT, grade TEXT,
 type INTEGER NOT NULL DEFAULT 1, version TEXT, prev_update_version TEXT, notification_type INTEGER NOT NULL DEFAULT 0,
 nendo INTEGER NOT NULL, del_flg INTEGER NOT NULL DEFAULT 0, create_datetime TEXT, update_datetime TEXT, PRIMARY KEY (id, nendo));

-- 2020年度(kbnCore.db の t_common_setting.nendo)のコンテンツ本体(type=1)
INSERT INTO t_version (id, content_id, grade, type, version, notification_type, nendo, create_datetime, update_datetime) VALUES
 (1, 'digikan', '1', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (2, 'digikei', '1', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (3, 'digitoku', '1', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (4, 'dikytoku', '1', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (5, 'digihor2', '3', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (6, 'digihor2', '4', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (7, 'dikyho', '3', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00'),
 (8, 'dikyho', '4', 1, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00');

-- サブコンテンツ(type=3)
INSERT INTO t_version (id, content_id, sub_content_id, grade, type, version, notification_type, nendo, create_datetime, update_datetime) VALUES
 (9, 'digitoku', 'sub01', '1', 3, '20.0.0', 0, 2020, '2020/04/01 00:00:00', '2020/04/01 00:00:00');
