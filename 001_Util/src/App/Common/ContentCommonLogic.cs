/*
 * Wraps the database queries and file steps the app uses for content settings, authentication
 * codes, trial periods, version records and installer hand-off files. Most methods build SQL with
 * ? placeholders in a StringBuilder and add parameters in the same order as those placeholders.
 * They run the SQL through DBUtil on the system connection from CommonUtil and get JSON text back,
 * which callers turn into entities or dictionaries with the CommonUtil helpers. Version rows go to
 * a local version database that is opened and closed within each call. CheckUpdateDBFile reads
 * work files in the user's tmp folder to apply update.sql statements and then registers version
 * rows for content that has no install date yet. Several methods read the startup mode and skip
 * database work in PC mode, and the logged methods pair logger.Start inside try with logger.End in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PF.Util;
using System.Linq;
using System.Data.Common;
using System.Data.SqlClient;
using PF.Model;
using System.Globalization;
using System.Net.NetworkInformation;

namespace PF.Logic
{
    /// <summary>
    /// アプリ共通処理
    /// </summary>
    internal class ContentCommonLogic
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static ILogger logger = LoggerPool.GetLogger();

        /// <summary>
        /// バイトからメガバイトへの変換値
        /// </summary>
        private const double CONVERT_BYTE2MEGA = 1048576d;

        /// <summary>
        /// 認証
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public Boolean Authentication(String url)
        {

            // Writes one access log row for the current user. Grade, class and number come from
            // the shared CommonInfo, and the visited url comes from the caller. The insert's
            // result is not inspected: the method returns true once ExecuteNonQuery returns.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            CommonInfo info = PF.Util.CommonUtil.GetCommonInfo();

            /*
             * [認証記録テーブル登録処理]
             */
            StringBuilder query = new StringBuilder();

            // Seven columns match seven ? placeholders, and the parameters below are added in this
            // same column order; reordering one side without the other would put values in the
            // wrong columns.
            query.AppendLine("INSERT INTO t_access_log (");
            query.AppendLine("\tgrade");
            query.AppendLine("\t,class");
            query.AppendLine("\t,number");
            query.AppendLine("\t,url");
            query.AppendLine("\t,del_flg");
            query.AppendLine("\t,create_datetime");
            query.AppendLine("\t,update_datetime");
            query.AppendLine(") VALUES (?, ?, ?, ?, ?, ?, ?)");

            // The timestamp is taken once and used for both create_datetime and update_datetime,
            // so the two columns are identical on the new row.
            string systemDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");
            List<DbParameter> paramList = new List<DbParameter>();
            // Grade, class and number are all bound as text, whatever their type in CommonInfo.
            paramList.Add(new SqlParameter()
            {
                ParameterName = "grade",
                DbType = DbType.String,
                Value = info.Grade
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "class",
                DbType = DbType.String,
                Value = info.Clazz
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "number",
                DbType = DbType.String,
                Value = info.Number
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "url",
                DbType = DbType.String,
                Value = url
            });
            // del_flg starts at 0, so the new row is not marked deleted.
            paramList.Add(new SqlParameter()
            {
                ParameterName = "del_flg",
                DbType = DbType.Byte,
                Value = 0
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "create_datetime",
                DbType = DbType.String,
                Value = systemDate
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "update_datetime",
                DbType = DbType.String,
                Value = systemDate
            });
            DBUtil.ExecuteNonQuery(dbSystemConnection, query.ToString(), paramList);
            // True comes back unconditionally after the insert call returns.
            return true;
        }

        #region gerneral

        /// <summary>
        /// コンテンツ設定
        /// </summary>
        /// <param name="openContentId"></param>
        /// <param name="openGrade"></param>
        /// <returns></returns>
        public string GetContentInfo(List<ContentSetting> contentSettingStatus, String openContentId, String openGrade)
        {
            // In PC startup mode the settings come from the list the caller passes in, and the
            // database is not read. On that path openContentId plays no part; only openGrade
            // selects the entry.
            if ((int)CommonConst.PF_Mode.PF_MODE_PC == CommonUtil.GetStartupMode())
            {
                return GetContentSettingFromMemory(contentSettingStatus, openGrade);
            }

            // Joins the content, standard and material masters so each setting row carries
            // readable names. Because these are inner joins, a setting with no matching row in any
            // one of the three masters is left out of the result.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine("    t.content_id");
            query.AppendLine("   ,m1.content_name");
            query.AppendLine("   ,t.material_id");
            query.AppendLine("   ,m3.material_name");
            query.AppendLine("   ,t.grade");
            query.AppendLine("   ,t.standard_id");
            query.AppendLine("   ,m2.standard_name");
            query.AppendLine(" FROM t_content_setting t");
            query.AppendLine(" INNER JOIN m_content m1");
            query.AppendLine(" ON t.content_id = m1.content_id");
            query.AppendLine(" INNER JOIN m_standard m2");
            query.AppendLine(" ON t.standard_id = m2.standard_id");

            // A material is identified by content id and material id together, so both columns
            // take part in this join.
            query.AppendLine(" INNER JOIN m_material m3");
            query.AppendLine(" ON  t.content_id = m3.content_id");
            query.AppendLine(" and t.material_id = m3.material_id");

            query.AppendLine("WHERE ");
            // The always-true 1 = 1 lets every later condition start with AND, whether or not an
            // earlier optional one was added.
            query.AppendLine("    1 = 1 ");
            query.AppendLine("AND t.content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = openContentId
            });
            // An empty grade or "0" means all grades: no grade condition is added and every grade
            // row of the content comes back. Any other value, for example "3", appends AND t.grade
            // = ? and binds it as a byte.
            if (!string.IsNullOrEmpty(openGrade) && openGrade != "0")
            {
                query.AppendLine("AND t.grade = ? ");

                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = DbType.Byte,
                    Value = openGrade
                });
            }

            // The result is the JSON text from DBUtil.ExecuteQuery, in the same shape the
            // in-memory path builds.
            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// コンテンツ設定情報取得
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="openContentId"></param>
        /// <param name="openGrade"></param>
        /// <returns></returns>
        public string GetContentInfoByContentId(String contentId, String grade, String openContentId, String openGrade)
        {
            // Reads every column of the matching setting rows. Each key is chosen between the
            // explicit arguments and the open* fallbacks.
            try
            {
                logger.Start();

                DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();

                /*
                 * [t_content_settingテーブル SELECT処理]
                 */
                StringBuilder query = new StringBuilder();

                query.AppendLine("SELECT ");
                query.AppendLine("    * ");
                query.AppendLine(" FROM t_content_setting t");
                query.AppendLine("WHERE ");
                query.AppendLine("    1 = 1 ");
                query.AppendLine("AND t.content_id = ? ");
                List<DbParameter> paramList = new List<DbParameter>();
                // A non-empty contentId wins; otherwise openContentId is bound. Either way the
                // single content_id placeholder receives a value.
                if (!String.IsNullOrEmpty(contentId))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = DbType.String,
                        Value = contentId
                    });
                }
                else
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = DbType.String,
                        Value = openContentId
                    });
                }
                // A non-empty grade decides on its own, even when it is "0": "0" means all grades,
                // and openGrade is then ignored. Only a null or empty grade falls back to
                // openGrade, which filters unless it is empty or "0". For example, grade "" with
                // openGrade "5" filters grade 5, while grade "0" with openGrade "5" returns every
                // grade.
                if (!String.IsNullOrEmpty(grade))
                {
                    if ("0" != grade)
                    {
                        query.AppendLine("AND t.grade = ? ");
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "grade",
                            DbType = DbType.Byte,
                            Value = grade
                        });
                    }
                }
                else if (!String.IsNullOrEmpty(openGrade) && openGrade != "0")
                {
                    query.AppendLine("AND t.grade = ? ");
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = DbType.Byte,
                        Value = openGrade
                    });
                }

                return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);

            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                // The exception is logged and then thrown again so the caller still sees the
                // failure; logger.End still runs in finally.
                throw Ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// アプリ共通処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string GetContentSplashPath(String contentId, String grade)
        {
            // Looks up the content's root folder in t_content_setting and appends the fixed
            // relative path of the splash image.
            string tmpcontentId = contentId;
            string tmpgrade = grade;
            //コンテンツフルパスの取得

            //Tempファイルの場所
            string path;

            //【A.テーブルチェック】
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT");
            query.AppendLine(" content_root_path ");
            query.AppendLine("FROM");
            query.AppendLine(" t_content_setting ");
            query.AppendLine("WHERE");
            query.AppendLine(" content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = tmpcontentId
            });
            // Only a null grade skips the filter. Unlike the other lookups here, an empty string
            // or "0" is still bound as a grade value, as Int32.
            if (tmpgrade != null)
            {
                query.AppendLine("AND ");
                query.AppendLine(" grade = ?");

                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = DbType.Int32,
                    Value = tmpgrade
                });
            }

            string tmpcontentSettingInfo = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);

            // The JSON becomes ContentSetting entities and only the first row is used. When
            // several grades match, that row's root path decides; the code expects at least one
            // row to index.
            List<ContentSetting> tmpcontentSettingJson = CommonUtil.ConvertJson2EntityList<ContentSetting>(tmpcontentSettingInfo);
            // Path.Combine appends Contents\img\splash.png to the root, so a root of C:\root gives
            // C:\root\Contents\img\splash.png.
            path = Path.Combine(tmpcontentSettingJson[0].ContentRootPath, @"Contents\img\splash.png");

            return path;
        }

        /// <summary>
        /// 教科書読取りバージョン情報取得（共通）
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string CheckContentAuthFlg(String contentId, String grade, String confirmType, String xmlGrade)
        {
            // Returns the content id or an empty string for a rom check, or the JSON of
            // authenticated setting rows for any other confirmType.
            string tmpcontentId = contentId;
            string tmpgrade = grade;

            // A rom check never touches the database. It compares the grade read from the disc's
            // XML with the requested grade.
            if (confirmType == "rom")
            {
                bool isErrMatch = false;
                // A missing XML grade means no match, so the result is empty.
                if (String.IsNullOrEmpty(xmlGrade))
                {
                    return "";
                }
                else if (xmlGrade == tmpgrade || (Convert.ToInt32(xmlGrade) == 0))
                {
                    return tmpcontentId;
                }
                else
                {
                    // For the two content ids listed, a disc marked grade 3 also serves grade 4,
                    // and one marked 5 also serves 6. So xmlGrade "3" with grade "4" returns the
                    // id, while xmlGrade "4" with grade "3" returns empty.
                    if (tmpcontentId == "dikyho" || tmpcontentId == "digihor2")
                    {
                        if (xmlGrade == "3" && tmpgrade == "4") { isErrMatch = true; }
                        else if (xmlGrade == "5" && tmpgrade == "6") { isErrMatch = true; }
                    }

                    if (isErrMatch)
                    {
                        return tmpcontentId;
                    }
                }
                // Every other mismatch returns an empty string.
                return "";
            }

            /* [コンテンツ認証状態チェック] */

            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            // Outside the rom check, a row must match the content, the grade and
            // authentication_flg = 1. IsAuthSkipPeriod and IsPelbeniaSensei in this class treat
            // empty result text as meaning no rows.
            query.AppendLine("SELECT");
            query.AppendLine(" content_id ");
            query.AppendLine("FROM");
            query.AppendLine(" t_content_setting ");
            query.AppendLine("WHERE");
            query.AppendLine(" content_id = ? ");
            query.AppendLine("AND");
            query.AppendLine(" grade = ?");
            query.AppendLine("AND");
            query.AppendLine(" authentication_flg = ?");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = tmpcontentId
            });
            // The grade is bound as Int32, while the content id stays text.
            paramList.Add(new SqlParameter()
            {
                ParameterName = "grade",
                DbType = DbType.Int32,
                Value = tmpgrade
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "authentication_flg",
                DbType = DbType.Int32,
                Value = 1
            });

            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// コンテンツ設定を別アカウントから取得
        /// </summary>
        /// <param name="contentSettingStatus"></param>
        /// <param name="openGrade"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string GetContentSettingFromMemory(List<ContentSetting> contentSettingStatus, string openGrade, String grade = null)
        {
            // grade replaces openGrade only when it is non-empty; otherwise openGrade decides.
            if (String.IsNullOrEmpty(grade))
            {
                grade = openGrade;
            }

            // The count is read once, before the loop.
            int Count = contentSettingStatus.Count;
            string res = "";

            for (int i = 0; i < Count; i++)
            {
                // grade is converted on every entry. A null grade converts to 0, and a non-numeric
                // one throws. When several entries share the grade, each match overwrites res, so
                // the last one wins.
                if (Convert.ToInt32(grade) == contentSettingStatus[i].Grade)
                {
                    res = CommonUtil.ConvertEntity2Json<ContentSetting>(contentSettingStatus[i]);
                }
            }

            // The single entity is wrapped in brackets so the text looks like the JSON array the
            // database path returns. No match gives "[]".
            res = "[" + res + "]";
            logger.Info("res:" + res);
            return res;
        }

        /// <summary>
        /// コンテンツ期限チェック取得
        /// </summary>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public string CheckContentPeriod(String authCode)
        {
            // Counts authentication codes whose validity window contains today.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT");
            // count(*) together with period_to produces one aggregate row. cnt is 0 when the code
            // is unknown or today is outside its window.
            query.AppendLine(" count(*) cnt");
            query.AppendLine(" ,period_to ");
            query.AppendLine("FROM");
            query.AppendLine(" m_authentication_code ");
            query.AppendLine("WHERE");
            query.AppendLine(" authentication_code = ? ");
            query.AppendLine("AND");
            query.AppendLine(" period_from <= ? ");
            query.AppendLine("AND ");
            query.AppendLine(" period_to >= ?");


            // Dates are compared as eight-digit yyyyMMdd text, which sorts the same way as the
            // dates themselves. The test period_from <= today <= period_to therefore holds as long
            // as the stored columns use the same form.
            string date = CommonUtil.GetSysDateString("yyyyMMdd");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "authentication_code",
                DbType = DbType.String,
                Value = authCode
            });
            // The same date fills both the lower-bound and the upper-bound placeholders.
            paramList.Add(new SqlParameter()
            {
                ParameterName = "period_from",
                DbType = DbType.String,
                Value = date
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "period_to",
                DbType = DbType.String,
                Value = date
            });

            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// 認証コードがデモ用のコードか判定する
        /// </summary>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public bool IsDemoCodeContent(String authCode)
        {
            // Reads the authentication type linked to the code in m_rel_content_authcode.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT");
            query.AppendLine(" authentication_type ");
            query.AppendLine("FROM");
            query.AppendLine(" m_rel_content_authcode ");
            query.AppendLine("WHERE");
            query.AppendLine(" authentication_code = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "authentication_code",
                DbType = DbType.String,
                Value = authCode
            });

            // The JSON is read into a string dictionary. The indexer below needs an
            // authentication_type key to be present in it.
            Dictionary<string, string> result = CommonUtil.ConvertJson2Dic(
                DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList));

            // Both demo types, with and without forced close, count as demo. They are compared as
            // the text of the enum's integer values, because the dictionary holds strings.
            if (result["authentication_type"] == ((int)AuthenticationType.DemoForceClose).ToString()
                || result["authentication_type"] == ((int)AuthenticationType.DemoNonForceClose).ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// コンテンツの分割インストール種別を取得する
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public string GetSplitInstallType(String contentId)
        {
            // Reads the split install type of one content from the content master.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT");
            query.AppendLine(" split_install_type");
            query.AppendLine("FROM");
            query.AppendLine(" m_content ");
            query.AppendLine("WHERE");
            query.AppendLine(" content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            Dictionary<string, string> result = CommonUtil.ConvertJson2Dic(
                DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList));

            // The value comes back as stored text; callers interpret it.
            return result["split_install_type"];
        }

        /// <summary>
        /// 認証スキップ期限チェック
        /// </summary>
        public Boolean IsAuthSkipPeriod(string contentId)
        {
            // 現在日
            string systemDate = CommonUtil.GetSysDateString("yyyyMMdd");

            // Looks for a trial row that is not deleted and whose auth-skip window includes today.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            List<DbParameter> param = new List<DbParameter>();

            query.AppendLine("SELECT ");
            query.AppendLine("\tcontent_id");
            query.AppendLine(" FROM ");
            query.AppendLine("    t_trial ");
            query.AppendLine(" WHERE ");
            query.AppendLine("     content_id = ?");
            query.AppendLine(" AND");
            query.AppendLine(" auth_skip_period_from <= ? ");
            query.AppendLine(" AND ");
            query.AppendLine(" auth_skip_period_to >= ?");
            query.AppendLine(" AND ");
            query.AppendLine(" del_flg == ?");

            param.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            // Today fills both bounds, so the row must satisfy from <= today and to >= today.
            param.Add(new SqlParameter()
            {
                ParameterName = "auth_skip_period_from",
                DbType = DbType.String,
                Value = systemDate
            });

            param.Add(new SqlParameter()
            {
                ParameterName = "auth_skip_period_to",
                DbType = DbType.String,
                Value = systemDate
            });

            // del_flg must equal 0, so logically deleted trial rows never count.
            param.Add(new SqlParameter()
            {
                ParameterName = "del_flg",
                DbType = DbType.Byte,
                Value = 0
            });

            string info = DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), param);

            // Any non-empty result text counts as an active skip period; the returned rows are not
            // inspected further.
            return !String.IsNullOrEmpty(info);
        }

        /// <summary>
        /// コンテンツマスタ情報取得
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public string GetContentMst(string contentId)
        {
            // Returns every master column of the content as JSON text.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            List<DbParameter> param = new List<DbParameter>();


            query.AppendLine("SELECT ");
            query.AppendLine("\t* ");
            query.AppendLine(" FROM ");
            query.AppendLine("    m_content ");
            query.AppendLine(" WHERE ");
            query.AppendLine("     content_id = ?");

            param.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), param);
        }


        /// <summary>
        /// Uses today's yyyyMMdd date; the two-argument overload does the work.
        /// </summary>
        public string GetTrial(string contentId)
        {
            string systemDate = CommonUtil.GetSysDateString("yyyyMMdd");
            return GetTrial(contentId, systemDate);
        }

        /// <summary>
        /// お試し情報取得処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public string GetTrial(string contentId, string date)
        {
            // Uses the same window and del_flg conditions as IsAuthSkipPeriod, but returns all
            // columns for a date the caller chooses. IsTrialExpired passes the install date, so it
            // finds the trial row that was valid at installation even after that window has
            // closed.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            List<DbParameter> param = new List<DbParameter>();

            query.AppendLine(" SELECT ");
            query.AppendLine("  * ");
            query.AppendLine(" FROM ");
            query.AppendLine("  t_trial ");
            query.AppendLine(" WHERE ");
            query.AppendLine("  content_id = ?");
            query.AppendLine(" AND ");
            query.AppendLine("  auth_skip_period_from <= ? ");
            query.AppendLine(" AND ");
            query.AppendLine("  auth_skip_period_to >= ? ");
            query.AppendLine(" AND ");
            query.AppendLine("  del_flg == ?");

            param.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });
            param.Add(new SqlParameter()
            {
                ParameterName = "auth_skip_period_from",
                DbType = DbType.String,
                Value = date
            });

            param.Add(new SqlParameter()
            {
                ParameterName = "auth_skip_period_to",
                DbType = DbType.String,
                Value = date
            });

            param.Add(new SqlParameter()
            {
                ParameterName = "del_flg",
                DbType = DbType.Byte,
                Value = 0
            });

            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), param);
        }


        /// <summary>
        /// コンテンツ設定テーブルの素材IDをNULLにする
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public void ClearMaterialId(string contentId, string grade)
        {
            try
            {
                // Clears material_id for one content and grade.
                logger.Start();

                DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
                StringBuilder query = new StringBuilder();
                query.AppendLine(" UPDATE ");
                query.AppendLine("     t_content_setting ");
                query.AppendLine(" SET ");
                query.AppendLine("     material_id  = ? ");
                query.AppendLine(" WHERE ");
                query.AppendLine("     content_id = ? ");
                query.AppendLine(" AND grade = ? ");

                List<DbParameter> paramlist = new List<DbParameter>();
                // material_id receives the parameter's null value.
                paramlist.Add(new SqlParameter()
                {
                    ParameterName = "material_id",
                    DbType = DbType.String,
                    Value = null
                });
                paramlist.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = DbType.String,
                    Value = contentId
                });
                // The grade is matched exactly; unlike the read methods, "0" is not treated as all
                // grades here.
                paramlist.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = DbType.String,
                    Value = grade
                });

                DBUtil.ExecuteNonQuery(dbSystemConnection, query.ToString(), paramlist);
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 通知関連バージョン情報更新処理
        /// </summary>
        /// <param name="version"></param>
        /// <param name="columnName"></param>
        public void UpdateNotificationVersion(string version, string columnName)
        {
            // columnName is pasted into the SQL text, so it must pass IsSafeColumnName first. An
            // invalid name makes the method return without updating anything.
            if (!IsSafeColumnName(columnName))
            {
                return;
            }

            string setVersion = version;

            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            // There is no WHERE clause, so the column is set on every row of t_common_setting.
            query.AppendLine(" UPDATE ");
            query.AppendLine(" t_common_setting ");
            query.AppendLine(" SET ");
            query.AppendLine(" " + columnName + "  = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = columnName,
                DbType = DbType.String,
                Value = setVersion
            });

            DBUtil.ExecuteNonQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// 通知DBバージョン情報を取得する
        /// </summary>
        /// <returns></returns>
        public string GetNotificationDBVersion(string columnName)
        {
            // Applies the same name check as UpdateNotificationVersion; an invalid name returns an
            // empty string without running a query.
            if (!IsSafeColumnName(columnName))
            {
                return string.Empty;
            }

            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine(" " + columnName + " ");
            query.AppendLine(" FROM t_common_setting");

            // null is passed as the parameter list because this query has no placeholders.
            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), null);
        }

        /// <summary>
        /// 通知DBバージョン情報取得元ファイルパスを取得し、皆と先生データセンタより取得してDLする
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetNotificationVersionFilePath(string path)
        {
            // ネットワークつながってないならば、空文字
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                // Without any network the download is not attempted and the caller gets an empty
                // string.
                return string.Empty;
            }

            // 皆と先生データセンタから取得する
            string fileName = System.IO.Path.GetFileName(path);
            // The file keeps its original name and goes into tmp2 under the default user's app
            // data folder. For example, a source path ending in version.xml gives
            // ...\tmp2\version.xml.
            string dfilePath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2", fileName);
            // Any earlier copy is removed first, so a leftover file from an earlier run is not
            // left at the path this method returns.
            CommonUtil.DeleteFile(dfilePath);
            ContentsManager downloader = new ContentsManager();

            // 画像のダウンロードに失敗した場合は、空文字が返ってくる
            if (!downloader.DownloadFile(path, dfilePath, false))
            {
                return string.Empty;
            }

            // On success the caller gets the local file path, not the file contents.
            return dfilePath;
        }

        /// <summary>
        /// 認証タイプ「スペシャルコード」かどうかチェックする
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string CheckAuthenticationType(string contentId, string grade)
        {

            // Lists the authentication codes of a content, leaving out the forced-close type.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            List<DbParameter> paramList = new List<DbParameter>();

            query.AppendLine("SELECT ");
            // A null authentication_type is read as 1, both in the output column and in the filter
            // below.
            query.AppendLine("\tIFNULL(authentication_type, 1) as authentication_type");
            query.AppendLine("   ,authentication_code");
            query.AppendLine("   ,grade");
            query.AppendLine(" FROM ");
            query.AppendLine("    m_rel_content_authcode");
            query.AppendLine(" WHERE ");
            query.AppendLine("     content_id = ?");
            query.AppendLine(" AND IFNULL(authentication_type, 1) <> ?");

            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            // 条件に全学年用スペシャルコードを含めないため、強制閉じる認証コードを指定して検索
            paramList.Add(new SqlParameter()
            {
                ParameterName = "authentication_type",
                DbType = DbType.String,
                Value = (int)AuthenticationType.ForceClose
            });
            // As in the other lookups, an empty grade or "0" means every grade of the content.
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                query.AppendLine(" AND grade = ?");
                paramList.Add(new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = DbType.String,
                        Value = grade
                    });
            }

            return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// バージョン情報を取得する
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public List<VersionInfo> GetVersionInfoFromDB(DbConnection conn)
        {
            // Reads the version rows for the current school year (nendo from CommonInfo) through a
            // connection the caller opened; the caller owns conn and closes it.
            CommonInfo info = CommonUtil.GetCommonInfo();
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT * ");
            query.AppendLine("  FROM t_version ");
            query.AppendLine("  WHERE nendo = ? ");
            query.AppendLine("ORDER BY id ");

            List<DbParameter> paramList = new List<DbParameter>();
            // Nendo is held as text in CommonInfo, and int.Parse throws if it is empty or not
            // numeric.
            paramList.Add(new SqlParameter()
            {
                ParameterName = "nendo",
                DbType = DbType.Int32,
                Value = int.Parse(info.Nendo)
            });
            string data = DBUtil.ExecuteQuery(conn, query.ToString(), paramList);

            // An empty result gives an empty list, without trying to parse empty JSON.
            if (String.IsNullOrEmpty(data))
            {
                return new List<VersionInfo>();
            }
            return CommonUtil.ConvertJson2EntityList<VersionInfo>(data);
        }

        /// <summary>
        /// 指定したコンテンツの前回版数情報をクリアする
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public int ClearPrevUpdateVersionInfo(DbConnection conn, string contentId, string grade)
        {
            // Clears prev_update_version for a content on the caller's connection and returns what
            // ExecuteNonQuery reports.
            StringBuilder query = new StringBuilder();

            // 指定したコンテンツの前回版数情報をクリアする
            query.AppendLine("UPDATE t_version ");
            query.AppendLine(" SET prev_update_version = null ");
            query.AppendLine(" WHERE content_id = ? ");
            // The same test appears again below for the parameter. The two tests must stay
            // identical, or the placeholder count and the parameter count no longer match.
            if (!string.IsNullOrEmpty(grade) && grade != "0") {
                query.AppendLine(" AND grade = ? ");
            }

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = DbType.String,
                    Value = grade
                });
            }
            return DBUtil.ExecuteNonQuery(conn, query.ToString(), paramList);
        }

        /// <summary>
        /// バージョン情報を更新する
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        public int UpdateVersionInfo(DbConnection conn, VersionInfo versionInfo)
        {
            // Writes the new version of one t_version row together with a fresh update timestamp.
            string systemDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

            StringBuilder query = new StringBuilder();

            // UpdateXmlのバージョンを登録済バージョンに変更する
            query.AppendLine("UPDATE t_version ");
            query.AppendLine(" SET version = ? ");
            // version and prev_update_version both receive versionInfo.Version, so after this
            // update the two columns hold the same value.
            query.AppendLine("    ,prev_update_version = ? ");
            query.AppendLine("    ,update_datetime = ? ");
            // id and nendo together select the row, so a row with the same id in another school
            // year is left alone.
            query.AppendLine(" WHERE id = ? ");
            query.AppendLine(" AND nendo = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "version",
                DbType = DbType.String,
                Value = versionInfo.Version
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "prev_update_version",
                DbType = DbType.String,
                Value = versionInfo.Version
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "update_datetime",
                DbType = DbType.String,
                Value = systemDate
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "id",
                DbType = DbType.Int32,
                Value = versionInfo.Id
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "nendo",
                DbType = DbType.Int32,
                Value = versionInfo.Nendo
            });

            return DBUtil.ExecuteNonQuery(conn, query.ToString(), paramList);
        }

        /// <summary>
        /// 指定したコンテンツ情報の版数を報告用版数テーブルに登録する
        /// </summary>
        /// <param name="versionInfoList"></param>
        /// <param name="versionType"></param>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="subContentId"></param>
        /// <returns></returns>
        public int InsertVersionUpInfo(List<VersionInfo> versionInfoList, int versionType, string contentId, string grade, string subContentId)
        {
            // Opens kbnLocalVersion.db in the default user's app data folder; finally closes it
            // after the inserts.
            DbConnection conn = DBUtil.OpenDb(Path.Combine(CommonUtil.GetAppDataDefaultUser(), "Database\\kbnLocalVersion.db"), "");

            List<VersionInfo> findVersionInfoList;
            // Picks the entries to copy from versionInfoList. Kiso entries match on type and
            // content; Directory entries must also match the sub content id. An empty grade or "0"
            // drops the grade test. For example, Directory, content A, grade "0" and sub S copies
            // every Directory entry of A with sub S across all grades.
            switch (versionType)
            {
                case (int)VersionType.Kiso:
                    if (string.IsNullOrEmpty(grade) || grade == "0")
                    {
                        findVersionInfoList = versionInfoList.Where(model => model.Type == versionType && model.ContentId == contentId).ToList();
                    }
                    else
                    {
                        findVersionInfoList = versionInfoList.Where(model => model.Type == versionType && model.ContentId == contentId && model.Grade == grade).ToList();
                    }
                    break;

                case (int)VersionType.Directory:
                    if (string.IsNullOrEmpty(grade) || grade == "0")
                    {
                        findVersionInfoList = versionInfoList.Where(model => model.Type == versionType && model.ContentId == contentId && model.SubContentId == subContentId).ToList();
                    }
                    else
                    {
                        findVersionInfoList = versionInfoList.Where(model => model.Type == versionType && model.ContentId == contentId && model.SubContentId == subContentId && model.Grade == grade).ToList();
                    }

                    break;

                default:
                    // Any other version type throws ArgumentException before any row is inserted.
                    throw new ArgumentException();
            }
            try
            {
                // Each selected entry becomes one row through the private overload, which reports
                // a duplicate key as 0 instead of failing.
                foreach (VersionInfo info in findVersionInfoList)
                {
                    InsertVersionUpInfo(conn, info);
                }
            }
            finally
            {
                DBUtil.CloseDb(conn);
            }
            // Returns 0 regardless of how many rows were inserted.
            return 0;
        }

        /// <summary>
        /// バージョン情報(report)を登録する
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        private int InsertVersionUpInfo(DbConnection conn, VersionInfo versionInfo)
        {
            // Inserts one t_version row on the given connection; create and update timestamps
            // share one value.
            string systemDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

            StringBuilder query = new StringBuilder();

            // Twelve columns match twelve placeholders. The parameters below follow this column
            // order, starting with versionInfo.Id for the id column.
            query.AppendLine("INSERT INTO t_version ( ");
            query.AppendLine("  id");
            query.AppendLine(" ,content_id");
            query.AppendLine(" ,sub_content_id");
            query.AppendLine(" ,grade");
            query.AppendLine(" ,type");
            query.AppendLine(" ,version");
            query.AppendLine(" ,prev_update_version");
            query.AppendLine(" ,notification_type");
            query.AppendLine(" ,nendo");
            query.AppendLine(" ,del_flg");
            query.AppendLine(" ,create_datetime");
            query.AppendLine(" ,update_datetime");
            query.AppendLine(" ) VALUES (");
            query.AppendLine("  ?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" ,?");
            query.AppendLine(" )");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.Int32,
                Value = versionInfo.Id
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = versionInfo.ContentId
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "sub_content_id",
                DbType = DbType.String,
                Value = versionInfo.SubContentId
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "grade",
                DbType = DbType.String,
                Value = versionInfo.Grade
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "type",
                DbType = DbType.Int32,
                Value = versionInfo.Type
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "version",
                DbType = DbType.String,
                Value = versionInfo.Version
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "prev_update_version",
                DbType = DbType.String,
                Value = versionInfo.PrevUpdateVersion
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "notification_type",
                DbType = DbType.Int32,
                Value = versionInfo.NotificationType
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "nendo",
                DbType = DbType.Int32,
                Value = versionInfo.Nendo
            });
            // The row is inserted with del_flg 0, so it is not marked deleted.
            paramList.Add(new SqlParameter()
            {
                ParameterName = "del_flg",
                DbType = DbType.Int32,
                Value = 0
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "create_datetime",
                DbType = DbType.String,
                Value = systemDate
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "update_datetime",
                DbType = DbType.String,
                Value = systemDate
            });
            try
            {
                return DBUtil.ExecuteNonQuery(conn, query.ToString(), paramList);
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // A constraint error is taken as a row with the same primary key already existing
                // and is reported as 0 rows. Any other SQLite error is thrown again.
                if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint)
                {
                    //同じプライマリキー
                    return 0;
                }
                throw ex;
            }
        }

        /// <summary>
        /// 指定したコンテンツ情報のバージョンを報告用バージョンテーブルから削除する
        /// </summary>
        /// <param name="versionType"></param>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="subContentId"></param>
        /// <returns></returns>
        public int DeleteVersionUpInfo(int versionType, string contentId, string grade, string subContentId)
        {
            // Builds a VersionInfo that serves only as a filter: content, grade, type and the
            // current school year.
            DbConnection conn = DBUtil.OpenDb(Path.Combine(CommonUtil.GetAppDataDefaultUser(), "Database\\kbnLocalVersion.db"), "");
            CommonInfo info = CommonUtil.GetCommonInfo();
            VersionInfo versionInfo = new VersionInfo();
            versionInfo.ContentId = contentId;
            versionInfo.Grade = grade;
            versionInfo.Type = versionType;
            // int.Parse of the school year throws when CommonInfo.Nendo is empty or not numeric.
            versionInfo.Nendo = int.Parse(info.Nendo);
            // SubContentId is set only for the Directory type; the private delete reads it only
            // for that type.
            if (versionInfo.Type == (int)VersionType.Directory)
            {
                versionInfo.SubContentId = subContentId;
            }

            // Runs the delete and then closes the local database; returns 0 regardless of how many
            // rows were removed.
            DeleteVersionUpInfo(conn, versionInfo);
            DBUtil.CloseDb(conn);
            return 0;
        }

        /// <summary>
        /// バージョン情報(report)を削除する
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        private int DeleteVersionUpInfo(DbConnection conn, VersionInfo versionInfo)
        {
            StringBuilder query = new StringBuilder();

            query.AppendLine("DELETE ");
            query.AppendLine(" FROM t_version ");
            query.AppendLine("WHERE content_id = ? ");
            query.AppendLine(" AND nendo = ? ");
            // The sub content condition applies only to the Directory type, matching how the
            // public overload filled SubContentId.
            if (versionInfo.Type == (int)VersionType.Directory)
            {
                query.AppendLine("  AND sub_content_id = ?");
            }
            // A grade of "0" drops the grade condition, so every grade of the content in that
            // school year is deleted. Any other value, including null, adds AND grade = ?.
            if (versionInfo.Grade != "0")
            {
                query.AppendLine("  AND grade = ?");
            }

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = versionInfo.ContentId
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "nendo",
                DbType = DbType.Int32,
                Value = versionInfo.Nendo
            });
            if (versionInfo.Type == (int)VersionType.Directory)
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sub_content_id",
                    DbType = DbType.String,
                    Value = versionInfo.SubContentId
                });
            }
            paramList.Add(new SqlParameter()
            {
                ParameterName = "grade",
                DbType = DbType.String,
                Value = versionInfo.Grade
            });

            return DBUtil.ExecuteNonQuery(conn, query.ToString(), paramList);
        }

        /// <summary>
        /// 指定したコンテンツのカメラ情報を削除する
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public int DeleteCameraInfo(string contentId)
        {
            // Opens kbnCamera.db in the default user's app data folder, deletes the content's
            // saved-file records and closes the database; returns 0.
            DbConnection conn = DBUtil.OpenDb(Path.Combine(CommonUtil.GetAppDataDefaultUser(), "Database\\kbnCamera.db"), "");
            DeleteCameraInfo(conn, contentId);
            DBUtil.CloseDb(conn);
            return 0;
        }

        /// <summary>
        /// カメラ情報を削除する
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="contentId"></param>
        /// <returns></returns>
        private int DeleteCameraInfo(DbConnection conn, string contentId)
        {
            StringBuilder query = new StringBuilder();

            query.AppendLine("DELETE ");
            query.AppendLine(" FROM t_saved_file_info ");
            // Every t_saved_file_info row of the content is removed, whatever its grade.
            query.AppendLine("WHERE content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            return DBUtil.ExecuteNonQuery(conn, query.ToString(), paramList);
        }

        /// <summary>
        /// 月前の有効期限の判定
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public Boolean ContentMonthBeforeExpiration(String contentId, String grade)
        {
            try
            {
                logger.Start();

                // コンテンツマスタ情報を取得
                string jsonRes = this.GetContentInfoByContentId(contentId, grade, null, null);
                // Jsonの結果を配列にする
                ContentSetting cset = CommonUtil.ConvertJson2EntityList<ContentSetting>(jsonRes)[0];

                // 共通認証コードをセット
                string authCode = String.IsNullOrEmpty(cset.SpecialAuthCode) ? cset.AuthCode : cset.SpecialAuthCode;

                // 認証コードの認証情報取得
                if (String.IsNullOrEmpty(authCode))
                {
                    // A setting with neither a special nor a normal code has no expiry to warn
                    // about, so the result is false.
                    return false;
                }

                // GetAuthCodeInfo joins the code with its period, and the lookups below need both
                // authentication_type and period_to in the result.
                Dictionary<string, string> authCodeDic = CommonUtil.ConvertJson2Dic(this.GetAuthCodeInfo(authCode));

                // スペシャルコードなら無視
                if (authCodeDic["authentication_type"] == ((int)AuthenticationType.DemoForceClose).ToString()
                    || authCodeDic["authentication_type"] == ((int)AuthenticationType.DemoNonForceClose).ToString())
                {
                    // Demo codes never trigger the warning.
                    return false;
                }

                // 期限が45日以内なら"TRUE"を返却
                // yyyyMMdd
                string limitDateString = authCodeDic["period_to"];
                // period_to is yyyyMMdd text, rebuilt as yyyy/MM/dd and parsed with the invariant
                // culture so the result does not depend on the machine's locale.
                DateTime limitDateTime = DateTime.Parse(
                    limitDateString.Substring(0, 4)
                    + "/"
                    + limitDateString.Substring(4, 2)
                    + "/"
                    + limitDateString.Substring(6, 2),
                    DateTimeFormatInfo.InvariantInfo);
                // The warning starts at midnight 45 days before the limit. If the limit is 45 days
                // from today, the alert time is today's midnight, already past, so the result is
                // true. If it is 46 days away, the alert time is tomorrow and the result is false.
                // Limits already passed also give true.
                DateTime limitAlertTime = limitDateTime.AddDays(-45);
                DateTime currentTime = DateTime.Now;

                if(limitAlertTime < currentTime) {
                    return true;
                } else {
                    return false;
                }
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
        /// ディスク(コンテンツ)が１ディスク-1学年構成かどうか
        /// </summary>
        /// <returns>true:1ディスク-1学年構成</returns>
        public Boolean Is1DiscId1GradeContent(string contentId)
        {
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT");
            query.AppendLine(" count(*) as cnt ");
            query.AppendLine("FROM ");
            // The inner select keeps one row per distinct disc id of the content, and the outer
            // count gives how many discs the content spans.
            query.AppendLine(" (SELECT DISTINCT content_id, disc_id from t_content_setting WHERE content_id = ? ) ");
            query.AppendLine("GROUP BY ");
            query.AppendLine(" content_id ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            Dictionary<string, string> result = CommonUtil.ConvertJson2Dic(
                DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList));

            // The result is true when that count is anything other than 1: three discs give true,
            // one disc gives false.
            return int.Parse(result["cnt"]) != 1;
        }

        /// <summary>
        /// 指定したコンテンツのトライアルが期限切れかどうか
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool IsTrialExpired(string contentId, string grade)
        {
            // コンテンツマスタ情報を取得
            ContentSetting cset = CommonUtil.ConvertJson2EntityList<ContentSetting>(
                this.GetContentInfoByContentId(contentId, grade, null, null))[0];
            
            // インストール日に加算する日数
            int addDay = int.Parse(CommonUtil.ConvertJson2Dic(
                this.GetTrial(contentId, cset.InstallDate))["trial_period"]);

            // インストール日
            DateTime installDate = DateTime.Parse(cset.InstallDate.Substring(0, 4)
                + "/" + cset.InstallDate.Substring(4, 2)
                + "/" + cset.InstallDate.Substring(6, 2));
            // インストール日に加算日数を足した日を算出する
            DateTime limitDate = installDate.AddDays(addDay);

            // 現在日を比較用にフォーマットする
            DateTime yyyymmddAddDate = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd"));
            // Takes the first setting row for the content and grade and reads trial_period from
            // the trial row valid on the install date. That many days are added to the install
            // date, and today's date without time is compared with the result. Only a later day
            // counts as expired. With 30 days, the limit day itself compares as 0 and gives false;
            // the next day gives true.
            return yyyymmddAddDate.CompareTo(limitDate) > 0;
        }

        /// <summary>
        /// UpdateContentsXmlで事前にインストール済みとしたコンテンツ情報を更新する
        /// </summary>
        public void UpdatePreInstallContentInfo()
        {
            try
            {
                logger.Start();

                // In PC startup mode the method returns without reading anything.
                if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC) {
                    return;
                }

                // Only settings flagged as pre-installed whose install date is still empty are
                // fetched. Once this method stamps install_date, those rows are not processed
                // again.
                List<ContentSetting> contentSettingList = GetContentSettingByPreInstall();
                if (contentSettingList.Count == 0) { return; }

                // himawairsensei_install_path を後に上書きする「{0}」なので、
                // 一連の処理で1回だけ取得すれば処理は通る
                string pelbeniaDir = Path.GetDirectoryName(CommonUtil.GetFullPathForPF(@"..\..\..\"));
                // tmpDiscId holds the previous row's disc id. Rows come ordered by content and
                // grade, and only a change from the previous row's disc triggers an update, which
                // writes every row that shares that disc id.
                string tmpDiscId = string.Empty;

                foreach (ContentSetting cset in contentSettingList)
                {
                    if (tmpDiscId != cset.DiscId)
                    {
                        // The {0} placeholder in both stored paths is replaced with the directory
                        // resolved from ..\..\..\ relative to the PF path.
                        cset.ContentRootPath = cset.ContentRootPath.Replace("{0}", pelbeniaDir);
                        cset.StartupPath = cset.StartupPath.Replace("{0}", pelbeniaDir);
                        double size = CommonUtil.GetDirectorySize(new DirectoryInfo(cset.ContentRootPath));
                        // Bytes are divided by 1048576 and rounded, giving whole megabytes as
                        // text; for example, 524288000 bytes becomes "500".
                        cset.ContentSize = Math.Round(size / CONVERT_BYTE2MEGA).ToString();
                        // インストール日付をセットする
                        cset.InstallDate = CommonUtil.GetSysDateString("yyyyMMdd");

                        UpdateContentSettingForPreInstall(cset);

                        tmpDiscId = cset.DiscId;
                    }

                }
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
        /// ROMインストールフォルダ下のDatabase（「他のパソコンでインストール済みのコンテンツ」の記録）を
        /// 取得して、自VMにアップデートする。
        /// </summary>
        public void CheckUpdateDBFile()
        {
            try
            {
                logger.Start();

                // In PC startup mode nothing is read or changed.
                if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
                {
                    return;
                }

                // USBTmpフォルダ上に移動したDBUpdate用SQLファイルのパス
                string PATH_WORK_TMP = Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"tmp\");
                // DBUpdate用SQLファイルのパス
                string SQL_PATH = PATH_WORK_TMP + "update.sql";
                // PelbeniaSettingPathファイルのパス
                string PELBENIA_SETTING_PATH = PATH_WORK_TMP + "PelbeniaSettingPath.txt";
                // デジタル教科書インストールパスファイルパス
                string ROM_FILE_PATH = PATH_WORK_TMP + "romOnlineInstall.txt";
                // The second path file is optional and is only read when the first ROM path file
                // exists.
                string ROM_FILE_PATH2 = PATH_WORK_TMP + "romOnlineInstall2.txt";
                //クロスプラットフォーム用インストールパスファイルパス
                string CROSS_FILE_PATH = PATH_WORK_TMP + "crossInstall.txt";

                // tmpResultStr collects the text of whichever file is being read in each branch;
                // it is cleared before reuse in the later branches.
                string tmpResultStr = "";

                string tmpResultStr2 = "";
                string tmpResultStr3 = "";

                string pfInstallPath = "";
                string pfInstallPathOnline = string.Empty;
                string rootPath = string.Empty;
                string rootOnlinePath = string.Empty;
                string rootPathJp = string.Empty;
                string rootPathJpOnline = string.Empty;
                string[] tmpPelbeniaSettingJson = new string[0];

                // Exactly one branch runs: the ROM path file first, otherwise crossInstall.txt,
                // otherwise the plain update path.
                bool hasRomInstallFolder = false;

                // デジタル教科書オンラインサポートの時のみ
                if (File.Exists(ROM_FILE_PATH))
                {
                    StreamReader reader1;
                    // Lines are read as Shift_JIS and appended without separators, so a file of
                    // several lines becomes one string with its line breaks removed.
                    reader1 = new StreamReader(ROM_FILE_PATH, System.Text.Encoding.GetEncoding("Shift_JIS"));
                    while (reader1.Peek() >= 0)
                    {
                        tmpResultStr2 = tmpResultStr2 + reader1.ReadLine();
                    }
                    reader1.Dispose();

                    hasRomInstallFolder = true;
                        
                }

                // ROM先のパスをまとめる
                if (hasRomInstallFolder)
                {
                    if (File.Exists(ROM_FILE_PATH2))
                    {
                        StreamReader reader1;
                        reader1 = new StreamReader(ROM_FILE_PATH2, System.Text.Encoding.GetEncoding("Shift_JIS"));
                        while (reader1.Peek() >= 0)
                        {
                            tmpResultStr3 = tmpResultStr3 + reader1.ReadLine();
                        }
                        reader1.Dispose();
                    }

                    //コンテンツパスの追記
                    if (tmpResultStr2.IndexOf("201digikan") > -1)
                    {
                        pfInstallPath = tmpResultStr2;
                    }
                    else
                    {
                        pfInstallPathOnline = tmpResultStr2;
                    }

                    if (!string.IsNullOrEmpty(tmpResultStr3))
                    {
                        if (tmpResultStr3.IndexOf("201digikan") > -1)
                        {
                            pfInstallPath = tmpResultStr3;
                        }
                        else
                        {
                            pfInstallPathOnline = tmpResultStr3;
                        }
                    }

                    if (File.Exists(SQL_PATH))
                    {

                        StreamReader reader2;
                        reader2 = new StreamReader(SQL_PATH, System.Text.Encoding.GetEncoding("Shift_JIS"));
                        while (reader2.Peek() >= 0)
                        {
                            tmpResultStr = tmpResultStr + reader2.ReadLine();
                        }
                        reader2.Dispose();

                        // ディスク情報ごとに処理を行う
                        string[] tmpSqlSets = tmpResultStr.Split(';');

                        foreach (string tmpSqlSet in tmpSqlSets)
                        {
                            try
                            {
                                string query = string.Empty;
                                string[] sqlParts = tmpSqlSet.Split(':');
                                List<DbParameter> param = new List<DbParameter>();
                                // The trailing part decides which path is bound: digikan in it
                                // selects the regular path, anything else the online one. The
                                // query text is the same either way.
                                if (sqlParts[1].IndexOf("digikan") > -1)
                                {
                                    // content_open_flg is written as the text '1' by joining the
                                    // number 1 into the SQL string.
                                    query = sqlParts[0] + ",startup_path = ?, content_open_flg = '" + 1 + "' " + sqlParts[1];
                                    param.Add(new SqlParameter()
                                    {
                                        ParameterName = "startup_path",
                                        DbType = DbType.String,
                                        Value = pfInstallPath
                                    });
                                }
                                else
                                {
                                    query = sqlParts[0] + ",startup_path = ?, content_open_flg = '" + 1 + "' " + sqlParts[1];
                                    param.Add(new SqlParameter()
                                    {
                                        ParameterName = "startup_path",
                                        DbType = DbType.String,
                                        Value = pfInstallPathOnline
                                    });
                                }


                                DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query, param);
                            }
                            catch (Exception)
                            {
                                // Any failure stops the remaining statements without reporting an
                                // error. This includes a piece with no ':', such as the empty text
                                // after a final ';'.
                                break;
                            }
                        }


                        // 他VMでインストールしたコンテンツ情報を自VMのバージョン情報DBに登録する
                        InsertVersionDbForRomInstallContent();

                        // The work files are deleted only after the statements and the version
                        // registration have run. File.Delete does not fail for a missing file, so
                        // an absent second path file is fine; any other failure ends the method
                        // quietly.
                        try
                        {
                            File.Delete(SQL_PATH);
                            File.Delete(ROM_FILE_PATH);
                            File.Delete(ROM_FILE_PATH2);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }

                // クロスプラットフォーム用パス検索
                else if (File.Exists(CROSS_FILE_PATH))
                {
                    // PelbeniaSettingPath.txt holds comma-separated values: element 0 is a
                    // relative name and element 1 is the path of a contents.xml.
                    if (File.Exists(PELBENIA_SETTING_PATH))
                    {
                        StreamReader reader1;
                        reader1 = new StreamReader(PELBENIA_SETTING_PATH, System.Text.Encoding.GetEncoding("Shift_JIS"));
                        while (reader1.Peek() >= 0)
                        {
                            tmpResultStr = tmpResultStr + reader1.ReadLine();
                        }
                        reader1.Dispose();

                        // カンマ区切りをバラバラにする
                        tmpPelbeniaSettingJson = tmpResultStr.Split(',');

                        string delXml = "contents.xml";

                        // 先生用
                        Uri tmpu = new Uri(tmpPelbeniaSettingJson[1].Replace(delXml, "") + @"..\" + tmpPelbeniaSettingJson[0]);
                        // The startup path is element 1 with contents.xml removed, one level up,
                        // then element 0; Uri resolves the ..\ step. For example,
                        // C:\a\conf\contents.xml with element 0 app.exe resolves to C:\a\app.exe.
                        rootPath = tmpu.LocalPath;

                        // Both the regular and the online variants are derived from whichever one
                        // the file names, by swapping the folder name between the two markers.
                        if (rootPath.IndexOf("201digikan") > -1)
                        {
                            rootOnlinePath = rootPath.Replace("201digikan", "202digikei");
                        }
                        else
                        {
                            rootOnlinePath = rootPath;
                            rootPath = rootPath.Replace("202digikei", "201digikan");
                        }

                        // 部材用
                        Uri tmpu2 = new Uri(tmpPelbeniaSettingJson[1].Replace(delXml, "") + @"..\..");
                        // The parts root lies two levels above the folder holding contents.xml, so
                        // C:\a\b\conf\contents.xml gives C:\a.
                        rootPathJp = tmpu2.LocalPath.TrimEnd('/');

                        if (rootPathJp.IndexOf("201digikan") > -1)
                        {
                            rootPathJpOnline = rootPathJp.Replace("201digikan", "202digikei");
                        }
                        else
                        {
                            rootPathJpOnline = rootPathJp;
                            rootPathJp = rootPathJp.Replace("202digikei", "201digikan");
                        }
                    }

                    // tmpResultStr is cleared so the settings file text is not prefixed to the
                    // update.sql text.
                    tmpResultStr = "";
                    if (File.Exists(SQL_PATH))
                    {

                        StreamReader reader2;
                        reader2 = new StreamReader(SQL_PATH, System.Text.Encoding.GetEncoding("Shift_JIS"));
                        while (reader2.Peek() >= 0)
                        {
                            tmpResultStr = tmpResultStr + reader2.ReadLine();
                        }
                        reader2.Dispose();

                        // ディスク情報ごとに処理を行う
                        string[] tmpSqlSets = tmpResultStr.Split(';');

                        // 2013/12/05 Update コンテンツ容量をSQLに反映するように変更
                        // ディスク情報ごとにループする
                        foreach (string tmpSqlSet in tmpSqlSets)
                        {
                            string sqlSet = tmpSqlSet;
                            double tmpContentSize = 0;

                            // コンテンツ容量を更新
                            if (sqlSet.IndexOf("content_size") > -1)
                            {
                                if (sqlSet.IndexOf("digikan") > -1)
                                {
                                    tmpContentSize = Math.Round(CommonUtil.GetDirectorySize(new System.IO.DirectoryInfo(rootPathJp)) / CONVERT_BYTE2MEGA);
                                }
                                else
                                {
                                    tmpContentSize = Math.Round(CommonUtil.GetDirectorySize(new System.IO.DirectoryInfo(rootPathJpOnline)) / CONVERT_BYTE2MEGA);
                                }
                            }

                            //コンテンツ容量更新処理
                            try
                            {
                                // The literal "content_size =0" is replaced with the measured
                                // size, for example content_size =1234. A statement written with
                                // different spacing is left unchanged.
                                sqlSet = sqlSet.Replace("content_size =0", string.Format("content_size ={0}", tmpContentSize));
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                string query = string.Empty;
                                string[] sqlParts = sqlSet.Split(':');
                                List<DbParameter> paramList = new List<DbParameter>();

                                // Both startup_path and content_root_path are inserted between the
                                // two parts, and the digikan test on the trailing part picks the
                                // regular pair or the online pair.
                                if (sqlParts[1].IndexOf("digikan") > -1)
                                {
                                    query = sqlParts[0] + ",startup_path = ?, content_root_path = ? " + sqlParts[1];
                                    paramList.Add(new SqlParameter()
                                    {
                                        ParameterName = "startup_path",
                                        DbType = DbType.String,
                                        Value = rootPath
                                    });
                                    paramList.Add(new SqlParameter()
                                    {
                                        ParameterName = "content_root_path",
                                        DbType = DbType.String,
                                        Value = rootPathJp
                                    });
                                }
                                else
                                {
                                    query = sqlParts[0] + ",startup_path = ?, content_root_path = ? " + sqlParts[1];
                                    paramList.Add(new SqlParameter()
                                    {
                                        ParameterName = "startup_path",
                                        DbType = DbType.String,
                                        Value = rootOnlinePath
                                    });
                                    paramList.Add(new SqlParameter()
                                    {
                                        ParameterName = "content_root_path",
                                        DbType = DbType.String,
                                        Value = rootPathJpOnline
                                    });
                                }

                                DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query, paramList);

                            }
                            catch (Exception)
                            {
                                // As in the ROM branch, the first failing statement stops the
                                // rest.
                                break;
                            }
                        }



                        // 他VMでインストールしたコンテンツ情報を自VMのバージョン情報DBに登録する
                        InsertVersionDbForRomInstallContent();

                        // ファイル削除処理
                        try
                        {
                            // Only update.sql and crossInstall.txt are removed;
                            // PelbeniaSettingPath.txt stays in place.
                            File.Delete(SQL_PATH);
                            File.Delete(CROSS_FILE_PATH);
                        }
                        catch (Exception)
                        {
                            return;
                        }

                    }
                }

                else
                {
                    ///////////////////////////////////////////////////////////
                    //  update.sqlから参照するコンテンツパスを開く
                    ///////////////////////////////////////////////////////////

                    if (File.Exists(PELBENIA_SETTING_PATH))
                    {
                        StreamReader reader1;
                        reader1 = new StreamReader(PELBENIA_SETTING_PATH, System.Text.Encoding.GetEncoding("Shift_JIS"));
                        while (reader1.Peek() >= 0)
                        {
                            tmpResultStr = tmpResultStr + reader1.ReadLine();
                        }
                        reader1.Dispose();

                        // カンマ区切りをバラバラにする
                        tmpPelbeniaSettingJson = tmpResultStr.Split(',');

                        string delXml = "contents.xml";

                        // 先生用
                        Uri tmpu = new Uri(tmpPelbeniaSettingJson[1].Replace(delXml, "") + @"..\" + tmpPelbeniaSettingJson[0]);
                        // Uses the same derivation as the cross branch but without the regular and
                        // online variants: one startup path and one parts root.
                        pfInstallPath = tmpu.LocalPath;

                        // 部材用
                        Uri tmpu2 = new Uri(tmpPelbeniaSettingJson[1].Replace(delXml, "") + @"..\..");
                        rootPathJp = tmpu2.LocalPath.TrimEnd('/');
                    }

                    string startInstallerTxt = Path.Combine(PATH_WORK_TMP, "startInstaller.txt");
                    // startInstaller.txt, written by CreateStartInstallerFileForPelbeniaSensei as
                    // contentId|installPath, overrides both values. The install path becomes the
                    // parts root, and the executable inside it becomes the startup path, which is
                    // also saved to the app setting.
                    if (File.Exists(startInstallerTxt))
                    {
                        StreamReader reader2 = new StreamReader(startInstallerTxt);
                        string readText = string.Empty;
                        while (reader2.Peek() >= 0)
                        {
                            readText += reader2.ReadLine();
                        }
                        reader2.Dispose();

                        // Element 1 of the '|' split is the install path. A line without '|'
                        // throws here and reaches the outer catch, which logs and rethrows.
                        rootPathJp = readText.Split('|')[1];
                        pfInstallPath = Path.Combine(rootPathJp, "ひまわり先生2021.exe");

                        // AppSettingの「install_path」も合わせます。
                        AppSettingLogic.UpdateAppSetting("pelbenia_sensei_install_path", pfInstallPath);
                    }

                    tmpResultStr = "";

                    if (File.Exists(SQL_PATH))
                    {
                        StreamReader reader2;
                        reader2 = new StreamReader(SQL_PATH, System.Text.Encoding.GetEncoding("Shift_JIS"));
                        while (reader2.Peek() >= 0)
                        {
                            tmpResultStr = tmpResultStr + reader2.ReadLine();
                        }
                        reader2.Dispose();

                        // コンテンツ容量を更新
                        double tmpContentSize = 0;
                        // Here the size is measured once and written into every statement of the
                        // file, because the replacement runs on the whole text before it is split.
                        if (tmpResultStr.IndexOf("content_size") > -1)
                        {
                            tmpContentSize = Math.Round(CommonUtil.GetDirectorySize(new System.IO.DirectoryInfo(rootPathJp)) / CONVERT_BYTE2MEGA);
                        }

                        try
                        {
                            tmpResultStr = tmpResultStr.Replace("content_size =0", string.Format("content_size ={0}", tmpContentSize));
                        }
                        catch (Exception)
                        {
                        }

                        // ディスク情報ごとに処理を行う
                        string[] tmpSqlSets = tmpResultStr.Split(';');

                        foreach (string tmpSqlSet in tmpSqlSets)
                        {
                            try
                            {
                                string query = string.Empty;
                                string[] sqlParts = tmpSqlSet.Split(':');
                                List<DbParameter> paramList = new List<DbParameter>();

                                // When a settings file was read, the two path assignments are
                                // inserted as in the cross branch. Otherwise the parts are joined
                                // again, keeping ':' between them except before the last part:
                                // ["A","B"] gives "AB", and ["A","B","C"] gives "A:BC".
                                if (tmpPelbeniaSettingJson.Length != 0)
                                {
                                    query = sqlParts[0] + ",startup_path = ?, content_root_path = ? " + sqlParts[1];
                                    paramList.Add(new SqlParameter()
                                    {
                                        ParameterName = "startup_path",
                                        DbType = DbType.String,
                                        Value = pfInstallPath
                                    });
                                    paramList.Add(new SqlParameter()
                                    {
                                        ParameterName = "content_root_path",
                                        DbType = DbType.String,
                                        Value = rootPathJp
                                    });
                                }
                                else
                                {
                                    int partIndex = 0;
                                    foreach (string sqlPart in sqlParts)
                                    {
                                        if (partIndex != 0 && sqlParts.Length != partIndex + 1)
                                        {
                                            query = query + ":";
                                        }

                                        query = query + sqlParts[partIndex];

                                        partIndex++;
                                    }
                                }

                                DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), query, paramList);
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }

                        // 他VMでインストールしたコンテンツ情報を自VMのバージョン情報DBに登録する
                        if (!File.Exists(startInstallerTxt))
                        {
                            // Version registration is skipped when startInstaller.txt exists.
                            InsertVersionDbForRomInstallContent();
                        }
                    
                        // ファイル削除処理
                        try
                        {
                            // startInstaller.txt is removed here together with update.sql, so
                            // StartInstallerIfNeed reports false afterwards.
                            File.Delete(SQL_PATH);
                            File.Delete(startInstallerTxt);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 別途インストーラ起動用のテキストにコンテンツIDとインストールパスを登録する
        /// </summary>
        /// <remarks>
        /// エントリはコンテンツIDとインストールパスの半角パイプ(|)区切りのシングルライン
        /// </remarks>
        /// <param name="contentId"></param>
        /// <param name="installPath"></param>
        public void CreateStartInstallerFileForPelbeniaSensei(string contentId, string installPath)
        {
            try
            {
                logger.Start();

                // インストーラ用テキストを初期化
                string PATH_WORK_TMP = Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"tmp\");
                string startInstaller = PATH_WORK_TMP + "startInstaller.txt";
                // Any previous entry is removed so the file ends up holding exactly one line.
                if (File.Exists(startInstaller))
                {
                    File.Delete(startInstaller);
                }

                // 共通ダウンロードフォルダが存在していなかったら作成する
                if (!Directory.Exists(PATH_WORK_TMP))
                {
                    // StreamWriter cannot create the file inside a missing folder, so the tmp
                    // folder is created first.
                    Directory.CreateDirectory(PATH_WORK_TMP);
                }

                // インストーラ形式をテキストに登録する
                using (StreamWriter sw = new StreamWriter(startInstaller))
                {
                    // The line is written as contentId|installPath, the format CheckUpdateDBFile
                    // splits on '|'.
                    sw.WriteLine(string.Format("{0}|{1}", contentId, installPath));
                    sw.Close();
                }
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// インストーラ起動用テキストが存在するかどうか
        /// </summary>
        /// <returns></returns>
        public bool StartInstallerIfNeed()
        {
            // Only checks whether startInstaller.txt exists in the user's tmp folder; nothing is
            // started and the file is not read.
            string PATH_WORK_TMP = Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"tmp\");
            string startInstaller = PATH_WORK_TMP + "startInstaller.txt";

            if (File.Exists(startInstaller)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ひまわり先生のインストール情報を更新する
        /// </summary>
        /// <returns></returns>
        public int UpdateInstallFlgForPelbeniasensei()
        {
            // The configured executable path becomes startup_path, and its folder becomes
            // content_root_path; C:\p\app.exe gives C:\p.
            string installPath = CommonUtil.GetCommonInfo().PelbeniaSenseiInstallPath;
            string rootPath = System.IO.Path.GetDirectoryName(installPath);

            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            // Marks every setting row of the fixed content id as authenticated and installed, for
            // all grades at once.
            query.AppendLine("UPDATE t_content_setting ");
            query.AppendLine(" SET authentication_flg = ? ");
            query.AppendLine("    ,install_flg = ? ");
            query.AppendLine("    ,content_root_path = ? ");
            query.AppendLine("    ,startup_path = ? ");
            query.AppendLine(" WHERE content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "authentication_flg",
                DbType = DbType.String,
                Value = 1
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "install_flg",
                DbType = DbType.String,
                Value = 1
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_root_path",
                DbType = DbType.String,
                Value = rootPath
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "startup_path",
                DbType = DbType.String,
                Value = installPath
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = "pelbeniasensei"
            });
            return DBUtil.ExecuteNonQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// 指定したコンテンツの認証タイプと認証期限を取得
        /// </summary>
        /// <returns></returns>
        public string GetContentExpired(string content_id, string grade)
        {
            try
            {
                logger.Start();

                string systemDate = CommonUtil.GetSysDateString("yyyyMMdd");

                DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
                StringBuilder query = new StringBuilder();
                List<DbParameter> paramList = new List<DbParameter>();

                query.AppendLine(" SELECT ");
                query.AppendLine("  t1.content_id, ");
                query.AppendLine("  t1.grade, ");
                // expired_flg is 1 only when no valid code row was joined and the setting's
                // auth_code is not '-9999'. A null auth_code also gives 0, because comparing NULL
                // with '-9999' is not true.
                query.AppendLine("  CASE ");
                query.AppendLine("   WHEN (m1.authentication_code IS NULL) ");
                query.AppendLine("   AND (t1.auth_code <> '-9999') ");
                query.AppendLine("   THEN 1 ");
                query.AppendLine("   ELSE 0 ");
                query.AppendLine("  END AS expired_flg, ");
                // period_to_year is the first four characters of the joined period_to, or null
                // when no code was joined.
                query.AppendLine("  substr(m1.period_to, 1, 4) AS period_to_year ");
                query.AppendLine(" FROM t_content_setting t1 ");
                // The LEFT JOIN keeps every installed setting. A code joins only if it matches the
                // normal or the special code, is not deleted and has period_to on or after today,
                // so an expired code leaves the m1 columns null.
                query.AppendLine(" LEFT JOIN m_authentication_code m1 ");
                query.AppendLine(" ON (t1.auth_code = m1.authentication_code ");
                query.AppendLine(" OR t1.special_auth_code = m1.authentication_code) ");
                query.AppendLine(" AND m1.del_flg = 0 ");
                query.AppendLine(" AND m1.period_to >= ? ");
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period_to",
                    DbType = DbType.String,
                    Value = systemDate
                });

                // インストール済みのコンテンツだけ
                query.AppendLine(" WHERE t1.install_flg = 1");

                // An empty content_id or grade drops that filter. They are compared only with "",
                // so a null value still adds a condition.
                if (content_id != "")
                {
                    query.AppendLine(" AND t1.content_id = ? ");
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = DbType.String,
                        Value = content_id
                    });
                }
                if (grade != "")
                {
                    query.AppendLine(" AND t1.grade = ?");
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = DbType.String,
                        Value = grade
                    });
                }

                return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }

        }

        /// <summary>
        /// インストールキーが未登録なら登録する
        /// </summary>
        public void RegisterInstallKeyIfNeed()
        {
            // The install key is written only when none is stored; an existing non-empty key is
            // kept.
            if (String.IsNullOrEmpty(CommonUtil.GetCommonInfo().InstallKey))
            {
                AppSettingLogic.UpdateAppSetting("install_key", CommonUtil.GetMachineSerialNumber());
            }
        }

        #endregion

        #region private

        /// <summary>
        /// 認証コードの認証情報を取得
        /// </summary>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public string GetAuthCodeInfo(String authCode)
        {
            try
            {
                logger.Start();

                DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
                StringBuilder query = new StringBuilder();

                // With the inner join, a code missing from either table produces no row.
                query.AppendLine("SELECT");
                query.AppendLine(" m1.authentication_type ");
                query.AppendLine(",m2.period_to ");
                query.AppendLine("FROM");
                query.AppendLine(" m_rel_content_authcode m1 ");
                query.AppendLine("INNER JOIN");
                query.AppendLine(" m_authentication_code m2 ");
                query.AppendLine("ON");
                query.AppendLine(" m1.authentication_code = m2.authentication_code");
                query.AppendLine("WHERE");
                query.AppendLine(" m2.authentication_code = ? ");

                List<DbParameter> paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "authentication_code",
                    DbType = DbType.String,
                    Value = authCode
                });

                return DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        ///  インストールするのがひまわりさんだったら
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public bool IsPelbeniaSensei(string contentId)
        {
            // Checks whether the content master marks the content with install type 2; the literal
            // 2 in the SQL does the filtering.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            query.AppendLine("SELECT");
            query.AppendLine(" content_install_type ");
            query.AppendLine("FROM");
            query.AppendLine(" m_content");
            query.AppendLine("WHERE");
            query.AppendLine(" content_id = ? ");
            query.AppendLine(" AND content_install_type = 2 ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_install_type",
                DbType = DbType.String,
                Value = "2"
            });

            // Existence is judged from non-empty result text.
            return !String.IsNullOrEmpty(DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList));
        }

        /// <summary>
        /// インストール先を変更するかどうかみる
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="installPath"></param>
        /// <returns></returns>
        public string CheckAndGetInstallPath(string contentId, string installPath)
        {
            try
            {
                logger.Start();

                // The caller's path is returned unchanged unless the content has that install
                // type. In that case the configured path from BridgeContent is returned, and the
                // folder is created if it is missing.
                string newInstallPath = installPath;

                if (this.IsPelbeniaSensei(contentId))
                {
                    newInstallPath = BridgeContent.GetInstance().PelbeniaSenseiInstallPath;
                    if (!Directory.Exists(newInstallPath))
                    {
                        // 変更フォルダが存在していなかったら作成する
                        Directory.CreateDirectory(newInstallPath);
                    }
                }

                return newInstallPath;
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }

        }

        /// <summary>
        /// インストールしたひまわり先生フォルダをひまわり先生の親フォルダに移動する
        /// </summary>
        /// <param name="parentFolder"></param>
        public void MoveFolderAndUpdateDBForPelbeniaSensei(string parentFolder)
        {
            try
            {
                logger.Start();

                // The first top-level subfolder is captured before anything moves so it can be
                // deleted afterwards; indexing [0] throws when there is no subfolder.
                string contentTopFolder = Directory.GetDirectories(parentFolder, "*", SearchOption.TopDirectoryOnly)[0];

                // Contentsを選定
                CommonUtil.MoveFiles(Directory.GetDirectories(parentFolder, "Contents", SearchOption.AllDirectories)[0], parentFolder);
                // The setting now points at the executable directly inside parentFolder, where the
                // files from the first Contents folder found were moved.
                AppSettingLogic.UpdateAppSetting("pelbenia_sensei_install_path", Path.Combine(parentFolder, "ひまわり先生2021.exe"));
                // Shortcut creation and the folder delete run on a background task, so the method
                // returns before they finish and exceptions there never reach the catch below. The
                // task starts the shortcut tool, waits two seconds, then removes the original top
                // folder with everything in it.
                Task.Factory.StartNew(() =>
                {
                    // デスクトップにひまわり先生ショートカットを作成する
                    CreatePelbeniaSenseiShortCut(parentFolder);
                    System.Threading.Thread.Sleep(2000);
                    Directory.Delete(contentTopFolder, true);
                });
            }
            catch (Exception Ex)
            {
                logger.Error(Ex);
                throw Ex;
            }
            finally
            {
                logger.End();
            }

        }

        /// <summary>
        /// 事前インストール済みでインストール日が未設定のコンテンツ設定を取得する
        /// </summary>
        /// <returns></returns>
        private List<ContentSetting> GetContentSettingByPreInstall()
        {
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine(" * ");
            query.AppendLine("FROM ");
            query.AppendLine(" t_content_setting ");
            query.AppendLine("WHERE ");
            query.AppendLine("    pre_install_flg = ? ");
            // An empty string and NULL both count as no install date.
            query.AppendLine("AND (install_date IS NULL OR install_date = '') ");
            query.AppendLine("ORDER BY content_id, grade");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "pre_install_flg",
                DbType = DbType.String,
                Value = 1
            });

            string data = DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
            // An empty result gives an empty list, without trying to parse empty JSON.
            if (String.IsNullOrEmpty(data))
            {
                return new List<ContentSetting>();
            }
            return CommonUtil.ConvertJson2EntityList<ContentSetting>(data);
        }

        /// <summary>
        /// 事前インストール済みコンテンツのコンテンツ設定を更新する
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private int UpdateContentSettingForPreInstall(ContentSetting entity)
        {
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            query.AppendLine("UPDATE t_content_setting ");
            query.AppendLine(" SET content_root_path = ? ");
            query.AppendLine("    ,startup_path = ? ");
            query.AppendLine("    ,content_size = ? ");
            query.AppendLine("    ,install_date = ? ");
            // The update is keyed on disc_id, so every grade row on the same disc receives the
            // same paths, size and date.
            query.AppendLine(" WHERE disc_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_root_path",
                DbType = DbType.String,
                Value = entity.ContentRootPath
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "startup_path",
                DbType = DbType.String,
                Value = entity.StartupPath
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_size",
                DbType = DbType.String,
                Value = entity.ContentSize
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "install_date",
                DbType = DbType.String,
                Value = entity.InstallDate
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "disc_id",
                DbType = DbType.String,
                Value = entity.DiscId
            });

            return DBUtil.ExecuteNonQuery(dbSystemConnection, query.ToString(), paramList);
        }

        /// <summary>
        /// 他VMでインストールしたコンテンツ情報を自VMのバージョン情報DBに登録する
        /// </summary>
        private void InsertVersionDbForRomInstallContent()
        {
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT ");
            query.AppendLine(" * ");
            query.AppendLine("FROM ");
            query.AppendLine(" t_content_setting ");
            query.AppendLine("WHERE ");
            // Installed rows whose install date is still empty are the ones to register. Stamping
            // install_date below keeps them from being picked again.
            query.AppendLine("    install_flg = ? ");
            query.AppendLine("AND (install_date = '' or install_date is null)");
            query.AppendLine("ORDER BY content_id, grade");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "install_flg",
                DbType = DbType.String,
                Value = (int)PF.Util.Common.InstallStatus.Installed
            });

            string data = DBUtil.ExecuteQuery(dbSystemConnection, query.ToString(), paramList);
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            List<ContentSetting> contentSettingList = CommonUtil.ConvertJson2EntityList<ContentSetting>(data);

            // 配布元のバージョン情報を取得する
            DbConnection versionConnection = DBUtil.OpenDb(CommonUtil.GetFullPathForPF(@"..\..\Database\kbnVersion.db"), "");
            // kbnVersion.db, resolved from ..\..\Database relative to the PF path, supplies the
            // version rows for the current school year and is closed right after reading.
            List<VersionInfo> versionInfoList = GetVersionInfoFromDB(versionConnection);
            DBUtil.CloseDb(versionConnection);

            string tmpDiscId = string.Empty;
            foreach (ContentSetting cset in contentSettingList)
            {
                // One pass per disc: only a change from the previous row's disc id is handled, and
                // the update at the end stamps every row of that disc.
                if (cset.DiscId != tmpDiscId)
                {
                    tmpDiscId = cset.DiscId;
                    // Rows without a root path are skipped, and their install date stays empty.
                    if (!String.IsNullOrEmpty(cset.ContentRootPath))
                    {
                        string contentsXmlPath = Path.Combine(cset.ContentRootPath, @"Contents\conf\", "contents.xml");
                        // contents.xml under Contents\conf supplies the content id and grade used
                        // to match version rows.
                        ContentInfo contentInfo = CommonUtil.ReadXmlFile<ContentInfo>(contentsXmlPath);

                        // インストール済みのサブコンテンツを取得する
                        string subContentJson = BridgeContent.GetInstance().GetInstalledSubContent(string.Empty, contentInfo.ContentId, cset.Grade.ToString());
                        List<SubContentInfo> subContentList = new List<SubContentInfo>();
                        if (!String.IsNullOrEmpty(subContentJson))
                        {
                            subContentList = CommonUtil.ConvertJson2EntityList<SubContentInfo>(subContentJson);
                        }

                        // Version rows for the XML's content and grade are preferred. If there are
                        // none, every row of that content is used, so an XML grade with no rows of
                        // its own falls back to all grades.
                        List<VersionInfo> targetList = versionInfoList.Where(versionInfo => versionInfo.ContentId == contentInfo.ContentId && versionInfo.Grade == contentInfo.Grade).ToList();
                        if (targetList.Count == 0)
                        {
                            targetList = versionInfoList.Where(versionInfo => versionInfo.ContentId == contentInfo.ContentId).ToList();
                        }

                        foreach (VersionInfo target in targetList)
                        {
                            // Non-directory rows are always registered; directory rows only when
                            // their sub content is among the installed sub contents.
                            if (target.Type != (int)VersionType.Directory || subContentList.Any(subContent => subContent.SubContentId == target.SubContentId))
                            {
                                // The public InsertVersionUpInfo filters the whole list again by
                                // these values and opens the local version database on each call.
                                // Targets that share type, content and grade select the same rows,
                                // and the second insert ends in the duplicate-key path returning
                                // 0.
                                InsertVersionUpInfo(versionInfoList, target.Type, target.ContentId, target.Grade, target.SubContentId);
                            }
                        }

                        // インストール日付をセットする
                        string installDate = CommonUtil.GetSysDateString("yyyyMMdd");
                        // The install date is stamped after registration, on every row of the
                        // disc.
                        StringBuilder updateQuery = new StringBuilder();
                        updateQuery.AppendLine("UPDATE t_content_setting ");
                        updateQuery.AppendLine(" SET install_date = ? ");
                        updateQuery.AppendLine(" WHERE disc_id = ? ");

                        List<DbParameter> updateParamList = new List<DbParameter>();
                        updateParamList.Add(new SqlParameter()
                        {
                            ParameterName = "install_date",
                            DbType = DbType.String,
                            Value = installDate
                        });
                        updateParamList.Add(new SqlParameter()
                        {
                            ParameterName = "disc_id",
                            DbType = DbType.String,
                            Value = cset.DiscId
                        });
                        DBUtil.ExecuteNonQuery(dbSystemConnection, updateQuery.ToString(), updateParamList);
                    }
                }
            }
        }

        /// <summary>
        /// デスクトップにショートカットを作成してる
        /// すべての情報はすでにインストールして、物理配置した後・・
        /// </summary>
        /// <param name="installPath"></param>
        private void CreatePelbeniaSenseiShortCut(string installPath)
        {
            // インストールするつもりのパスにあるなら起動させてみよう!!
            string createShortcutFullPath = Path.Combine(installPath, "ショートカット作成.exe");
            // Runs the shortcut tool in installPath, with that folder as the working directory,
            // without a shell and without a window; the method does not wait for it to exit.
            Process.Start(new ProcessStartInfo { FileName = createShortcutFullPath, WorkingDirectory = installPath, CreateNoWindow = true, UseShellExecute = false });
        }

        /// <summary>
        /// カラム名として使用できる文字列か判定する
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private static bool IsSafeColumnName(string columnName)
        {
            // Accepts a letter or underscore followed by letters, digits or underscores.
            // "db_version2" passes, while "2db", "a-b" or "x;y" fail, so only plain identifiers
            // reach the SQL text.
            return !String.IsNullOrEmpty(columnName) && Regex.IsMatch(columnName, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        #endregion

        #region 2.0.2リリース対応

        /// <summary>
        /// コンテンツごとの有効学年を返す
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns>改行区切りの有効学年リスト</returns>
        public string GetEnableInputGrade(String contentId)
        {
            // Returns the grade column of every setting row of the content as JSON text.
            DbConnection dbSystemConnection = CommonUtil.GetSystemDbConnection();
            StringBuilder query = new StringBuilder();

            query.AppendLine(" SELECT ");
            query.AppendLine("       grade");
            query.AppendLine("   FROM ");
            query.AppendLine("        t_content_setting");
            query.AppendLine("  WHERE ");
            query.AppendLine("        content_id = ? ");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = DbType.String,
                Value = contentId
            });

            return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), paramList);
        }

        #endregion
    }
}
