/*
 * Backs the application settings screen with static helpers that build SQL for the system settings
 * database and the local learning history database, run it through DBUtil, and return either the
 * JSON text DBUtil produces or a status code. Read methods hand the JSON straight back, while the
 * delete, mode-switch and import methods parse it into ContentSetting objects or string
 * dictionaries before acting on it. Update and delete statements share AppendTargetCondition,
 * which appends the WHERE clause and its parameters, so it must be the last piece added to a
 * statement. Export methods write CSV or JSON files stamped with Application.ProductVersion, and
 * the matching import methods reject any file whose stamp differs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Ionic.Zip;
using PF.Model;
using PF.Util;

namespace PF.Logic
{
    /// <summary>
    /// アプリケーション設定画面の処理
    /// </summary>
    internal static class AppSettingLogic
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static ILogger logger = LoggerPool.GetLogger();

        /// <summary>
        /// 削除種別：認証情報・標準/教材設定も初期化する(返却)
        /// </summary>
        private const string DELETE_TYPE_RETURN = "2";

        /// <summary>
        /// 設定情報ファイルに出力・登録する共通設定(t_common_setting)のカラム
        /// </summary>
        private static readonly string[] SETTING_INFO_COLUMNS = {
            "mode", "grade", "class", "number", "history_type", "history_save_type", "history_save_path", "terminal_type",
            "teacher_terminal_type", "user_change_type", "use_place_type", "nendo", "display_unapproved_content",
            "app_setting_auth_code", "teacher_mode_auth_code", "learning_history_local_capacity", "yearly_update_notification_flg" };

        #region 設定情報の取得・更新

        /// <summary>
        /// アプリケーション設定取得
        /// </summary>
        /// <returns>t_common_settingの全項目(JSON)</returns>
        public static string GetAppSetting()
        {
            return CommonUtil.GetCommonInfo(true);
        }

        /// <summary>
        /// アプリケーション設定情報を更新する
        /// </summary>
        /// <param name="column">更新対象のカラム名</param>
        /// <param name="value">更新する値</param>
        /// <returns>true:更新成功時、false:更新失敗時</returns>
        public static bool UpdateAppSetting(string column, string value)
        {
            // Any exception while running the statement, such as an unknown column name, is logged
            // and turned into false instead of propagating, so a loop like the one in
            // ImportSettingInfo carries on with the next item.
            try
            {
                logger.Start();

                StringBuilder query = new StringBuilder();
                query.AppendLine("UPDATE t_common_setting ");
                query.AppendLine("SET ");
                // The column name is written into the SQL text rather than bound, so it has to be
                // a real column of t_common_setting; only the value goes through a ? marker. With
                // no WHERE clause, every row of t_common_setting receives the value.
                query.AppendLine("    " + column + " = ? ");
                query.AppendLine("   ,update_datetime = ? ");

                // Parameters are added in the same order as the ? markers in the text (value
                // first, then timestamp); every statement in this class follows that rule.
                List<DbParameter> paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter() { ParameterName = column, DbType = DbType.String, Value = value });
                paramList.Add(new SqlParameter() { ParameterName = "update_datetime", DbType = DbType.String, Value = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss") });

                // True only when at least one row changed, so an empty t_common_setting gives
                // false without an exception.
                return DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList) > 0;
            }
            catch (Exception ex)
            {
                // 存在しないカラム等
                logger.Error(ex);
                return false;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// PushNotification通知状態を取得
        /// </summary>
        /// <returns>年度更新のお知らせフラグと通知済みバージョン(JSON)</returns>
        public static string GetPushNotification()
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    yearly_update_notification_flg");
            query.AppendLine("   ,update_notification_version");
            query.AppendLine("   ,yearly_update_notification_version");
            query.AppendLine(" FROM t_common_setting");

            // The query has no ? markers, so null is passed as the parameter list.
            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), null);
        }

        #endregion

        #region コンテンツ情報の取得

        /// <summary>
        /// コンテンツID一覧取得
        /// </summary>
        /// <returns>コンテンツID一覧(JSON)</returns>
        public static string GetAllContentId()
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    content_id");
            query.AppendLine(" FROM t_content_setting");
            // Grouping turns the per-grade rows into one row per content_id, and since rank can
            // differ between those rows, the smallest is used for ordering; e.g. ranks 5 and 2
            // sort the content at position 2.
            query.AppendLine(" GROUP BY content_id");
            query.AppendLine(" ORDER BY MIN(rank)");

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), null);
        }

        /// <summary>
        /// コンテンツID名リスト取得
        /// </summary>
        /// <param name="displayFlg">1:インストール済みのコンテンツのみ、それ以外:全コンテンツ</param>
        /// <returns>コンテンツIDとコンテンツ名の一覧(JSON)</returns>
        public static string GetContentIdName(int displayFlg)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    t.content_id");
            query.AppendLine("   ,m.content_name");
            query.AppendLine("   ,m.content_short_name");
            query.AppendLine(" FROM t_content_setting t");
            query.AppendLine(" INNER JOIN m_content m");
            query.AppendLine(" ON t.content_id = m.content_id");

            List<DbParameter> paramList = new List<DbParameter>();
            // Only the value 1 adds the installed filter; 0 or any other number returns every
            // content that has a row in m_content.
            if (displayFlg == 1)
            {
                query.AppendLine(" WHERE t.install_flg = ? ");
                paramList.Add(new SqlParameter() { ParameterName = "install_flg", DbType = DbType.Int32, Value = (int)PF.Util.Common.InstallStatus.Installed });
            }
            query.AppendLine(" GROUP BY t.content_id, m.content_name, m.content_short_name");
            query.AppendLine(" ORDER BY MIN(t.rank)");

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// コンテンツごとのユーザ設定取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>学年ごとの標準・教材設定(JSON)</returns>
        public static string GetContentUserSetting(string contentId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    t.content_id");
            query.AppendLine("   ,m1.content_name");
            query.AppendLine("   ,t.grade");
            query.AppendLine("   ,t.install_flg");
            query.AppendLine("   ,t.standard_id");
            query.AppendLine("   ,m2.standard_name");
            query.AppendLine("   ,t.material_id");
            query.AppendLine("   ,m3.material_name");
            query.AppendLine("   ,m1.standard_setting_flg");
            query.AppendLine("   ,m1.material_setting_flg");
            // The INNER JOIN drops settings whose content_id has no m_content row, while the LEFT
            // JOINs keep grades whose standard or material has no master row, with the name
            // columns then null.
            query.AppendLine(" FROM t_content_setting t");
            query.AppendLine(" INNER JOIN m_content m1");
            query.AppendLine(" ON t.content_id = m1.content_id");
            query.AppendLine(" LEFT JOIN m_standard m2");
            query.AppendLine(" ON t.standard_id = m2.standard_id");
            query.AppendLine(" LEFT JOIN m_material m3");
            // Materials are matched on content_id and material_id together, so the same
            // material_id under another content is not picked up.
            query.AppendLine(" ON t.content_id = m3.content_id");
            query.AppendLine(" AND t.material_id = m3.material_id");
            query.AppendLine(" WHERE t.content_id = ? ");
            query.AppendLine(" ORDER BY t.grade");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// 教科(標準)情報取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>コンテンツで選択できる標準の一覧(JSON)</returns>
        public static string GetStandardInfo(string contentId)
        {
            StringBuilder query = new StringBuilder();
            // DISTINCT collapses repeated standard rows that m_rel_content yields across its
            // relations, and demo_flg = 0 leaves out demo relations.
            query.AppendLine("SELECT DISTINCT ");
            query.AppendLine("    r.standard_id");
            query.AppendLine("   ,s.standard_name");
            query.AppendLine(" FROM m_rel_content r");
            query.AppendLine(" INNER JOIN m_standard s");
            query.AppendLine(" ON r.standard_id = s.standard_id");
            query.AppendLine(" WHERE r.demo_flg = 0 ");
            query.AppendLine(" AND r.content_id = ? ");
            query.AppendLine(" ORDER BY r.standard_id");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// 教材情報取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="standardId">標準ID</param>
        /// <param name="isCrossUse">横断教材(全学年共通:学年0)を含む</param>
        /// <returns>学年ごとの教材一覧(JSON)</returns>
        public static string GetTeachingMaterial(string contentId, string standardId, bool isCrossUse)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT DISTINCT ");
            query.AppendLine("    r.grade");
            query.AppendLine("   ,r.material_id");
            query.AppendLine("   ,m.material_name");
            query.AppendLine("   ,m.material_image_path");
            query.AppendLine("   ,m.rank");
            query.AppendLine(" FROM m_rel_content r");
            query.AppendLine(" INNER JOIN m_material m");
            query.AppendLine(" ON r.content_id = m.content_id");
            query.AppendLine(" AND r.material_id = m.material_id");
            query.AppendLine(" WHERE r.demo_flg = 0 ");
            query.AppendLine(" AND r.content_id = ? ");
            query.AppendLine(" AND r.standard_id = ? ");
            // With cross use off, grade 0 rows are dropped; with it on they sort ahead of grade 1
            // because the ordering starts with r.grade.
            if (!isCrossUse)
            {
                query.AppendLine(" AND r.grade <> 0 ");
            }
            query.AppendLine(" ORDER BY r.grade, m.rank");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });
            paramList.Add(new SqlParameter() { ParameterName = "standard_id", DbType = DbType.String, Value = standardId });

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// 認証済みのコンテンツと認証期限を取得
        /// </summary>
        /// <param name="contentId">コンテンツID(空文字は全コンテンツ)</param>
        /// <returns>認証済みのコンテンツ(JSON)</returns>
        public static string GetAuthenticatedContent(string contentId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    t.content_id");
            query.AppendLine("   ,m1.content_name");
            query.AppendLine("   ,t.grade");
            query.AppendLine("   ,t.auth_code");
            query.AppendLine("   ,t.special_auth_code");
            query.AppendLine("   ,m2.period_from");
            query.AppendLine("   ,m2.period_to");
            query.AppendLine(" FROM t_content_setting t");
            query.AppendLine(" INNER JOIN m_content m1");
            query.AppendLine(" ON t.content_id = m1.content_id");
            query.AppendLine(" LEFT JOIN m_authentication_code m2");
            // A non-null special_auth_code takes precedence over auth_code when looking up the
            // period; codes with del_flg other than 0 are ignored, and the LEFT JOIN still returns
            // the row with null period_from and period_to.
            query.AppendLine(" ON IFNULL(t.special_auth_code, t.auth_code) = m2.authentication_code");
            query.AppendLine(" AND m2.del_flg = 0");
            query.AppendLine(" WHERE t.authentication_flg = 1 ");

            List<DbParameter> paramList = new List<DbParameter>();
            // A null or empty contentId skips this filter, so every authenticated content is
            // returned and the parameter list stays empty.
            if (!String.IsNullOrEmpty(contentId))
            {
                query.AppendLine(" AND t.content_id = ? ");
                paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });
            }
            query.AppendLine(" ORDER BY t.rank, t.grade");

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// 対象コンテンツに対して、インストールされている学年を検索
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>インストール済みの学年の一覧(JSON)</returns>
        public static string GetGradeCountByContent(string contentId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    grade");
            query.AppendLine(" FROM t_content_setting");
            query.AppendLine(" WHERE content_id = ? ");
            query.AppendLine(" AND install_flg = ? ");
            query.AppendLine(" ORDER BY grade");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });
            // The installed status value is bound as an int, matching the second ? marker after
            // content_id.
            paramList.Add(new SqlParameter() { ParameterName = "install_flg", DbType = DbType.Int32, Value = (int)PF.Util.Common.InstallStatus.Installed });

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// コンテンツとインストールされている学年によって、コンテンツフォルダーサイズ(MB)を取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        /// <returns>インストール済みの学年(コンマ区切り)とその合計サイズ(JSON)</returns>
        public static string GetContentSize(string contentId, string grade)
        {
            // 複数学年一括インストールの学年は同じフォルダ(ディスクID)なので、ディスクIDごとに1回だけ数える
            StringBuilder query = new StringBuilder();
            // Example: grades 1 and 2 installed on disc D1 with content_size 500 each, and grade 3
            // without a disc at 300, give inner rows ("1,2", 500) and ("3", 300), so the result is
            // grade "1,2,3" and content_size 800.
            query.AppendLine("SELECT ");
            query.AppendLine("    GROUP_CONCAT(grade) AS grade");
            // With no installed rows the inner query is empty, so SUM is null and IFNULL turns the
            // size into 0, while grade comes back null.
            query.AppendLine("   ,IFNULL(SUM(content_size), 0) AS content_size");
            query.AppendLine(" FROM (");
            // MAX takes one size per group, so grades sharing a disc are counted once rather than
            // once per grade.
            query.AppendLine("   SELECT GROUP_CONCAT(grade) AS grade, MAX(content_size) AS content_size");
            query.AppendLine("   FROM t_content_setting");
            query.AppendLine("   WHERE content_id = ? ");
            query.AppendLine("   AND install_flg = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });
            paramList.Add(new SqlParameter() { ParameterName = "install_flg", DbType = DbType.Int32, Value = (int)PF.Util.Common.InstallStatus.Installed });
            // A null, empty or "0" grade covers all installed grades; otherwise only one grade is
            // selected, and its parameter comes third to match the marker order before GROUP BY.
            if (!String.IsNullOrEmpty(grade) && grade != "0")
            {
                query.AppendLine("   AND grade = ? ");
                paramList.Add(new SqlParameter() { ParameterName = "grade", DbType = DbType.Int32, Value = grade });
            }
            // Rows with a disc_id are grouped by it; rows with a null disc_id fall back to their
            // own grade as the group key.
            query.AppendLine("   GROUP BY IFNULL(disc_id, grade)");
            query.AppendLine(" )");

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        /// <summary>
        /// コンテンツに起動モードがオンライン(Web起動パス)の学年が含まれているか
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>true:含まれている</returns>
        public static bool IsContainsOnline(string contentId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    startup_path");
            query.AppendLine(" FROM t_content_setting");
            query.AppendLine(" WHERE content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            string json = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
            // An empty result means the content has no rows, which counts as not online without
            // parsing anything.
            if (String.IsNullOrEmpty(json))
            {
                return false;
            }
            // One grade whose startup path CommonUtil.IsWebApp accepts is enough to return true.
            return CommonUtil.ConvertJson2EntityList<ContentSetting>(json).Any(cs => CommonUtil.IsWebApp(cs.StartupPath));
        }

        #endregion

        #region 標準・教材設定の更新

        /// <summary>
        /// 標準プレビュー情報変更
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="standardId">標準ID</param>
        /// <returns>true:更新あり</returns>
        public static bool UpdateSettingStandard(string contentId, string standardId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("UPDATE t_content_setting ");
            query.AppendLine("SET ");
            query.AppendLine("    standard_id = ? ");
            query.AppendLine("   ,update_datetime = ? ");
            // Only content_id limits the update, so the standard changes for every grade of the
            // content at once, unlike UpdateSettingMaterial, which can target one grade.
            query.AppendLine("WHERE content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "standard_id", DbType = DbType.String, Value = standardId });
            paramList.Add(new SqlParameter() { ParameterName = "update_datetime", DbType = DbType.String, Value = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss") });
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            return DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList) > 0;
        }

        /// <summary>
        /// 教材プレビュー情報変更
        /// </summary>
        /// <param name="materialId">教材ID</param>
        /// <param name="grade">学年(全学年は0)</param>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>true:更新あり</returns>
        public static bool UpdateSettingMaterial(string materialId, string grade, string contentId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("UPDATE t_content_setting ");
            query.AppendLine("SET ");
            query.AppendLine("    material_id = ? ");
            query.AppendLine("   ,update_datetime = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "material_id", DbType = DbType.String, Value = materialId });
            paramList.Add(new SqlParameter() { ParameterName = "update_datetime", DbType = DbType.String, Value = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss") });
            // Appended after both SET parameters so content_id and grade or disc_id follow them in
            // marker order; grade 0 or empty updates every grade, and a grade from a multi-grade
            // install updates all grades on the same disc.
            AppendTargetCondition(query, paramList, contentId, grade);

            return DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList) > 0;
        }

        #endregion

        #region エクスポート・インポート

        /// <summary>
        /// 学習履歴データをCSVファイルに出力する
        /// </summary>
        /// <param name="path">ファイルを作成するフォルダ</param>
        /// <returns>0:出力成功、1:出力先フォルダがない時</returns>
        public static int ExportLearningHistory(string path)
        {
            // Returns 1 before any connection is opened, so there is nothing to close on this
            // path.
            if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return 1;
            }

            // Opened before the try so that the finally block closes it after success and after an
            // exception alike.
            DbConnection conn = CommonUtil.GetLocalHistoryDbConnection();
            try
            {
                logger.Start();

                // 出力するカラム(seqは登録時に採番)
                string[] columns = { "key_seq", "content_id", "grade", "class", "number", "study_date", "start_datetime", "answer_datetime",
                    "period", "nendo", "data_type", "data", "history_flg", "file_info", "sync_flg", "del_flg", "create_datetime", "update_datetime" };

                // The columns array drives the SELECT list, the CSV header and each row's value
                // order, so a column added there changes all three together.
                StringBuilder query = new StringBuilder();
                query.AppendLine("SELECT ");
                query.AppendLine("    " + String.Join(", ", columns));
                query.AppendLine(" FROM t_learning_history");
                // Rows flagged deleted are left out, and ordering by seq keeps the rows in the
                // file in their table order.
                query.AppendLine(" WHERE del_flg = 0");
                query.AppendLine(" ORDER BY seq");

                string json = DBUtil.ExecuteQuery(conn, query.ToString(), null);
                // An empty query result becomes an empty list, so the file still gets its version
                // and header lines.
                List<Dictionary<string, string>> rows = String.IsNullOrEmpty(json) ? new List<Dictionary<string, string>>() : CommonUtil.ConvertJson2EntityList<Dictionary<string, string>>(json);

                // 1行目:バージョン、2行目:カラム名、3行目以降:学習履歴
                StringBuilder csv = new StringBuilder();
                // The first line holds only Application.ProductVersion, which
                // ImportLearningHistory compares before inserting anything.
                csv.AppendLine(ToCsvLine(new[] { Application.ProductVersion }));
                csv.AppendLine(ToCsvLine(columns));
                foreach (Dictionary<string, string> row in rows)
                {
                    // Values are looked up by column name, so each row from the query has to
                    // contain every key in columns; a null value is written by ToCsvLine as an
                    // empty quoted field.
                    csv.AppendLine(ToCsvLine(columns.Select(c => row[c])));
                }
                // The file name carries the current time down to the second; e.g. 14:05:09 gives a
                // name ending in 140509.csv.
                CommonUtil.SaveTextFile(Path.Combine(path, "LearningHistory_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv"), csv.ToString());

                return 0;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The error is logged and rethrown, so the caller still sees it after the finally
                // block has closed the connection.
                throw ex;
            }
            finally
            {
                DBUtil.CloseDb(conn);
                logger.End();
            }
        }

        /// <summary>
        /// 学習履歴データをCSVファイルから登録する(ファイルはダイアログで選択)
        /// </summary>
        /// <returns>0:インポート成功、1:ファイルが取得できなかった時、2:バージョンが一致しないとき</returns>
        public static int ImportLearningHistory()
        {
            // A cancelled dialog gives an empty path, reported as 1 without touching the database.
            string filePath = SelectImportFile("CSVファイル(*.csv)|*.csv");
            return String.IsNullOrEmpty(filePath) ? 1 : ImportLearningHistory(filePath);
        }

        /// <summary>
        /// 学習履歴データをCSVファイルから登録する
        /// </summary>
        /// <param name="filePath">ExportLearningHistoryで出力したCSVファイル</param>
        /// <returns>0:インポート成功、1:ファイルが取得できなかった時、2:バージョンが一致しないとき</returns>
        private static int ImportLearningHistory(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return 1;
            }
            // ParseCsv adds no row for the final newline, so an export without history rows yields
            // exactly two lines, version and header.
            List<List<string>> lines = ParseCsv(CommonUtil.ReadTextFile(filePath));
            // Fewer than two lines means there is no header to build the INSERT from, so the file
            // is treated as unreadable.
            if (lines.Count < 2)
            {
                return 1;
            }
            // lines[0] always has at least one value, because ParseCsv adds a value before adding
            // a line; any version difference, older or newer, returns 2.
            if (lines[0][0] != Application.ProductVersion)
            {
                return 2;
            }
            // The file's own header names the INSERT columns, so a header written by
            // ExportLearningHistory inserts the same 18 columns.
            List<string> columns = lines[1];

            // One ? is generated per column, e.g. three columns give VALUES (?,?,?); the same text
            // is reused for every row.
            string sql = "INSERT INTO t_learning_history (" + String.Join(",", columns) + ") VALUES (" + String.Join(",", columns.Select(c => "?")) + ")";
            DbConnection conn = CommonUtil.GetLocalHistoryDbConnection();
            try
            {
                logger.Start();
                // Skip(2) passes over the version and header lines, and data lines whose value
                // count differs from the header are skipped without error.
                foreach (List<string> line in lines.Skip(2).Where(l => l.Count == columns.Count))
                {
                    List<DbParameter> paramList = new List<DbParameter>();
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // Empty fields are bound as NULL, so a value exported from null comes back
                        // as NULL, and so does one that was an empty string.
                        paramList.Add(new SqlParameter() { ParameterName = columns[i], DbType = DbType.String, Value = line[i] == "" ? (object)DBNull.Value : line[i] });
                    }
                    // Each row is a separate call on the shared connection, and the affected-row
                    // count is not checked.
                    DBUtil.ExecuteNonQuery(conn, sql, paramList);
                }
                return 0;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                DBUtil.CloseDb(conn);
                logger.End();
            }
        }

        /// <summary>
        /// 設定情報(共通設定・コンテンツごとの標準/教材設定)をファイルに出力する
        /// </summary>
        /// <param name="path">ファイルを作成するフォルダ</param>
        /// <returns>0:出力成功、1:出力先フォルダがない時</returns>
        public static int ExportSettingInfo(string path)
        {
            if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return 1;
            }

            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            // The same SETTING_INFO_COLUMNS list later decides which keys ImportSettingInfo writes
            // back.
            query.AppendLine("    " + String.Join(", ", SETTING_INFO_COLUMNS));
            query.AppendLine(" FROM t_common_setting");
            string common = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), null);

            query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    content_id, grade, standard_id, material_id");
            query.AppendLine(" FROM t_content_setting");
            query.AppendLine(" ORDER BY rank, grade");
            string content = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), null);

            // Only the first row of t_common_setting becomes CommonSetting; an empty content
            // result gives an empty ContentSetting list, not null.
            SettingInfo info = new SettingInfo()
            {
                Version = Application.ProductVersion,
                CommonSetting = CommonUtil.ConvertJson2EntityList<Dictionary<string, string>>(common)[0],
                ContentSetting = String.IsNullOrEmpty(content) ? new List<Dictionary<string, string>>() : CommonUtil.ConvertJson2EntityList<Dictionary<string, string>>(content)
            };
            // The whole SettingInfo object is serialized to JSON and saved under a name stamped
            // with the current time to the second.
            CommonUtil.SaveTextFile(Path.Combine(path, "SettingInfo_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".json"), CommonUtil.ConvertEntity2Json(info));

            return 0;
        }

        /// <summary>
        /// 設定情報をファイルから登録する(ファイルはダイアログで選択)
        /// </summary>
        /// <returns>0:インポート成功、1:ファイルが取得できなかった時、2:バージョンが一致しないとき</returns>
        public static int ImportSettingInfo()
        {
            // A cancelled dialog gives an empty path, reported as 1 without any update.
            string filePath = SelectImportFile("設定ファイル(*.json)|*.json");
            return String.IsNullOrEmpty(filePath) ? 1 : ImportSettingInfo(filePath);
        }

        /// <summary>
        /// 設定情報をファイルから登録する
        /// </summary>
        /// <param name="filePath">ExportSettingInfoで出力したファイル</param>
        /// <returns>0:インポート成功、1:ファイルが取得できなかった時、2:バージョンが一致しないとき</returns>
        private static int ImportSettingInfo(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return 1;
            }
            // A file that deserializes to null or has no CommonSetting is reported as 1, the same
            // as a file that does not exist.
            SettingInfo info = CommonUtil.ConvertJson2Entity<SettingInfo>(CommonUtil.ReadTextFile(filePath));
            if (info == null || info.CommonSetting == null)
            {
                return 1;
            }
            // Any version difference returns 2 before a single setting is written.
            if (info.Version != Application.ProductVersion)
            {
                return 2;
            }

            // 共通設定(出力したカラムのみ)
            foreach (KeyValuePair<string, string> item in info.CommonSetting.Where(i => SETTING_INFO_COLUMNS.Contains(i.Key)))
            {
                // Keys outside SETTING_INFO_COLUMNS are ignored, so a file can only change the
                // columns export writes; an update that fails returns false, which is ignored, and
                // the loop goes on.
                UpdateAppSetting(item.Key, item.Value);
            }

            // コンテンツごとの標準・教材設定
            foreach (Dictionary<string, string> row in info.ContentSetting ?? new List<Dictionary<string, string>>())
            {
                // Rows are matched on content_id and grade exactly, not through
                // AppendTargetCondition, so each exported grade restores its own standard and
                // material.
                StringBuilder query = new StringBuilder();
                query.AppendLine("UPDATE t_content_setting ");
                query.AppendLine("SET ");
                query.AppendLine("    standard_id = ? ");
                query.AppendLine("   ,material_id = ? ");
                query.AppendLine("WHERE content_id = ? ");
                query.AppendLine("AND grade = ? ");

                List<DbParameter> paramList = new List<DbParameter>();
                // Empty standard_id or material_id values are written as NULL; each row needs all
                // four keys, since the dictionary indexer throws on an absent key.
                paramList.Add(new SqlParameter() { ParameterName = "standard_id", DbType = DbType.String, Value = row["standard_id"] == "" ? (object)DBNull.Value : row["standard_id"] });
                paramList.Add(new SqlParameter() { ParameterName = "material_id", DbType = DbType.String, Value = row["material_id"] == "" ? (object)DBNull.Value : row["material_id"] });
                paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = row["content_id"] });
                paramList.Add(new SqlParameter() { ParameterName = "grade", DbType = DbType.Int32, Value = row["grade"] });
                // A row whose content_id and grade no longer exist simply matches nothing.
                DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
            }

            // Returns 0 even when some updates changed no row.
            return 0;
        }

        /// <summary>
        /// ログフォルダをzipにまとめてデスクトップに出力する
        /// </summary>
        /// <returns>0:出力成功、1:ログがない時</returns>
        public static int OutputLogData()
        {
            // Logs are taken from the logs folder under the default user's app data folder,
            // resolved through GetFullPathForPF.
            string logPath = CommonUtil.GetFullPathForPF(Path.Combine(CommonUtil.GetAppDataDefaultUser(), "logs"));
            // Directory.GetFiles lists only files directly in the folder, so a logs folder holding
            // only subfolders counts as empty and returns 1.
            if (!Directory.Exists(logPath) || Directory.GetFiles(logPath).Length == 0)
            {
                return 1;
            }

            // 出力先(デスクトップ)
            string outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // CreateDirectory does nothing when the Desktop folder already exists.
            Directory.CreateDirectory(outputPath);

            using (ZipFile zip = new ZipFile())
            {
                //日本語ファイル名が文字化けしないように
                zip.AlternateEncoding = Encoding.GetEncoding("shift_jis");
                // AsNecessary applies Shift_JIS only to entry names the default zip encoding
                // cannot represent, so plain ASCII names are stored unchanged.
                zip.AlternateEncodingUsage = ZipOption.AsNecessary;

                // The folder is added with its subfolders, under a top-level logs directory inside
                // the archive.
                zip.AddDirectory(logPath, "logs");
                zip.Save(Path.Combine(outputPath, "HimaPokeLog_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip"));
            }
            return 0;
        }

        #endregion

        #region コンテンツ削除

        /// <summary>
        /// コンテンツを削除する(コンテンツフォルダを削除し、インストール情報を初期化する)
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        /// <param name="deleteType">"2":認証情報・標準/教材設定も初期化する(返却)、それ以外:インストール情報のみ</param>
        /// <returns>true:削除した、false:インストール済みの対象がない</returns>
        public static bool DeleteContent(string contentId, string grade, string deleteType)
        {
            // Exceptions are logged and rethrown; the false result is kept for the case where
            // nothing is installed.
            try
            {
                logger.Start();

                // 対象のインストール済みコンテンツ
                StringBuilder query = new StringBuilder();
                query.AppendLine("SELECT ");
                query.AppendLine("    content_root_path");
                query.AppendLine(" FROM t_content_setting");

                List<DbParameter> paramList = new List<DbParameter>();
                // The WHERE clause goes in first, so the install_flg condition and its parameter
                // follow the target parameters in marker order.
                AppendTargetCondition(query, paramList, contentId, grade);
                query.AppendLine("AND install_flg = ? ");
                paramList.Add(new SqlParameter() { ParameterName = "install_flg", DbType = DbType.Int32, Value = (int)PF.Util.Common.InstallStatus.Installed });

                string json = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
                // No installed row for the target returns false before any folder or row is
                // touched.
                if (String.IsNullOrEmpty(json))
                {
                    return false;
                }

                // コンテンツフォルダ削除
                foreach (string rootPath in CommonUtil.ConvertJson2EntityList<ContentSetting>(json).Select(cs => cs.ContentRootPath).Distinct())
                {
                    if (!String.IsNullOrEmpty(rootPath) && Directory.Exists(rootPath))
                    {
                        CommonUtil.DeleteFolder(rootPath);
                    }
                }

                // インストール情報を初期化
                query = new StringBuilder();
                query.AppendLine("UPDATE t_content_setting ");
                query.AppendLine("SET ");
                query.AppendLine("    install_flg = ? ");
                query.AppendLine("   ,install_date = NULL ");
                query.AppendLine("   ,content_size = 0 ");
                query.AppendLine("   ,startup_path = NULL ");
                query.AppendLine("   ,content_root_path = NULL ");
                query.AppendLine("   ,content_open_flg = 0 ");
                query.AppendLine("   ,update_datetime = ? ");

                paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter() { ParameterName = "install_flg", DbType = DbType.Int32, Value = (int)PF.Util.Common.InstallStatus.NotInstalled });
                paramList.Add(new SqlParameter() { ParameterName = "update_datetime", DbType = DbType.String, Value = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss") });
                AppendTargetCondition(query, paramList, contentId, grade);
                DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);

                // バージョン報告用の情報を削除
                new ContentCommonLogic().DeleteVersionUpInfo((int)VersionType.Kiso, contentId, String.IsNullOrEmpty(grade) ? "0" : grade, null);

                // 返却：認証情報・標準/教材設定を初期化
                if (deleteType == DELETE_TYPE_RETURN)
                {
                    // Only the return type clears the standard/material and authentication data;
                    // ClearAuthCode gets an empty grade normalized to "0", while
                    // UpdateReturnConentsInfo gets grade as passed.
                    ContentDetailLogic.UpdateReturnConentsInfo(contentId, grade);
                    ContentDetailLogic.ClearAuthCode(contentId, String.IsNullOrEmpty(grade) ? "0" : grade);
                }

                // True means something was installed and has been removed and reset, regardless of
                // whether the return-type steps ran.
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 単体コンテンツを削除する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        /// <param name="deleteType">削除種別(DeleteContent参照)</param>
        public static void DeleteSingleContent(string contentId, string grade, string deleteType)
        {
            // The result of DeleteContent is dropped, so callers cannot tell whether anything was
            // installed.
            DeleteContent(contentId, grade, deleteType);
        }

        /// <summary>
        /// 認証期限が切れたインストール済みコンテンツをすべて削除する
        /// </summary>
        public static void DeleteAllExpiredContent()
        {
            // Both arguments are passed as empty strings, and an empty result ends the method
            // without deleting anything.
            string json = new ContentCommonLogic().GetContentExpired("", "");
            if (String.IsNullOrEmpty(json))
            {
                return;
            }

            // Only rows with expired_flg "1" are deleted, each with the return type; a row with
            // nothing installed stops at DeleteContent's early false, so its settings are not
            // reset.
            foreach (Dictionary<string, string> row in CommonUtil.ConvertJson2EntityList<Dictionary<string, string>>(json).Where(r => r["expired_flg"] == "1"))
            {
                DeleteContent(row["content_id"], row["grade"], DELETE_TYPE_RETURN);
            }
        }

        #endregion

        #region オンライン・オフライン切替

        /// <summary>
        /// 起動パスをWeb起動パスに切り替える(オンラインに変更したとき)
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        public static void ChangeModeToOnline(string contentId, string grade)
        {
            // When the stored web startup path is empty, the current startup path is left as it is
            // rather than cleared.
            ContentSetting cs = CommonUtil.GetContentSetting(contentId, grade);
            if (!String.IsNullOrEmpty(cs.WebStartupPath))
            {
                ContentDetailLogic.UpdateOnlineStartupPath(contentId, grade, cs.WebStartupPath);
            }
        }

        /// <summary>
        /// 起動パスをインストール先の起動パスに切り替える(オフラインに変更したとき)
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        public static void ChangeModeToOffline(string contentId, string grade)
        {
            // Both checks below read the same row returned for the content and grade; if either
            // fails, nothing is written and the startup path stays unchanged.
            ContentSetting cs = CommonUtil.GetContentSetting(contentId, grade);
            // インストールされていなければオフラインでは起動できない
            if (cs.InstallFlg == (int)PF.Util.Common.InstallStatus.Installed && !String.IsNullOrEmpty(cs.ContentRootPath))
            {
                ContentDetailLogic.UpdateStartupPath(contentId, grade, cs.ContentRootPath);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// コンテンツID・学年の条件を付与する(複数学年一括インストールのコンテンツはディスクIDで絞り込む)
        /// </summary>
        /// <param name="query">SQL</param>
        /// <param name="paramList">パラメータリスト</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        private static void AppendTargetCondition(StringBuilder query, List<DbParameter> paramList, string contentId, string grade)
        {
            // content_id is always bound first; a null, empty or "0" grade returns here, so the
            // statement covers every grade of the content.
            query.AppendLine("WHERE content_id = ? ");
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            if (String.IsNullOrEmpty(grade) || grade == "0")
            {
                return;
            }
            // Example: grade "2" with MultiGradeInstallFlg 1 and DiscId "D1" adds AND disc_id = ?
            // bound to "D1", affecting every grade on that disc; with any other flag value only
            // grade 2 is matched.
            ContentSetting cs = ContentDetailLogic.GetMultiInstallFlgAndDiscId(contentId, grade);
            if (cs.MultiGradeInstallFlg == 1)
            {
                query.AppendLine("AND disc_id = ? ");
                paramList.Add(new SqlParameter() { ParameterName = "disc_id", DbType = DbType.String, Value = cs.DiscId });
            }
            else
            {
                query.AppendLine("AND grade = ? ");
                paramList.Add(new SqlParameter() { ParameterName = "grade", DbType = DbType.Int32, Value = grade });
            }
        }

        /// <summary>
        /// 読み込むファイルをダイアログで選択する
        /// </summary>
        /// <param name="filter">ダイアログのフィルタ</param>
        /// <returns>選択したファイルのパス(キャンセル時は空文字)</returns>
        private static string SelectImportFile(string filter)
        {
            // The dialog is disposed after use; CheckFileExists keeps the user from confirming a
            // file name that does not exist.
            using (OpenFileDialog of = new OpenFileDialog())
            {
                of.Multiselect = false;
                of.RestoreDirectory = true;
                of.CheckFileExists = true;
                of.Filter = filter;
                of.Title = "読み込むファイルを選択してください";

                // Any result other than OK, such as Cancel, gives an empty string, which the
                // public import methods report as 1.
                return of.ShowDialog() == DialogResult.OK ? of.FileName : string.Empty;
            }
        }

        /// <summary>
        /// 値をCSVの1行にする(すべての値をダブルクォートで囲む)
        /// </summary>
        /// <param name="values">値</param>
        /// <returns>CSVの1行</returns>
        private static string ToCsvLine(IEnumerable<string> values)
        {
            // Example: the values a"b and null give "a""b","" because every field is quoted and
            // inner quotes are doubled, which ParseCsv reverses.
            return String.Join(",", values.Select(v => "\"" + (v ?? "").Replace("\"", "\"\"") + "\""));
        }

        /// <summary>
        /// CSVを行・値に分解する(ダブルクォート内のカンマ・改行を含む)
        /// </summary>
        /// <param name="text">CSV文字列</param>
        /// <returns>行ごとの値のリスト</returns>
        private static List<List<string>> ParseCsv(string text)
        {
            // A character-by-character state machine: inQuote records whether the current field is
            // inside quotes, where commas, line feeds and carriage returns are kept as text.
            List<List<string>> lines = new List<List<string>>();
            List<string> line = new List<string>();
            StringBuilder value = new StringBuilder();
            bool inQuote = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuote)
                {
                    // Inside quotes a doubled quote yields one literal quote and skips the second
                    // character, while a single quote ends the quoted part; e.g. "a""b" parses to
                    // a"b.
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { value.Append('"'); i++; }
                    else if (c == '"') { inQuote = false; }
                    else { value.Append(c); }
                }
                else if (c == '"') { inQuote = true; }
                else if (c == ',') { line.Add(value.ToString()); value.Clear(); }
                else if (c == '\n')
                {
                    // A line feed outside quotes ends both the field and the line, and a fresh
                    // list starts the next line.
                    line.Add(value.ToString()); value.Clear();
                    lines.Add(line);
                    line = new List<string>();
                }
                else if (c != '\r') { value.Append(c); }
            }
            // A last line without a trailing newline is still kept; after a final newline both
            // value and line are empty, so no empty row is added.
            if (value.Length > 0 || line.Count > 0)
            {
                line.Add(value.ToString());
                lines.Add(line);
            }
            // Empty text returns an empty list, which ImportLearningHistory reports as 1.
            return lines;
        }

        /// <summary>
        /// 設定情報ファイルの内容
        /// </summary>
        private class SettingInfo
        {
            /// <summary>出力したひまわりポケットのバージョン</summary>
            public string Version { get; set; }
            /// <summary>共通設定(t_common_setting)</summary>
            public Dictionary<string, string> CommonSetting { get; set; }
            /// <summary>コンテンツごとの標準・教材設定(t_content_setting)</summary>
            public List<Dictionary<string, string>> ContentSetting { get; set; }
        }

        #endregion
    }
}
