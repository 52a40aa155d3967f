/*
 * Reads and updates teaching-content settings in the system database. Each method builds SQL text
 * with positional ? placeholders and passes it to DBUtil together with a list of parameters added
 * in placeholder order. Most queries read t_content_setting, m_content (joined on content_id) or
 * m_update_content and return DBUtil.ExecuteQuery's string unchanged. UpdateContentOpenFlg instead
 * turns the affected-row count from DBUtil.ExecuteNonQuery into a bool, and
 * CheckStandardMaterialParam converts its own query result into ContentSetting objects to validate
 * input. Every method brackets its work with logger.Start and logger.End and logs and rethrows any
 * exception, so callers see database failures as exceptions rather than as return values.
 */
using System;
using System.Data.Common;
using System.Text;
using log4net;
using System.Collections.Generic;
using PF.Model;
using System.Data.SqlClient;
using System.Data;


namespace PF.Util
{
    /// <summary>
    /// Holds only static methods plus one static logger that all of them share, so there is no
    /// per-instance state. Each query fetches its connection from CommonUtil.GetSystemDbConnection
    /// at the moment it is executed.
    /// </summary>
    class IndexLogic
    {
        //ロガー
        private static ILogger logger = LoggerPool.GetLogger();

        /// <summary>
        /// 教材コンテンツ情報取得
        /// </summary>
        /// <param name="content_id">教材コンテンツ情報抽出条件</param>
        /// <returns>教材コンテンツ情報</returns>
        #region 教材コンテンツ情報取得
        public static string GetAllContentInfo(string content_id)
        {
            try
            {
                logger.Start();

                // パラメータ格納
                string contentId = content_id;

                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" t1.content_id");
                sb.AppendLine(" ,t1.grade");
                sb.AppendLine(" ,t1.material_id");
                sb.AppendLine(" ,t1.standard_id");
                sb.AppendLine(" ,t1.authentication_flg");
                sb.AppendLine(" ,t1.install_flg");
                sb.AppendLine(" ,m1.grade_input_flg");
                sb.AppendLine(" ,m1.content_type");
                sb.AppendLine(" ,m1.content_image_path");
                sb.AppendLine(" ,m1.menu_display_type");
                // index_type is derived from rank with inclusive BETWEEN bounds. For example, rank
                // 100 or 199 gives 1, 550 gives 3, and 200 or 600 falls through to 0. This
                // expression never yields 2.
                sb.AppendLine(" ,CASE ");
                sb.AppendLine("    WHEN t1.rank BETWEEN 100 AND 199 THEN 1 ");
                sb.AppendLine("    WHEN t1.rank BETWEEN 500 AND 599 THEN 3 ");
                sb.AppendLine("    ELSE 0 ");
                sb.AppendLine("  END index_type ");
                sb.AppendLine(" ,t1.content_open_flg");
                sb.AppendLine(" ,t1.multi_grade_install_flg");
                sb.AppendLine(" ,t1.disc_id");
                sb.AppendLine(" ,t1.web_startup_path");
                sb.AppendLine(" FROM");
                sb.AppendLine(" t_content_setting t1");
                sb.AppendLine(" INNER JOIN");
                sb.AppendLine(" m_content m1");
                sb.AppendLine(" ON");
                sb.AppendLine(" m1.content_id = t1.content_id");

                List<DbParameter> pList = null;
                // The WHERE clause and its parameter are added together, so the unfiltered query
                // hands DBUtil a null parameter list rather than an empty one.
                if (contentId != "")
                {
                    sb.AppendLine(" WHERE");
                    sb.AppendLine(" t1.content_id = ?");

                    pList = new List<DbParameter>();
                    DbParameter pContent_id = new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = DbType.String,
                        Value = contentId
                    };
                    pList.Add(pContent_id);
                }
                // ORDER BY must come after the optional WHERE for the SQL to be valid. Rows are
                // sorted by rank even though rank itself is not selected, only the index_type
                // derived from it.
                sb.AppendLine(" ORDER BY");
                sb.AppendLine(" rank");

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Logs the exception and throws it again, so a failed query never becomes a return
                // value. The finally block still records End.
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        /// <summary>
        /// 教材コンテンツ情報取得（discID用）
        /// </summary>
        /// <param name="disc_id">教材コンテンツ情報抽出条件</param>
        /// <returns>教材コンテンツ情報（discID用）</returns>
        #region 教材コンテンツ情報取得（discID用）
        public static string GetContentInfoForDiscId(string disc_id)
        {
            try
            {
                logger.Start();

                // パラメータ格納
                string discID = disc_id;

                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" t1.web_startup_path");
                sb.AppendLine(" FROM");
                sb.AppendLine(" t_content_setting t1");
                sb.AppendLine(" WHERE");
                sb.AppendLine(" t1.disc_id = ?");

                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pDisc_id = new SqlParameter()
                {
                    ParameterName = "disc_id",
                    DbType = DbType.String,
                    Value = discID
                };
                pList.Add(pDisc_id);

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);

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
        #endregion

