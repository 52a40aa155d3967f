/*
 * Static helpers that read and update content records in the system database and hand install work
 * to ContentsManager. Each query is built as text with positional ? placeholders. A DbParameter
 * list is filled in the same order, and DBUtil runs the pair on the connection from
 * CommonUtil.GetSystemDbConnection(). Most methods log Start on entry and End in finally, and log
 * then rethrow on failure. Several update methods share one targeting rule: grade "0" means every
 * grade row of a content; otherwise GetMultiInstallFlgAndDiscId decides whether the row is matched
 * by disc_id or by grade.
 */
using PF.Item;
using PF.Logic;
using PF.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace PF.Util
{
    /// <summary>
    /// Holds no state apart from the shared logger, because every member is static. Calls from
    /// different screens therefore share only that logger and the database contents. Content id and
    /// grade are passed as strings. Where a grade is bound with DbType.Int32, the text has to be
    /// numeric, such as "3". Several methods read "0" as all grades.
    /// </summary>
    internal class ContentDetailLogic
    {
        // ロガー取得
        private static ILogger logger = LoggerPool.GetLogger();

        /// <summary>
        /// コンテンツの詳細情報の初期画面取得
        /// </summary>
        /// <returns></returns>
        public static string GetContentDetailInfo(string contentId)
        {
            // Fetches the display and launch columns of one content from m_content. It returns the
            // string from DBUtil.ExecuteQuery unchanged; other methods here pass that kind of
            // string to the ConvertJson2 helpers. An unknown contentId matches no row and does not
            // raise an error from the query itself.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;

                // DBコネクションを取得する
                CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine(" content_image_path,");
                sbQuery.AppendLine(" content_name,");
                sbQuery.AppendLine(" content_video_flg,");
                sbQuery.AppendLine(" content_video_path,");
                sbQuery.AppendLine(" content_type,");
                sbQuery.AppendLine(" external_link,");
                sbQuery.AppendLine(" content_testimonials_path,");
                sbQuery.AppendLine(" description,");
                sbQuery.AppendLine(" startup_type,");
                sbQuery.AppendLine(" content_install_type,");
                sbQuery.AppendLine(" content_introduction_url,");
                sbQuery.AppendLine(" content_thumbnail_path");
                sbQuery.AppendLine(" FROM");
                sbQuery.AppendLine(" m_content ");
                sbQuery.AppendLine("WHERE");
                // This is the only placeholder. The single parameter added below fills it by
                // position, since the SQL text carries no parameter names.
                sbQuery.AppendLine(" content_id = ?");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // SQL発行
                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                // A bare throw keeps the original stack trace. The finally block still writes the
                // End log before the exception leaves the method, and the same logging pattern is
                // repeated in the methods below.
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }


        /// <summary>
        /// 教科書画像を取得する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public static string GetMaterialImage(string contentId)
        {
            // Lists the textbook image entries of a content that are flagged for the detail screen
            // (detail_display_flg 1), ordered by rank ascending. It returns the raw query result
            // string.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;

                // DBコネクションを取得する
                CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine(" material_image_path");
                sbQuery.AppendLine(" ,detail_display_name");
                sbQuery.AppendLine(" ,external_link");
                sbQuery.AppendLine(" FROM");
                sbQuery.AppendLine(" m_material ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine(" AND");
                sbQuery.AppendLine(" detail_display_flg = 1");
                sbQuery.AppendLine(" AND");
                // A row needs a path that is both non-NULL and different from the second
                // parameter. That parameter is bound to an empty string below, so blank paths are
                // filtered out as well as missing ones.
                sbQuery.AppendLine(" (material_image_path IS NOT NULL AND NOT material_image_path = ?)");
                // Rank drives the display order. Rows with equal rank have no tiebreaker, so their
                // relative order is left to the database.
                sbQuery.AppendLine(" ORDER BY rank asc");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // This second positional value pairs with the ? inside NOT material_image_path =
                // ?. Swapping the order of the two Add calls would compare content_id against the
                // empty string and the image path against the content id.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_image_path",
                    DbType = System.Data.DbType.String,
                    Value = ""
                });

                // SQL発行
                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }


        /// <summary>
        /// 指定コンテンツのインストール情報の取得
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public static string GetContentInstallInfo(string contentId)
        {
            // Joins the per-grade settings in t_content_setting with the content master. Each
            // returned row pairs one grade's install and authentication flags with the
            // content-wide material and standard setting flags. A content with several grade rows
            // yields several rows. Because of the INNER JOIN, a content with no settings row
            // yields none.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;

                // システムDBから取得
                DbConnection conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" t1.content_id,");
                sbQuery.AppendLine(" t1.grade,");
                sbQuery.AppendLine(" t1.install_flg, ");
                sbQuery.AppendLine(" t1.authentication_flg, ");
                sbQuery.AppendLine(" m1.material_setting_flg, ");
                sbQuery.AppendLine(" m1.standard_setting_flg ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" t_content_setting t1");
                sbQuery.AppendLine("INNER JOIN ");
                sbQuery.AppendLine(" m_content m1 ");
                sbQuery.AppendLine("ON");
                sbQuery.AppendLine(" t1.content_id = m1.content_id");
                sbQuery.AppendLine("WHERE");
                // The join is on content id, so filtering on t1 or on m1 would select the same
                // rows.
                sbQuery.AppendLine(" t1.content_id = ?");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // SQL発行
                return DBUtil.ExecuteQuery(conn, sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }

        /// <summary>
        /// 引数で与えた学年のコンテンツをインストールします
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public static void InstallContent(string contentId, string grade, WebBrowser wbb, bool isVersionUp)
        {
            // Looks up where the content's package comes from and decides which of the two source
            // URLs applies. It then queues one main-package DownloadInfo and passes it to
            // ContentsManager.DownloadContent. No table is updated here; install_flg and
            // install_date are written by UpdateInstallFlg.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                WebBrowser wb = wbb;

                // システムのDB
                DbConnection sysConn = CommonUtil.GetSystemDbConnection();

                List<DbParameter> parameterList = new List<DbParameter>();
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine("  auth_code ");
                sbQuery.AppendLine(" ,web_install_src_path ");
                sbQuery.AppendLine(" ,web_install_src_path_2 ");
                sbQuery.AppendLine(" ,content_root_path ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ?");

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // Grade "0" leaves the query without a grade filter, so every grade row of the
                // content matches and only the first is used below. Any other value adds a grade
                // condition, and its parameter is added right after content_id to keep placeholder
                // order.
                if (gradeWeb != "0")
                {
                    sbQuery.AppendLine(" AND");
                    sbQuery.AppendLine(" grade = ?");

                    // The grade text is declared as DbType.Int32, so it has to be numeric text
                    // such as "3".
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = gradeWeb
                    });
                }

                //--downloadUrl
                ContentSetting cs = CommonUtil.ConvertJson2EntityList<ContentSetting>(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList))[0];
                string contentRootPath = cs.ContentRootPath;
                string downloadUrl = cs.WebInstallSrcPath;
                // The code stored in the settings row is only the default; the check just below
                // may replace it before the source URL is chosen.
                string authCode = cs.AuthCode;

                // This applies when IsPelbeniaSensei reports true for this content and
                // BridgeContent holds a non-empty AuthCodeForRom. In that case AuthCodeForRom
                // replaces the stored code, so it alone decides the source URL below. If either
                // condition fails, the stored code stays in effect.
                if (new ContentCommonLogic().IsPelbeniaSensei(contentId) && !string.IsNullOrEmpty(BridgeContent.GetInstance().AuthCodeForRom))
                {
                    authCode = BridgeContent.GetInstance().AuthCodeForRom;
                }

                // Without a code, the first source path is kept. With a code, its
                // authentication_type from GetAuthCodeInfo picks the path: "5" selects
                // WebInstallSrcPath2 and any other value selects WebInstallSrcPath. For example, a
                // code of type "5" downloads from the second path even when the first is also
                // filled in. The dictionary lookup throws if authentication_type is absent from
                // the result.
                if (!string.IsNullOrEmpty(authCode))
                {
                    downloadUrl = CommonUtil.ConvertJson2Dic(new ContentCommonLogic().GetAuthCodeInfo(authCode))["authentication_type"] == "5" ? cs.WebInstallSrcPath2 : cs.WebInstallSrcPath;
                }

                ContentsManager contentsManager = new ContentsManager();

                //--Download content
                string platformInstallpath = new ContentCommonLogic().CheckAndGetInstallPath(contentId, CommonUtil.GetPfContentInstallPath());
                Queue<DownloadInfo> queueDownloadInfo = new Queue<DownloadInfo>();
                DownloadInfo di = new DownloadInfo();
                di.ContentId = contentId;
                di.Grade = grade;
                di.DownloadZipPath = downloadUrl;
                di.DestPath = platformInstallpath;
                di.IsSubContent = false;
                di.IsVersionUp = isVersionUp;

                queueDownloadInfo.Enqueue(di);
                // The queue holds exactly one item here. contentRootPath from the settings row
                // goes along as a separate argument, whereas InstallSubContent passes an empty
                // string in that position.
                contentsManager.DownloadContent(queueDownloadInfo, contentRootPath, wb);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }

        /// <summary>
        /// 引数で与えた学年のサブコンテンツをインストールします
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public static void InstallSubContent(string contentId, string grade, List<SubContentInfoForDB> infoDbList, WebBrowser wbb, bool isVersionUp)
        {
            // Builds a download queue for the sub-contents the caller selected. When the settings
            // row says the main package is not installed yet, the main package goes first. The
            // whole queue goes to ContentsManager.DownloadContent in one call. Sub-content zip
            // URLs are built from the folder part of the main package URL, so they must be
            // published next to it.
            try
            {
                // 処理開始ログ
                logger.Start();

                WebBrowser wb = wbb;

                // システムのDB
                DbConnection sysConn = CommonUtil.GetSystemDbConnection();

                List<DbParameter> parameterList = new List<DbParameter>();
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine("  install_flg ");
                sbQuery.AppendLine(" ,auth_code ");
                sbQuery.AppendLine(" ,web_install_src_path ");
                sbQuery.AppendLine(" ,web_install_src_path_2 ");
                sbQuery.AppendLine(" ,content_root_path ");
                sbQuery.AppendLine(" ,disc_id ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ?");

                // The grade condition is appended here, but its parameter only after content_id is
                // added. Both checks use the same test (non-empty and not "0"), which keeps
                // placeholder order and parameter order aligned.
                if (!string.IsNullOrEmpty(grade) && grade != "0")
                {
                    sbQuery.AppendLine(" AND grade = ?");
                }

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                if (!string.IsNullOrEmpty(grade) && grade != "0")
                {
                    // Grade is bound as DbType.String here, whereas InstallContent declares Int32
                    // for the same column.
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.String,
                        Value = grade
                    });
                }

                //--downloadUrl
                ContentSetting cs = CommonUtil.ConvertJson2EntityList<ContentSetting>(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList))[0];
                string contentRootPath = cs.ContentRootPath;
                string downloadUrl = cs.WebInstallSrcPath;

                if (!string.IsNullOrEmpty(cs.AuthCode))
                {
                    // This is the same source choice as in InstallContent, but without the
                    // BridgeContent override: only the code stored in the settings row is
                    // consulted.
                    downloadUrl = CommonUtil.ConvertJson2Dic(new ContentCommonLogic().GetAuthCodeInfo(cs.AuthCode))["authentication_type"] == "5" ? cs.WebInstallSrcPath2 : cs.WebInstallSrcPath;
                }

                int install_flg = cs.InstallFlg;
                string discId = cs.DiscId;

                ContentsManager contentsManager = new ContentsManager();

                string platformInstallpath = CommonUtil.GetPfContentInstallPath();
                // Cuts the file name off the URL to leave its folder. Example: for a downloadUrl
                // ending in "/pkg/main.zip", Path.GetFileName gives "main.zip" (8 characters), so
                // the last 8 characters are removed and the root ends in "/pkg/". An empty URL
                // gives an empty root; a null URL throws here.
                string downloadUrlRoot = downloadUrl.Substring(0, downloadUrl.Length - Path.GetFileName(downloadUrl).Length);
                // This relative folder sits under the disc folder. Its trailing separator is kept
                // when Path.Combine joins it below.
                string subContentDestPath = @"Contents\SubContents\";

                //--Download Sub Contents
                Queue<DownloadInfo> downloadInfoQueue = new Queue<DownloadInfo>();
                DownloadInfo di = new DownloadInfo();
                // The main package is queued only while it is marked NotInstalled. It is enqueued
                // before the loop, and a Queue is first in, first out, so the main package is
                // taken out before any sub-content.
                if (install_flg == (int)Common.InstallStatus.NotInstalled)
                {
                    //--Download off-line content zip
                    di.ContentId = contentId;
                    di.Grade = grade;
                    di.DownloadZipPath = downloadUrl;
                    // The main package goes straight to the platform install root, unlike
                    // InstallContent, which resolves a per-content path through
                    // CheckAndGetInstallPath.
                    di.DestPath = CommonUtil.GetPfContentInstallPath();
                    di.IsSubContent = false;
                    di.IsVersionUp = isVersionUp;
                    downloadInfoQueue.Enqueue(di);
                }

                //--Download all Selected SubContents file
                foreach (SubContentInfoForDB info in infoDbList)
                {
                    // A new DownloadInfo is created for each sub-content. Reusing one object would
                    // make every queued entry refer to the same instance, all showing the last
                    // sub-content's values.
                    di = new DownloadInfo();
                    di.ContentId = contentId;
                    di.Grade = grade;
                    di.SubContentId = info.SubContentId;
                    // Example: a root ending in "/pkg/" and a ZipFileName of "sub1.zip" give a
                    // path ending in "/pkg/sub1.zip". Path.Combine adds no separator because the
                    // root already ends in one.
                    di.DownloadZipPath = Path.Combine(downloadUrlRoot, info.ZipFileName);
                    // Every sub-content shares one destination: install root, then disc id, then
                    // Contents\SubContents\. For install root R and disc id D this is
                    // R\D\Contents\SubContents\.
                    di.DestPath = Path.Combine(platformInstallpath, discId, subContentDestPath);
                    di.IsSubContent = true;
                    di.IsVersionUp = isVersionUp;

                    downloadInfoQueue.Enqueue(di);
                }

                // An empty root path is passed. With an empty infoDbList and a main package
                // already installed, the queue handed over is empty.
                contentsManager.DownloadContent(downloadInfoQueue, string.Empty, wb);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }

        /// <summary>
        /// 引数で与えた学年のROMコンテンツをインストールします
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public static bool InstallRomContent(WebBrowser wbb, string contentId, string grade)
        {
            // Reads the content's split_install_type and disc id, turns the type into a flag, and
            // starts ContentsManager.DownloadRomContent without a sub-content queue. Every failure
            // is logged and rethrown, so the method either returns true or throws; it never
            // returns false.
            try
            {
                // 処理開始ログ
                logger.Start();

                DbConnection sysConn = CommonUtil.GetSystemDbConnection();

                List<DbParameter> parameterList = new List<DbParameter>();
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine("  m1.split_install_type ");
                sbQuery.AppendLine(" ,t1.disc_id ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" m_content m1");
                sbQuery.AppendLine(" INNER JOIN ");
                sbQuery.AppendLine(" t_content_setting t1 ON");
                sbQuery.AppendLine(" m1.content_id = t1.content_id ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" m1.content_id = ?");

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                // The grade filter is added only for a non-empty grade other than "0". Otherwise
                // every grade row of the content matches the join.
                if (!string.IsNullOrEmpty(grade) && grade != "0")
                {
                    sbQuery.AppendLine(" AND t1.grade = ?");

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.String,
                        Value = grade
                    });
                }

                // The result is read as a key-value map, so both column names must appear in it. A
                // missing key makes the Dictionary indexer throw, and the catch rethrows.
                Dictionary<string, string> detailInfo = CommonUtil.ConvertJson2Dic(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList));
                string splitInstallType = detailInfo["split_install_type"];
                string discId = detailInfo["disc_id"];
                // Any value other than "0" counts as a split install. For example, "1" and "2"
                // give true, while "0" gives false.
                bool installFlg = splitInstallType != "0";

                ContentsManager contentsManager = new ContentsManager();
                // The null argument means no sub-contents go with this download.
                // InstallRomSubContent passes its queue in this position.
                contentsManager.DownloadRomContent(wbb, contentId, discId, installFlg, null, grade);

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }

        /// <summary>
        /// 引数で与えた学年のROMサブコンテンツをインストールします
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public static bool InstallRomSubContent(WebBrowser wbb, string contentId, string grade, List<string> subContentIdList)
        {
            // Queues one RomInfo per requested sub-content id. If the main content is still
            // NotInstalled, it starts a full ROM install carrying that queue; otherwise it
            // downloads only the sub-contents. Like InstallRomContent, it either returns true or
            // rethrows.
            try
            {
                // 処理開始ログ
                logger.Start();

                DbConnection sysConn = CommonUtil.GetSystemDbConnection();

                List<DbParameter> parameterList = new List<DbParameter>();
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine("  install_flg ");
                sbQuery.AppendLine(" ,web_install_src_path ");
                sbQuery.AppendLine(" ,content_root_path ");
                sbQuery.AppendLine(" ,disc_id ");
                sbQuery.AppendLine(" ,grade ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ?");

                if (!string.IsNullOrEmpty(grade) && grade != "0")
                {
                    sbQuery.AppendLine(" AND grade = ?");
                }

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                if (!string.IsNullOrEmpty(grade) && grade != "0")
                {
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.String,
                        Value = grade
                    });
                }

                // The first matching settings row supplies install_flg and disc id, so at least
                // one row must match.
                ContentSetting csEntity = CommonUtil.ConvertJson2EntityList<ContentSetting>(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList))[0];
                int install_flg = csEntity.InstallFlg;
                string discId = csEntity.DiscId;

                Queue<RomInfo> queueOriginal = new Queue<RomInfo>();
                RomInfo download;
                // An empty subContentIdList gives an empty queue. In the NotInstalled case the
                // main content is still installed; otherwise DownloadRomSubContent receives an
                // empty queue.
                foreach (string subContentId in subContentIdList)
                {
                    download = new RomInfo();
                    download.ContentId = contentId;
                    download.Grade = grade;
                    download.SubContentId = subContentId;
                    // Every entry carries the disc id of the settings row read above, together
                    // with the content id and grade given by the caller.
                    download.DiscId = discId;
                    download.IsSubContent = true;
                    queueOriginal.Enqueue(download);
                }

                ContentsManager contentsManager = new ContentsManager();

                //--Download content
                if (install_flg == (int)Common.InstallStatus.NotInstalled)
                {
                    // true goes in the same argument position as the split-install flag computed
                    // in InstallRomContent, and the queued sub-contents travel with the main
                    // install.
                    contentsManager.DownloadRomContent(wbb, contentId, discId, true, queueOriginal, grade);
                }
                else
                {
                    // When the main content is already installed, only the queue is passed on;
                    // each RomInfo carries its own content id, grade and disc id.
                    contentsManager.DownloadRomSubContent(wbb, queueOriginal);
                }
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }

        /// <summary>
        /// 引数で与えた認証コードのチェック結果を返却します
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="authCode"></param>
        public static string CheckContentAuthCode(string contentId, string authCode)
        {
            // Runs two queries. The first decides whether the content is a demo content
            // (demo_code_type 1). The second returns the grade, code and type of each relation row
            // the given code matches. The caller gets the second query's raw result string, and
            // other methods here treat an empty string from ExecuteQuery as no rows.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string ac = authCode;

                DbConnection conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" content_id ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" m_content ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" demo_code_type = ? ");
                sbQuery.AppendLine(" AND ");
                sbQuery.AppendLine(" content_id = ? ");

                List<DbParameter> parameterList = new List<DbParameter>();

                // demo_code_type is compared against the integer 1, declared with a string DbType
                // like the other parameters.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "demo_code_type",
                    DbType = System.Data.DbType.String,
                    Value = 1
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                //デモ教材かどうか
                bool isSampleContent = !string.IsNullOrEmpty(DBUtil.ExecuteQuery(conn, sbQuery.ToString(), parameterList))? true : false;

                // The builder and the list are replaced rather than appended to, so nothing from
                // the first query carries into the second.
                sbQuery = new System.Text.StringBuilder();
                parameterList = new List<DbParameter>();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" m1.grade ");
                sbQuery.AppendLine(",m1.authentication_code ");
                // A NULL type in the relation row is reported as 1, so this column always has a
                // value in the result.
                sbQuery.AppendLine(",IFNULL(m1.authentication_type, 1) AS authentication_type ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" m_rel_content_authcode m1 ");
                sbQuery.AppendLine("INNER JOIN");
                sbQuery.AppendLine(" m_authentication_code m2 ");
                sbQuery.AppendLine("ON");
                sbQuery.AppendLine(" m1.authentication_code = m2.authentication_code");
                // WHERE is left open here; one of the two branches below supplies the condition.
                // content_id is added first because both branches begin with m1.content_id = ?.
                sbQuery.AppendLine("WHERE");

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // For sample content, a code matches in one of two ways: as a code tied to this
                // content, or as a type 3 code registered under the content id "all". For example,
                // a code stored only under "all" with type 3 is accepted for any sample content,
                // but not for a content whose demo check came back empty.
                if (isSampleContent)
                {
                    sbQuery.AppendLine(" ( ");
                    sbQuery.AppendLine("  m1.content_id = ? ");
                    sbQuery.AppendLine("  AND");
                    sbQuery.AppendLine("  m1.authentication_code = ? ");
                    sbQuery.AppendLine(" ) OR ( ");
                    sbQuery.AppendLine("  m1.content_id = ? ");
                    sbQuery.AppendLine("  AND");
                    sbQuery.AppendLine("  m1.authentication_type = ? ");
                    sbQuery.AppendLine("  AND");
                    sbQuery.AppendLine("  m1.authentication_code = ? ");
                    sbQuery.AppendLine(" ) ");

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "authentication_code",
                        DbType = System.Data.DbType.String,
                        Value = ac
                    });

                    // This pairs with the third ? by position. Its value restricts the second
                    // alternative to relation rows stored under the content id "all".
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "content_id_2",
                        DbType = System.Data.DbType.String,
                        Value = "all"
                    });

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "authentication_type",
                        DbType = System.Data.DbType.String,
                        Value = 3
                    });

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "authentication_code_2",
                        DbType = System.Data.DbType.String,
                        Value = ac
                    });
                }
                else
                {
                    // Non-sample content accepts only a code tied directly to this content id,
                    // with two placeholders and two parameters.
                    sbQuery.AppendLine("  m1.content_id = ? ");
                    sbQuery.AppendLine("  AND");
                    sbQuery.AppendLine("  m1.authentication_code = ? ");

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "authentication_code",
                        DbType = System.Data.DbType.String,
                        Value = ac
                    });
                }

                // The same connection obtained at the top serves both queries.
                return DBUtil.ExecuteQuery(conn, sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 認証フラグを更新する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="authFlg"></param>
        public static bool UpdateAuthenticationFlg(string contentId, string grade, int authFlg, string specialAuthCode)
        {
            // Writes authFlg into authentication_flg of the targeted settings rows. It returns
            // false when the UPDATE changed no row and true otherwise.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;

                DbConnection conn = CommonUtil.GetSystemDbConnection();
                ContentSetting cs = new ContentSetting();
                // Reads the multi-grade flag and disc id first, because the WHERE clause built
                // below depends on them. A missing settings row makes this call throw before any
                // update runs.
                cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" authentication_flg = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "authentication_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = authFlg
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // This is the targeting rule shared with several update methods. Grade "0" updates
                // every grade row of the content. Otherwise, a multi-grade content (flag 1) is
                // matched by disc_id, so all grades on that disc change together, and any other
                // content is matched by its grade alone. Example: with grades 1 and 2 on one disc
                // and the flag at 1, a call for grade 2 also updates grade 1.
                if (gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                // Reached only when ExecuteNonQuery reported at least one affected row; a count of
                // zero returned false just above.
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 認証コードを更新する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="authCode"></param>
        public static bool UpdateAuthCode(string contentId, string grade, string authCode, bool isSpecialAuthCode)
        {
            // Stores authCode in either special_auth_code or auth_code of the targeted rows, as
            // chosen by isSpecialAuthCode. It reports whether any row changed.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                // The column name is written into the SQL text, since a ? placeholder can only
                // stand for a value. authCol is always one of these two literals, and it also
                // serves as the parameter name.
                string authCol = isSpecialAuthCode ? "special_auth_code" : "auth_code";

                DbConnection conn = CommonUtil.GetSystemDbConnection();
                ContentSetting cs = new ContentSetting();
                cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" " + authCol + " = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList = new List<DbParameter>();

                // A null or empty code is written as DBNull, so the column becomes SQL NULL rather
                // than an empty string.
                if (String.IsNullOrEmpty(authCode))
                {
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = authCol,
                        DbType = System.Data.DbType.String,
                        Value = DBNull.Value
                    });
                }
                else
                {
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = authCol,
                        DbType = System.Data.DbType.String,
                        Value = authCode
                    });
                }

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // Uses the same grade "0", disc_id or grade targeting as UpdateAuthenticationFlg.
                if (gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }


        /// <summary>
        /// 認証コードをクリアさせる処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public static bool ClearAuthCode(string contentId, string grade)
        {
            // Sets both auth_code and special_auth_code to NULL for the targeted rows in one
            // UPDATE. It returns false when nothing changed.
            try
            {
                // 処理開始ログ
                logger.Start();

                DbConnection conn = CommonUtil.GetSystemDbConnection();
                ContentSetting cs = new ContentSetting();
                cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine("  auth_code = ?");
                sbQuery.AppendLine(" ,special_auth_code = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "auth_code",
                    DbType = System.Data.DbType.String,
                    Value = DBNull.Value
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "special_auth_code",
                    DbType = System.Data.DbType.String,
                    Value = DBNull.Value
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                // Only "0" selects the all-grades path. A null grade is not equal to "0", so it
                // goes to the disc or grade branch below.
                if (grade != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = grade
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// インストールフラグを更新する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="isTrial"></param>
        public static bool UpdateInstallFlg(string contentId, string grade, bool isTrial)
        {
            // Marks the targeted rows as Installed and stamps install_date with the system date in
            // yyyyMMdd form. It returns false when no row matched.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                // This is an eight-digit date string from CommonUtil. UpdateUseTrialFlg and
                // UpdateContentUpdateFlg compare text in the same format.
                string installDate = CommonUtil.GetSysDateString("yyyyMMdd");

                DbConnection conn = CommonUtil.GetSystemDbConnection();
                ContentSetting cs = new ContentSetting();
                cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" install_flg = ?");
                sbQuery.AppendLine(" ,install_date = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                // CheckInstalledContent looks for this same Common.InstallStatus.Installed value
                // when it decides whether a content is installed.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "install_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = (int)Common.InstallStatus.Installed
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "install_date",
                    DbType = System.Data.DbType.String,
                    Value = installDate
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // Targeting follows the same rule: grade "0" means all rows, a multi-grade content
                // is matched by disc_id, and any other content by grade.
                if (gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }


        /// <summary>
        /// トライアル利用フラグを更新する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public static bool UpdateUseTrialFlg(string contentId, string grade)
        {
            // Sets use_trial_flg to 1 and stamps update_datetime on t_trial rows for the content
            // whose auth-skip period includes today. It returns false if no row qualified.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                string currentDate = CommonUtil.GetSysDateString("yyyyMMdd");
                // Two formats are used: yyyyMMdd for the period test and yyyy/MM/dd HH:mm:ss for
                // the value stored in update_datetime.
                string updateDateTime = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");
                
                DbConnection conn = CommonUtil.GetSystemDbConnection();
                ContentSetting cs = new ContentSetting();
                cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_trial ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" use_trial_flg = ? ");
                sbQuery.AppendLine(" ,update_datetime = ? ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                // Both bounds are inclusive and compared as text. When the stored bounds use the
                // same fixed-width yyyyMMdd form, text order equals date order, so today still
                // matches on the first or the last day of the period.
                sbQuery.AppendLine(" auth_skip_period_from <= ? ");
                sbQuery.AppendLine("AND ");
                sbQuery.AppendLine(" auth_skip_period_to >= ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "use_trial_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = 1
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = updateDateTime
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "auth_skip_period_from",
                    DbType = System.Data.DbType.String,
                    Value = currentDate
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "auth_skip_period_to",
                    DbType = System.Data.DbType.String,
                    Value = currentDate
                });

                if (gradeWeb != "0")
                {
                    // t_trial is matched by grade. For a multi-grade content, the subquery turns
                    // the disc id into the grades that t_content_setting lists for that disc, and
                    // a trial row for any of those grades is updated.
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND ");
                        sbQuery.AppendLine(" grade IN ");
                        sbQuery.AppendLine(" ( ");
                        sbQuery.AppendLine("  SELECT ");
                        sbQuery.AppendLine("   grade ");
                        sbQuery.AppendLine("  FROM ");
                        sbQuery.AppendLine("   t_content_setting ");
                        sbQuery.AppendLine("  WHERE ");
                        sbQuery.AppendLine("   disc_id = ? ");
                        sbQuery.AppendLine(" ) ");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ? ");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツの各情報を返却用の初期値に戻します
        /// </summary>
        public static bool UpdateReturnConentsInfo(string contentId, string grade)
        {
            // Resets standard_id and material_id to null and authentication_flg to
            // Authentication_Non, but only on targeted rows still marked NotInstalled. Installed
            // rows are left alone, and false is returned when no row qualifies.
            try
            {
                // 処理開始ログ
                logger.Start();
                // 処理開始ログ
                logger.Start();

                string cid = contentId;

                string gradeWeb = grade;
                ContentSetting cs = new ContentSetting();
                cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                // DB用
                DbConnection conn;

                conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" standard_id = ?");
                sbQuery.AppendLine(" ,material_id = ?");
                sbQuery.AppendLine(" ,authentication_flg = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                // The install_flg condition limits the reset to rows that are not installed. Its
                // parameter is added right after content_id, before any disc or grade parameter.
                sbQuery.AppendLine(" install_flg = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "standard_id",
                    DbType = System.Data.DbType.String,
                    Value = null
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_id",
                    DbType = System.Data.DbType.String,
                    Value = null
                });

                // Authentication_Non from Common.AuthenticationNotificationStatus is written as
                // its int value.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "authentication_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = (int)Common.AuthenticationNotificationStatus.Authentication_Non
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "install_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = (int)Common.InstallStatus.NotInstalled
                });

                // Here null, empty and "0" all mean all grades; otherwise the multi-grade disc
                // rule applies.
                if (!string.IsNullOrEmpty(gradeWeb) && gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツの各情報を初期値に更新します
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="materialId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public static bool UpdateInitialConentsInfo(string contentId, string materialId,  string grade)
        {
            // Writes materialId to one grade row of the content, with no disc-id or all-grades
            // handling. Grade is always part of the WHERE clause, so "0" matches only a row stored
            // with grade 0. It returns false when no row matched.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string mid = materialId;
                string gradeWeb = grade;

                // DB用
                DbConnection conn;

                conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" material_id = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" grade = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_id",
                    DbType = System.Data.DbType.String,
                    Value = mid
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = gradeWeb
                });

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 初期画面表示時、読み込まれた教材IDをクリアさせる処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public static bool ClearContentMaterialId(string contentId, string grade)
        {
            // Clears material_id on targeted rows that are still NotInstalled. Installed rows keep
            // their material, and false is returned when nothing matched.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                ContentSetting cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                // DB用
                DbConnection conn;

                conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" material_id = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                // This restriction is what spares installed rows; its parameter follows content_id
                // in the list.
                sbQuery.AppendLine(" install_flg = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_id",
                    DbType = System.Data.DbType.String,
                    Value = null
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "install_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = (int)Common.InstallStatus.NotInstalled
                });

                if (gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 起動パスを更新する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool UpdateStartupPath(string contentId, string grade, string path)
        {
            // Normalises the given install path and reads contents.xml under it to learn the start
            // page. It then stores both the root folder and the full start-page path in the
            // targeted settings rows. When contents.xml is missing, it returns false without
            // touching the database.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                // On Windows every forward slash is removed, not turned into a backslash, so only
                // paths that already use backslashes keep their shape. On other platforms the path
                // is kept as given.
                string realPath = Path.DirectorySeparatorChar == '\\' ? path.Replace("/", "") : path;
                // A trailing backslash is dropped so that Directory.GetParent below returns the
                // real parent; with the backslash, GetParent would return the folder itself.
                // Example: "C:\R\Contents\X\" becomes "C:\R\Contents\X", whose parent is
                // "C:\R\Contents".
                if (realPath.EndsWith("\\"))
                {
                    realPath = realPath.Remove(realPath.Length - 1, 1);
                }

                // If the path sits directly inside a folder named Contents, the root moves up to
                // that folder. Continuing the example, "C:\R\Contents\X" becomes "C:\R\Contents".
                // The name comparison is case-sensitive.
                if (Directory.GetParent(realPath).Name == "Contents")
                {
                    realPath = Directory.GetParent(realPath).FullName;
                }
                ContentSetting cs = GetMultiInstallFlgAndDiscId(cid, gradeWeb);

                // The default layout is realPath\Contents\conf\contents.xml. With the example root
                // this gives "C:\R\Contents\Contents\conf\contents.xml".
                string contentsXmlString = Path.Combine(realPath, @"Contents\conf\", "contents.xml");

                // When IsPelbeniaSensei reports true for the content, the file is looked for at
                // realPath\conf\contents.xml instead.
                if (new ContentCommonLogic().IsPelbeniaSensei(cid))
                {
                    contentsXmlString = Path.Combine(realPath, "conf", "contents.xml");
                }

                // A missing file returns false before any database access, so this false does not
                // mean an UPDATE matched zero rows.
                if (!File.Exists(contentsXmlString))
                {
                    return false;
                }
                // Building a Uri and taking LocalPath gives an absolute local path for
                // ReadXmlFile. A relative path would make the Uri constructor throw, and the catch
                // rethrows.
                Uri uri = new Uri(contentsXmlString);

                // XMLファイル読込
                ContentInfo info = CommonUtil.ReadXmlFile<ContentInfo>(uri.LocalPath);
                // The start page is resolved relative to the folder that holds conf. Example:
                // "C:\R\conf\contents.xml" with StartPage "index.html" gives
                // "C:\R\conf\..\index.html", which the Uri normalises to "C:\R\index.html" in
                // LocalPath.
                uri = new Uri(contentsXmlString.Replace("contents.xml", "") + @"..\" + info.StartPage);

                // DB用
                DbConnection conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine("  content_root_path = ? ");
                sbQuery.AppendLine(" ,startup_path = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                // The stored root is realPath after the trimming and Contents steps above, not the
                // raw argument.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_root_path",
                    DbType = System.Data.DbType.String,
                    Value = realPath
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "startup_path",
                    DbType = System.Data.DbType.String,
                    Value = uri.LocalPath
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                if (gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND ");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND ");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }

        }
        /// <summary>
        /// 初期画面表示時、オンライン起動パスを更新する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="webStartupPath"></param>
        /// <returns></returns>
        public static bool UpdateOnlineStartupPath(string contentId, string grade, string webStartupPath)
        {
            // Stores webStartupPath unchanged as startup_path of the targeted rows. Unlike
            // UpdateStartupPath, it reads no file and leaves content_root_path as it is.
            try
            {
                // 処理開始ログ
                logger.Start();

                string cid = contentId;
                string gradeWeb = grade;
                string startupPath = webStartupPath;
                ContentSetting cs = GetMultiInstallFlgAndDiscId(cid, gradeWeb);

                // DB用
                DbConnection conn;

                conn = CommonUtil.GetSystemDbConnection();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" startup_path = ?");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "startup_path",
                    DbType = System.Data.DbType.String,
                    Value = startupPath
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                if (gradeWeb != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND ");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND ");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeWeb
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 認証済みフラグを取得する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public static string GetContentAuthFlg(string contentId)
        {
            // Returns authentication_flg and grade for every settings row of the content, one row
            // per grade, as the raw query result. There is no grade filter.
            try
            {
                // 処理開始ログ
                logger.Start();

                // システムDBから取得
                DbConnection conn = CommonUtil.GetSystemDbConnection();
                string cid = contentId;

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("select");
                sbQuery.AppendLine(" authentication_flg, ");
                sbQuery.AppendLine(" grade ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // SQL発行
                return DBUtil.ExecuteQuery(conn, sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }
        /// <summary>
        /// 指定した教科書が違う時に、標準教科書と連動教材を更新する処理
        /// </summary>
        /// <param name="grade"></param>
        /// <param name="standardId"></param>
        /// <param name="materialId"></param>
        /// <returns></returns>
        public static bool UpdateStandardMaterialSetting( string contentId, string grade, string standardId, string materialId)
        {
            // Sets material_id and standard_id together: on all grade rows when grade is "0", or
            // on the given grade otherwise. The multi-grade disc rule is not applied here, so a
            // specific grade changes only that grade's row.
            try
            {
                // 処理開始ログ
                logger.Start();

                // システムDBから取得
                DbConnection conn = CommonUtil.GetSystemDbConnection();
                string cid = contentId;
                string stdId = standardId;
                string gradeWeb = grade;
                string mId = materialId;

                // Updateクエリの生成
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                // Parameter order follows the SET list: material first, then standard, then
                // content id and the optional grade.
                sbQuery.AppendLine(" material_id = ?,");
                sbQuery.AppendLine(" standard_id = ? ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_id",
                    DbType = System.Data.DbType.String,
                    Value = mId
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "standard_id",
                    DbType = System.Data.DbType.String,
                    Value = stdId
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                if (gradeWeb != "0")
                {
                    sbQuery.AppendLine("AND");
                    sbQuery.AppendLine(" grade = ? ");

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = gradeWeb
                    });
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 初期化処理-更新フラグを更新する
        /// </summary>
        /// <param name="getContentId"></param>
        /// <returns></returns>
        public static bool UpdateContentUpdateFlg(string getContentId, string getGrade)
        {
            // Sets update_flg to 1 in m_update_content for the content's update notices dated
            // today or earlier, optionally limited to one grade. It returns false if no row
            // qualified.
            try
            {
                // 処理開始ログ
                logger.Start();

                // システムのDB
                DbConnection conn = CommonUtil.GetSystemDbConnection();
                string cid = getContentId;
                string gradeWeb = getGrade;
                string utiDate = CommonUtil.GetSysDateString("yyyyMMdd");
                
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" m_update_content ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" update_flg = ? ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "update_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = 1
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // Grade is parsed as a number rather than compared as text. "0" and "00" both drop
                // the filter, a null string converts to 0, and non-numeric text throws
                // FormatException, which is logged and rethrown.
                if (Convert.ToInt32(gradeWeb) != 0)
                {
                    sbQuery.AppendLine("AND");
                    sbQuery.AppendLine(" grade = ?");

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = gradeWeb
                    });
                }

                // This condition is appended after the optional grade clause, so the notify_date
                // parameter is added last to stay in step with its placeholder.
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" notify_date <= ?");

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "notify_date",
                    DbType = System.Data.DbType.String,
                    Value = utiDate
                });

                // SQL発行
                if (DBUtil.ExecuteNonQuery(conn, sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 指定コンテンツの学年一覧を取得する処理
        /// </summary>
        /// <param name="getContentId"></param>
        /// <returns></returns>
        public static List<ContentSetting> GetInstallNotStandardMaterial(string getContentId, int startupMode, string confirmType)
        {
            
            // Returns every grade row of the content from t_content_setting as ContentSetting
            // objects, with only the grade column selected. There is no try block or logging here,
            // so database or conversion errors go straight to the caller.
            string cid = getContentId;
            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
            sbQuery.AppendLine("SELECT");
            sbQuery.AppendLine(" grade ");
            sbQuery.AppendLine("FROM");
            sbQuery.AppendLine(" t_content_setting ");
            sbQuery.AppendLine("WHERE");
            sbQuery.AppendLine(" content_id = ? ");
            // SQLパラメータ情報格納用
            List<DbParameter> parameterList = new List<DbParameter>();

            parameterList.Add(new SqlParameter
            {
                ParameterName = "content_id",
                DbType = System.Data.DbType.String,
                Value = cid
            });
            
            // SQL発行
            return CommonUtil.ConvertJson2EntityList<ContentSetting>(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList));

        }

        /// <summary>
        /// 標準教科書、教材を更新する処理
        /// </summary>
        /// <param name="getContentId"></param>
        /// <param name="getStandardId"></param>
        /// <param name="getGrade"></param>
        /// <returns></returns>
        public static bool UpdateUnSettingMaterial(string getContentId,  string getStandardId, int getGrade, string json)
        {
            // Deserialises json into ContentSetting entries and writes the first entry's
            // MaterialId, together with getStandardId, to the row of the given numeric grade. Only
            // the first element is read. An empty list makes the indexing fail, and the exception
            // is logged and rethrown.
            try
            {

                logger.Start();

                string cid = getContentId;
                string stdid = getStandardId;
                int grade = getGrade;
                List<ContentSetting> list = CommonUtil.ConvertJson2EntityList<ContentSetting>(json);
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" standard_id = ?, ");
                sbQuery.AppendLine(" material_id = ? ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" grade = ?");


                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "standard_id",
                    DbType = System.Data.DbType.String,
                    Value = stdid                
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_id",
                    DbType = System.Data.DbType.String,
                    Value = list[0].MaterialId
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });
                // Grade is an int here, so "0" has no all-grades meaning; grade 0 matches only a
                // row stored with grade 0.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });

                // SQL発行
                if (DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 標準教科書、連動教材情報未登録コンテンツインストール時、情報を更新する処理
        /// </summary>
        /// <param name="getContentId"></param>
        /// <param name="getGrade"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool UpdateUnSettingStandardMaterial(string getContentId, string getGrade, List<ContentSetting> list)
        {
            // Performs the same update as UpdateUnSettingMaterial, except that both standard_id
            // and material_id come from the first list element and the grade arrives as a string.
            // The list must hold at least one element, or the indexing below fails.
            try
            {
                logger.Start();

                string cid = getContentId;
                string grade = getGrade;
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" standard_id = ?, ");
                sbQuery.AppendLine(" material_id = ? ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" grade = ?");


                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "standard_id",
                    DbType = System.Data.DbType.String,
                    Value = list[0].StandardId
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "material_id",
                    DbType = System.Data.DbType.String,
                    Value = list[0].MaterialId
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });
                // The grade string is declared Int32 and is always part of the filter, with no
                // special meaning for "0".
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });

                // SQL発行
                if (DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 立ち上げた教科書、教材情報をm_rel_contentから取得する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="standardId"></param>
        /// <returns></returns>
        public static string GetSettingMaterialInfo(string contentId, int grade, string standardId)
        {
            // Looks up the non-demo material linked to a content, grade and standard in
            // m_rel_content. When the requested grade has no entry, it falls back to entries
            // stored under grade 0.
            try
            {
                logger.Start();

                // 実行するSQL
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" material_id ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" m_rel_content ");
                sbQuery.AppendLine("WHERE");
                // Demo rows are excluded by a literal in the SQL text, so this condition needs no
                // parameter.
                sbQuery.AppendLine(" demo_flg = 0 ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" grade = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" standard_id = ?");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });


                parameterList.Add(new SqlParameter
                {
                    ParameterName = "standard_id",
                    DbType = System.Data.DbType.String,
                    Value = standardId
                });

                String resultList = (DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList));

                // An exact empty string is taken as no row. Example: grade 4 with no entry under
                // the given standard triggers a second query with grade 0. That second result is
                // returned even if it is empty too.
                if (resultList == "")
                {
                    // A new list is built with the same three positions: content, grade, standard.
                    // The same SQL text is reused, so the order must match the first query.
                    parameterList = new List<DbParameter>();
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "content_id",
                        DbType = System.Data.DbType.String,
                        Value = contentId
                    });

                    // Zero is the fallback grade and goes into the second slot.
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = 0
                    });


                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "standard_id",
                        DbType = System.Data.DbType.String,
                        Value = standardId
                    });
                    resultList = (DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList));
                }

                return resultList;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
            finally
            {
                logger.End();
            }
        }
        /// <summary>
        /// 立ち上げた教科書、教材情報をm_rel_contentから取得する処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public static string GetSettingStandardMaterialInfo(string contentId, string grade)
        {
            // Works like GetSettingMaterialInfo but without a standard filter. It returns the
            // standard and material ids of non-demo entries for the content and grade, and retries
            // with grade 0 when the first result is an empty string.
            try
            {
                logger.Start();

                // 実行するSQL
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" standard_id, ");
                sbQuery.AppendLine(" material_id ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" m_rel_content ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" demo_flg = 0 ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" grade = ?");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                // The grade string is declared Int32, matching the integer 0 that the fallback
                // query passes.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });

                String resultList = (DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList));

                if (resultList == "")
                {
                    parameterList = new List<DbParameter>();
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "content_id",
                        DbType = System.Data.DbType.String,
                        Value = contentId
                    });

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = 0
                    });

                    resultList = (DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList));
                }

                return resultList;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツフォルダのサイズを更新する
        /// </summary>
        /// <param name="getContentId"></param>
        /// <param name="getGrade"></param>
        /// <param name="getDownLoadPath"></param>
        public static bool UpdateContentFolderSize(string getContentId, string getGrade, string getDownLoadPath, bool isUseDiscId = false)
        {
            // Measures the content folder on disk, converts the byte total to whole megabytes and
            // writes it to content_size of the targeted rows. isUseDiscId forces matching by
            // disc_id even for a content whose multi-grade flag is not 1. It returns false when no
            // row matched.
            try
            {
                // 処理開始ログ
                logger.Start();

                //--value
                string cid = getContentId;
                string gradeId = getGrade;
                PF.Logic.ContentCommonLogic ccl = new PF.Logic.ContentCommonLogic();

                if (ccl.IsPelbeniaSensei(cid))
                {
                    // When IsPelbeniaSensei reports true, getDownLoadPath is replaced by
                    // ContentsManager.DstContentPathForPelbeniaSensei.
                    getDownLoadPath = new ContentsManager().DstContentPathForPelbeniaSensei;
                }

                //--フォルダを取得
                DirectoryInfo di = new DirectoryInfo(getDownLoadPath);
                // If the path's last folder is named SubContents (compared case-insensitively),
                // the parent folder is measured instead.
                if (di.Name.ToUpper() == "SubContents".ToUpper())
                {
                    di = di.Parent;
                }

                //-- フォルダのサイズをバイト単位で取得
                double toGetsize = CommonUtil.GetDirectorySize(di);
                ContentSetting cs = GetMultiInstallFlgAndDiscId(cid, gradeId);

                //-- フォルダサイズがメガバイト単位に変換
                double MBSize = Math.Round(toGetsize / (1024 * 1024));

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("UPDATE");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("SET");
                sbQuery.AppendLine(" content_size = ? ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();
                // The double goes out with DbType.Int32; after rounding it is already a whole
                // number.
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_size",
                    DbType = System.Data.DbType.Int32,
                    Value = MBSize
                });
                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                // Grade is parsed numerically, so "0" skips the filter and non-numeric text
                // throws. The non-short-circuit | evaluates both operands, and either one being
                // true selects disc_id matching over grade matching.
                if (Convert.ToInt32(gradeId) != 0)
                {
                    if (cs.MultiGradeInstallFlg == 1 | isUseDiscId)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = gradeId
                        });
                    }
                }

                // SQL発行
                if (DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList) == 0)
                {
                    // 更新失敗の場合
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }



        /// <summary>
        /// 指定パスのcontents.xmlのコンテンツIDが指定コンテンツと一致する場合、trueを返す
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="constantPath"></param>
        /// <returns></returns>
        public static bool CheckRomInstallContent(string contentId, string constantPath)
        {
            // Reads contents.xml at constantPath and reports whether its ContentId equals
            // contentId. A null or empty path gives false without reading anything. The comparison
            // is exact and case-sensitive.
            try
            {
                logger.Start();

                if (string.IsNullOrEmpty(constantPath))
                {
                    return false;
                }

                // constantPath must be absolute, either a local path or a file URI. A relative one
                // makes the Uri constructor throw, which is logged and rethrown.
                Uri uri = new Uri(constantPath);
                // XMLファイル読込
                ContentInfo info = CommonUtil.ReadXmlFile<ContentInfo>(uri.LocalPath);

                if (contentId == info.ContentId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
            finally
            {
                logger.End();
            }

        }

        /// <summary>
        /// コンテンツの短縮名を取得する
        /// </summary>
        /// <param name="contentId"></param>
        public static string GetContentShortName(string contentId)
        {
            // Returns the raw query result holding content_short_name for the content from
            // m_content.
            try {
                logger.Start();

                string cid = contentId;

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" content_short_name ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" m_content");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");

                //--SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });

                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
            finally
            {
                logger.End();
            }

        }

        /// <summary>
        /// 複数学年を持つコンテンツかどうかと、ディスクIDを取ってくる
        /// </summary>
        /// <param name="contentId"></param>
        public static ContentSetting GetMultiInstallFlgAndDiscId(string contentId, string grade)
        {
            // Supplies the multi-grade flag and disc id that drive the disc-or-grade choice in the
            // update methods. With grade "0", null or empty, no grade filter is added and the
            // first row of the content is used. At least one row must exist, or the indexing fails
            // and the exception is rethrown.
            try
            {
                logger.Start();

                string cid = contentId;
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" multi_grade_install_flg,");
                sbQuery.AppendLine(" disc_id ");
                sbQuery.AppendLine("FROM");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ?");

                //--SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = cid
                });
                // The conditions are written in the reverse order of the sibling methods, with the
                // same effect: null, empty and "0" all skip the grade filter.
                if (grade != "0" && !string.IsNullOrEmpty(grade))
                {
                    sbQuery.AppendLine("AND");
                    sbQuery.AppendLine(" grade = ?");

                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = grade
                    });
                }

                // Deserialises through ConvertJson2Entity with a List type, where other methods
                // call ConvertJson2EntityList; either way element [0] is taken.
                return CommonUtil.ConvertJson2Entity<List<ContentSetting>>(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList))[0];
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
            finally
            {
                logger.End();
            }

        }

        public static bool CheckInstalledContent(string contentId, string grade)
        {
            // Returns true when at least one targeted row of the content is marked Installed. The
            // catch logs the error and returns true instead of rethrowing. Any failure, including
            // a missing settings row in GetMultiInstallFlgAndDiscId, therefore reaches the caller
            // as installed.
            try
            {
                logger.Start();

                ContentSetting cs = GetMultiInstallFlgAndDiscId(contentId, grade);

                DbConnection dbsys = CommonUtil.GetSystemDbConnection();
                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT");
                sbQuery.AppendLine(" grade ");
                sbQuery.AppendLine("FROM ");
                sbQuery.AppendLine(" t_content_setting ");
                sbQuery.AppendLine("WHERE");
                sbQuery.AppendLine(" content_id = ? ");
                sbQuery.AppendLine("AND");
                sbQuery.AppendLine(" install_flg = ? ");

                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "install_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = (int)Common.InstallStatus.Installed
                });

                // Grade "0" checks every grade row. Otherwise the disc-or-grade rule applies, so
                // for a multi-grade content an installed grade anywhere on the same disc counts.
                if (grade != "0")
                {
                    if (cs.MultiGradeInstallFlg == 1)
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" disc_id = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "disc_id",
                            DbType = System.Data.DbType.String,
                            Value = cs.DiscId
                        });
                    }
                    else
                    {
                        sbQuery.AppendLine("AND");
                        sbQuery.AppendLine(" grade = ?");

                        parameterList.Add(new SqlParameter
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = grade
                        });
                    }
                }

                List<ContentSetting> result = new List<ContentSetting>();

                String str = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList);

                result = CommonUtil.ConvertJson2Entity<List<ContentSetting>>(str);

                // Only the raw string decides the answer: null or empty means no installed row
                // matched, and anything else means at least one did.
                if (string.IsNullOrEmpty(str))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return true;
            }
            finally
            {
                logger.End();
            }
        }

        //---PF をダウンロードフォルダに　コピーする
        public static bool CopyPlatformFolder(string path, string discId)
        {
            // Copies the PF folder, and the folder named after discId, from the folder that
            // CommonUtil.GetFullPathForPF resolves for ..\..\..\ into path. The disc folder goes
            // under a ContentList folder, which is hidden when this method creates it. Other
            // folders are skipped. It returns false when any exception is caught, including a
            // cancelled PF copy, and true otherwise.
            bool flg = true;
            try
            {
                logger.Start();

                //対象フォルダ
                string copyfromPath = CommonUtil.GetFullPathForPF(@"..\..\..\");
                logger.Info(string.Format("コピー元:{0}", copyfromPath));

                //path情報について
                string copytoPath = path;

                // Only direct subfolders are examined; files at that level are not copied.
                foreach (var dName in Directory.GetDirectories(copyfromPath))
                {
                    // The folder name is compared with "PF" and with discId using exact,
                    // case-sensitive equality.
                    string folderName = Path.GetFileName(dName);
                    logger.Info(string.Format("フォルダ:{0}", folderName));


                    //---PFフォルダ・ディスクIDのフォルダをコピーする
                    if ("PF".Equals(folderName))
                    {
                        //--直接コピーする
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(dName, copytoPath + '\\' + folderName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                    }
                    else if (discId == folderName)
                    {
                        //ContentListフォルダを隠しファルダとして作成
                        string contetListFolder = copytoPath + "\\" + "ContentList";
                        // The hidden attribute is applied only when ContentList is created here;
                        // an existing ContentList keeps its current attributes.
                        if (!Directory.Exists(contetListFolder))
                        {
                            Directory.CreateDirectory(contetListFolder);
                            DirectoryInfo di = new DirectoryInfo(contetListFolder);
                            // Assigning Attributes replaces the whole attribute set with Hidden
                            // rather than adding the flag to the existing ones.
                            di.Attributes = FileAttributes.Hidden;
                        }
                        // Progress dialogs are shown here too. Cancelling this copy is ignored
                        // (DoNothing), whereas cancelling the PF copy throws, is caught, and makes
                        // the method return false.
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(dName, contetListFolder + '\\' + folderName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                    }

                }

            }
            catch (Exception ex)
            {

                logger.Error(ex);
                return false;
            }
            finally
            {
                logger.End();
            }
            // Reached only when the loop finished without an exception. flg is assigned only at
            // its declaration, so this returns true.
            return flg;
        }

        public static string GetRelationContentInfo(string contentId)
        {
            // Lists the contents introduced as related to the given content, together with their
            // master data and per-content settings, as the raw query result.
            try
            {
                logger.Start();

                // UserPlaceType is read once from CommonInfo and controls both the extra SQL
                // condition and the extra parameter, which must stay paired.
                CommonInfo ci = CommonUtil.GetCommonInfo();

                System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
                sbQuery.AppendLine("SELECT ");
                sbQuery.AppendLine(" DISTINCT ");
                sbQuery.AppendLine(" m1.rel_content_id as content_id ");
                sbQuery.AppendLine(",m1.rank ");
                sbQuery.AppendLine(",m1.description ");
                sbQuery.AppendLine(",m2.content_image_path ");
                sbQuery.AppendLine(",m2.grade_input_flg ");
                sbQuery.AppendLine(",m2.content_type ");
                sbQuery.AppendLine(",t1.authentication_flg ");
                sbQuery.AppendLine(",t1.grade ");
                sbQuery.AppendLine(",t1.multi_grade_install_flg ");
                sbQuery.AppendLine("FROM ");
                sbQuery.AppendLine("  m_rel_introduction_content m1 ");
                sbQuery.AppendLine("INNER JOIN ");
                sbQuery.AppendLine("  m_content m2 ");
                sbQuery.AppendLine("ON m1.rel_content_id = m2.content_id ");
                sbQuery.AppendLine("INNER JOIN ");
                // Settings rows are grouped per content, authentication flag and multi-grade flag,
                // keeping the lowest grade. A related content whose grades differ in
                // authentication_flg therefore appears once per distinct flag value.
                sbQuery.AppendLine("  (SELECT content_id, authentication_flg, multi_grade_install_flg, MIN(grade) as grade ");
                sbQuery.AppendLine("     FROM t_content_setting ");
                sbQuery.AppendLine("    GROUP BY content_id, authentication_flg, multi_grade_install_flg) t1 ");
                sbQuery.AppendLine("ON m1.rel_content_id = t1.content_id ");
                sbQuery.AppendLine("WHERE ");
                sbQuery.AppendLine(" m1.content_id = ?");

                // For UserPlaceType "2", related contents whose menu_display_type is "3" are
                // excluded. The parameter for this ? is added after content_id further down, so
                // the order matches.
                if (ci.UserPlaceType == "2")
                {
                    sbQuery.AppendLine(" and m2.menu_display_type <> ?");
                }

                // SQLパラメータ情報格納用
                List<DbParameter> parameterList = new List<DbParameter>();

                parameterList.Add(new SqlParameter
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                // 企業or学校パートナー向け教材リストSQLに条件を追加
                if (ci.UserPlaceType == "2")
                {
                    parameterList.Add(new SqlParameter
                    {
                        ParameterName = "menu_display_type",
                        DbType = System.Data.DbType.String,
                        Value = "3"
                    });
                }

                // SQL発行
                return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sbQuery.ToString(), parameterList);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }
    }
}