        /// <summary>
        /// 教材コンテンツインストール状況取得
        /// </summary>
        /// <param name="content_id">教材情報取得条件（content_id）</param>
        /// <param name="grade">教材情報取得条件（grade）</param>
        /// <returns>教材インストール状況</returns>
        #region 教材コンテンツインストール状況取得
        public static string GetContentInstallationSituation(string content_id, string grade)
        {
            try
            {
                logger.Start();

                // パラメータ格納
                string contentId = content_id;
                string gradeS = grade;

                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" t1.install_flg");
                sb.AppendLine(" ,t1.startup_path");
                sb.AppendLine(" ,t1.web_startup_path");
                sb.AppendLine(" ,m1.rom_image_path");
                sb.AppendLine(" ,m1.menu_display_type");
                sb.AppendLine(" FROM");
                sb.AppendLine(" t_content_setting t1");
                sb.AppendLine(" INNER JOIN");
                sb.AppendLine(" m_content m1");
                sb.AppendLine(" ON");
                sb.AppendLine(" m1.content_id = t1.content_id");
                sb.AppendLine(" WHERE");
                sb.AppendLine(" t1.content_id = ?");

                // content_id is added first because its placeholder comes before the optional
                // grade placeholder, and the list must follow placeholder order.
                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pContent_id = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pContent_id);

                // Grade "0" means any grade: only content_id is filtered and the rows for every
                // grade come back. Any other value appends AND t1.grade = ?. For example, ("X",
                // "3") binds X and then 3.
                if (gradeS != "0")
                {
                    sb.AppendLine(" AND");
                    sb.AppendLine(" t1.grade = ? ");

                    DbParameter pGrade = new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = DbType.Int32,
                        Value = gradeS
                    };
                    pList.Add(pGrade);
                }

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);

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
        #endregion

        /// <summary>
        /// 更新案内
        /// </summary>
        /// <returns>案内状況</returns>
        public static string GetUpdateContent()
        {
            try
            {
                logger.Start();

                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" content_id ,");
                sb.AppendLine(" grade ");
                sb.AppendLine("FROM");
                sb.AppendLine(" m_update_content ");
                sb.AppendLine("WHERE ");
                // notify_date is compared as text, so stored values need the same fixed-width
                // yyyyMMdd form as notifyDate. In that form an earlier day's string sorts before
                // today's, so earlier notices are returned along with today's.
                sb.AppendLine(" notify_date <= ? ");
                sb.AppendLine("AND ");
                sb.AppendLine(" update_flg = ? ");

                // The yyyyMMdd pattern gives an eight-character date string, which is the shape
                // the text comparison above depends on.
                string notifyDate = CommonUtil.GetSysDateString("yyyyMMdd");

                List<DbParameter> pList = new List<DbParameter>();
              
                //ここから当日分のデータを取得
                DbParameter pnotify_date = new SqlParameter()
                {
                    ParameterName = "notify_date",
                    DbType = DbType.String,
                    Value = notifyDate
                };
                pList.Add(pnotify_date);

                DbParameter pUpdate_flg = new SqlParameter()
                {
                    ParameterName = "update_flg",
                    DbType = DbType.Int32,
                    Value = 0
                };
                pList.Add(pUpdate_flg);

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);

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
        /// 教材コンテンツ情報の更新を行う
        /// </summary>
        /// <returns>更新結果true:成功/false:失敗</returns>
        #region 教材コンテンツ情報の更新を行う
        public static bool UpdateContentOpenFlg(string getContentId)
        {
            try
            {
                logger.Start();

                // パラメータ格納
                string contentId = getContentId;

                // DB取得
                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("UPDATE ");
                sb.AppendLine(" t_content_setting ");
                sb.AppendLine("SET");
                sb.AppendLine(" content_open_flg = ? ");
                sb.AppendLine("WHERE ");
                sb.AppendLine(" content_id = ? ");
                sb.AppendLine("AND");
                sb.AppendLine(" install_flg = ? ");

                // Parameters follow the placeholder order of the SET clause and then the WHERE
                // clause: the open flag, then content_id, then the install flag.
                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pContentOpenFlg = new SqlParameter()
                {
                    ParameterName = "content_open_flg",
                    DbType = DbType.Int32,
                    Value = 1
                };
                pList.Add(pContentOpenFlg);

                DbParameter pContentId = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pContentId);

                DbParameter pInstallFlag = new SqlParameter()
                {
                    ParameterName = "install_flg",
                    DbType = DbType.Int32,
                    Value = (int)Common.InstallStatus.Installed
                };
                pList.Add(pInstallFlag);

                // Zero affected rows returns false, which covers both an unknown content_id and a
                // content with no installed row. Several updated rows still return true. A
                // database error is rethrown rather than reported as false.
                if (DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList) == 0)
                {
                    return false;
                }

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
        #endregion

        /// <summary>
        /// 教材コンテンツ情報の取得を行う
        /// </summary>
        /// <returns>取得結果</returns>
        #region 教材コンテンツ情報の取得を行う
        public static string GetGradeInputFlg(string contentId)
        {
            try
            {
                logger.Start();

                // DB取得
                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" grade_input_flg ");
                sb.AppendLine("FROM");
                sb.AppendLine(" m_content ");
                sb.AppendLine("WHERE ");
                sb.AppendLine(" content_id = ? ");

                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pContentId = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pContentId);


                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);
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
        #endregion

        /// <summary>
        /// 教材コンテンツ情報の取得を行う
        /// </summary>
        /// <returns>取得結果</returns>
        #region 教材コンテンツ情報の取得を行う
        public static string GetContentIdInstallFlg(string contentId)
        {
            try
            {
                logger.Start();

                // DB取得
                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" install_flg ");
                sb.AppendLine("FROM");
                sb.AppendLine(" t_content_setting ");
                sb.AppendLine("WHERE ");
                sb.AppendLine(" content_id = ? ");
                sb.AppendLine("AND ");
                sb.AppendLine(" install_flg = ?");

                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pContentId = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pContentId);

                // Binds NotInstalled, the opposite of the Installed status used by
                // UpdateContentOpenFlg and CheckInstalledContentCount.
                DbParameter pInstallFlg = new SqlParameter()
                {
                    ParameterName = "install_flg",
                    DbType = DbType.Int32,
                    Value = (int)Common.InstallStatus.NotInstalled
                };
                pList.Add(pInstallFlg);


                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);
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
        #endregion

        /// <summary>
        /// コンテンツタイプ取得
        /// </summary>
        /// <returns>取得結果</returns>
        #region コンテンツタイプ取得
        public static string GetContentType(string contentId)
        {
            try
            {
                logger.Start();

                // DB取得
                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" content_type ");
                sb.AppendLine("FROM");
                sb.AppendLine(" m_content ");
                sb.AppendLine("WHERE ");
                sb.AppendLine(" content_id = ? ");

                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pContentId = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pContentId);

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);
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
        #endregion

        /// <summary>
        /// 標準・教材設定パラメータチェック
        /// </summary>
        /// <returns>チェック結果</returns>
        #region 標準・教材設定パラメータチェック
        public static bool CheckStandardMaterialParam(string contentId, ContentSetting cs)
        {
            try
            {
                logger.Start();

                // パラメータ格納
                string StandardId = cs.StandardId;
                string MaterialId = cs.MaterialId;


                // DB取得
                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ");
                sb.AppendLine(" material_setting_flg, ");
                sb.AppendLine(" standard_setting_flg ");
                sb.AppendLine("FROM");
                sb.AppendLine(" m_content ");
                sb.AppendLine("WHERE ");
                sb.AppendLine(" content_id = ? ");

                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pContentId = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pContentId);

                string result = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);

                // The query string is converted into ContentSetting objects only so the two
                // setting flags can be read. Only the first element is used. An empty result makes
                // resultList[0] throw, which leaves through the catch as an exception, not as
                // false.
                List<ContentSetting> resultList = CommonUtil.ConvertJson2Entity<List<ContentSetting>>(result);

                //設定不要
                if (resultList[0].StandardSettingFlg == "0" && resultList[0].MaterialSettingFlg == "0")
                {
                    return true;
                }

                // Flags are compared as strings, and an id counts as missing when it is null or
                // empty. For example, StandardSettingFlg "1", MaterialSettingFlg "0" and an empty
                // StandardId give false. With StandardId "S1", both checks pass and the method
                // returns true.
                if (resultList[0].StandardSettingFlg == "1" && String.IsNullOrEmpty(StandardId))
                {
                    return false;
                }
                if (resultList[0].MaterialSettingFlg == "1" && String.IsNullOrEmpty(MaterialId))
                {
                    return false;
                }
                // Reached when every flag set to "1" has its matching id supplied. Flag values
                // other than "0" and "1" impose no requirement and also end up here.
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
        #endregion


        /// <summary>
        /// インストール済み学年取得
        /// </summary>
        /// <returns>取得結果</returns>
        #region インストール済み学年取得
        public static string CheckInstalledContentCount(string contentId)
        {
            try
            {
                logger.Start();

                // DB取得
                DbConnection db = CommonUtil.GetSystemDbConnection();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT");
                sb.AppendLine(" grade ");
                sb.AppendLine("FROM ");
                sb.AppendLine(" t_content_setting ");
                sb.AppendLine("WHERE");
                sb.AppendLine(" content_id = ? ");
                sb.AppendLine("AND");
                sb.AppendLine(" install_flg = ? ");

                List<DbParameter> pList = new List<DbParameter>();

                DbParameter pcontentId = new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                };
                pList.Add(pcontentId);

                DbParameter pInstallFlg = new SqlParameter()
                {
                    ParameterName = "install_flg",
                    DbType = DbType.Int32,
                    Value = (int)Common.InstallStatus.Installed
                };
                // Only rows with install status Installed are counted as installed grades. Rows in
                // any other state for the same content are excluded.
                pList.Add(pInstallFlg);

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sb.ToString(), pList);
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
        #endregion
    }
}
