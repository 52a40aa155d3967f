/*
 * Keeps learning-history records in the local history database's t_learning_history table in step
 * with one history database file per learner in a shared folder, and records logins and forced
 * logouts in the system history database. Reads such as LoadHistory, Checklearned and
 * GetLearnedPeriod first merge server rows into the local table through SyncServerToLocal, then
 * query only the local table. Local writes leave sync_flg at 0, and SyncLocalToServer later pushes
 * those rows to each learner's kbnHistory<number>.db, which it attaches under the alias insdb, and
 * then sets sync_flg to 1 locally. Deletes are logical: del_flg becomes 1 and sync_flg goes back
 * to 0, so the deletion travels in the next push. Background loops started by the ...ByInterval
 * methods repeat the push, trim synced local files to a size limit, and watch for forced logouts.
 * The two bool fields are the only state the class shares between calls and threads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PF.Constant;
using PF.Model;
using PF.OriginalException;
using PF.Util;

namespace PF.Logic
{
    public class LearningHistoryLogic
    {
        private ILogger logger = LoggerPool.GetLogger();
        /// <summary>
        /// True while SyncLocalToServer is running. A second call that starts meanwhile returns
        /// false at once instead of attaching and writing the same learner files again. The finally
        /// block of SyncLocalToServer clears it on every exit path.
        /// </summary>
        private bool isSyncLocalToServer;
        /// <summary>
        /// Polled by the loop that SyncLocalToServerByInterval starts. StopSyncLocalToServer sets
        /// it, and SyncLocalToServerByInterval resets it to false before starting a new loop, so an
        /// earlier stop does not end the new loop at once.
        /// </summary>
        private bool isStopSyncLocalToServer;
        /// <summary>
        /// 学習履歴を読み込む
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        /// <param name="studyDate"></param>
        /// <param name="isAll"></param>
        /// <returns></returns>
        public string LoadHistory(string contentId, string grade, string clazz, string number, string studyDate, bool isAll,string period,string dataType)
        {
			// Returns the matching history rows as the JSON text that DBUtil.ExecuteQuery
			// produces. An empty string means nothing matched or history is switched off.
			try {
				logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();
                // With history switched off, only an isAll request still reads. Any other caller
                // gets an empty string, which the rest of this class also treats as "no rows".
                if (!isAll && commonInfo.HistoryType == (int)PFConstants.HistoryTypes.No)
                {
                    return String.Empty;
                }

                //同期用メソッド
                try
                {
                    // Server rows for this learner are merged into the local table first, so the
                    // local query below also sees work saved on other terminals. A KbnException
                    // raised during the merge is only logged as a warning, and the local data is
                    // still returned.
                    SyncServerToLocal(contentId, grade, clazz, number, studyDate, period, dataType, commonInfo.HistorySaveType, commonInfo.Nendo);
                }
                catch(KbnException kEx) 
                {
                    logger.Warn(kEx.Message);
                }

                var conn = CommonUtil.GetLocalHistoryDbConnection();
                // An empty keySeq drops the key_seq filter. isIncludingDeletedData false keeps
                // only rows with del_flg 0, ordered newest answer first. The current year (Nendo)
                // limits the result to this school year.
                return ExecuteLoadHistoryQuery(conn, String.Empty, contentId, grade, clazz, number, studyDate,period,dataType,false, commonInfo.Nendo); 
			}
			catch (Exception ex) {
				logger.Error(ex);
				throw ex;
			}
			finally {
				logger.End();
			}
        }
        /// <summary>
        /// 学習履歴を削除する
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        /// <param name="studyDate"></param>
        /// <returns></returns>
        public int DeleteHistory(string contentId, string grade, string clazz, string number, string studyDate, string period,string dataType)
        {
            // Logically deletes the matching rows and returns how many were changed. It then
            // removes the files named in those rows' file_info JSON on a background task.
            try
            {
                logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();
                var conn = CommonUtil.GetLocalHistoryDbConnection();

                // The rows are read before the delete because afterwards they have del_flg 1, and
                // the non-deleted query would no longer return them. Without this read, the file
                // paths to remove would be lost.
                var historyJson = ExecuteLoadHistoryQuery(conn, String.Empty, contentId, grade, clazz, number, studyDate, period, dataType, false, commonInfo.Nendo);
                // Sets del_flg to 1 and sync_flg to 0 on the rows that are still live, so the
                // deletion is pushed to the server on the next SyncLocalToServer run.
                var result = ExecuteDeleteHistoryQuery(conn, contentId, grade, clazz, number, studyDate, period, dataType, commonInfo.Nendo);

                if (!string.IsNullOrEmpty(historyJson))
                {
                    // 必要なファイルに紐づくディレクトリを削除
                    Task.Factory.StartNew(() =>
                    {
                        List<LearningHistory> list = CommonUtil.ConvertJson2EntityList<LearningHistory>(historyJson);
                        foreach (var model in list)
                        {
                            if (!string.IsNullOrEmpty(model.FileInfo))
                            {
                                // Each history row carries a JSON list of file entries. Only
                                // entries whose path still exists on disk are deleted, so a
                                // missing file is skipped without error.
                                List<FileDetailInfo> fileList = CommonUtil.ConvertJson2EntityList<FileDetailInfo>(model.FileInfo);
                                foreach (var file in fileList)
                                {
                                    if (System.IO.File.Exists(file.FilePath))
                                    {
                                        System.IO.File.Delete(file.FilePath);
                                        this.logger.Info(string.Format("学習履歴に紐づくファイルを削除しました。> {0}", file.FilePath));
                                    }
                                }
                            }
                        }
                    });
                }
                return result;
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
        /// 学習済状態確認履歴に関する情報を返却します
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">番号</param>
        /// <returns>学習済確認用の履歴情報</returns>
        public bool Checklearned(string contentId,string grade,string clazz,string number,string period)
        {
            // Answers whether this learner has at least one live history row for the content and
            // period in the current school year. It returns false without querying when history is
            // off.
            try
            {
                logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();
                if (commonInfo.HistoryType == (int)PFConstants.HistoryTypes.No)
                {
                    return false;
                }
                //同期用メソッド
                SyncServerToLocal(contentId, grade, clazz, number, String.Empty, period, String.Empty, commonInfo.HistorySaveType, commonInfo.Nendo);
                

                // COUNT always yields exactly one row, even when nothing matches. That is why
                // reading the "cnt" key further down does not depend on rows existing.
                var strBuilder = new StringBuilder();
                strBuilder.AppendLine("SELECT ");
                strBuilder.AppendLine("    count(seq) AS cnt");
                strBuilder.AppendLine(" FROM t_learning_history ");
                strBuilder.AppendLine("WHERE ");
                strBuilder.AppendLine("    del_flg = ? ");
                strBuilder.AppendLine("AND content_id = ? ");
                strBuilder.AppendLine("AND grade = ? ");
                strBuilder.AppendLine("AND class = ? ");
                strBuilder.AppendLine("AND number = ? ");
                strBuilder.AppendLine("AND period = ? ");
                strBuilder.AppendLine("AND nendo = ? ");
                // The parameters are added in the same order as the ? placeholders above. Any
                // clause added to or removed from the SQL must be mirrored here at the same
                // position.
                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = number
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period",
                    DbType = System.Data.DbType.String,
                    Value = period
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = commonInfo.Nendo
                });
                var conn = CommonUtil.GetLocalHistoryDbConnection();
                var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);
                var dic = CommonUtil.ConvertJson2Dic(json);
                // ConvertJson2Dic turns the single result row into a column-to-value map, so "cnt"
                // holds the count as text.
                string cnt = dic["cnt"];

                // For example, a cnt of "3" gives true and "0" gives false.
                return int.Parse(cnt) > 0;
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
        /// Returns, as JSON, one row per period the learner has studied for this content in the
        /// current school year, each with its latest start_datetime. An empty string comes back
        /// when history is off or no rows exist.
        /// </summary>
        public string GetLearnedPeriod(string contentId, string grade, string clazz, string number)
        {
            try
            {
                logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();
                if (commonInfo.HistoryType == (int)PFConstants.HistoryTypes.No)
                {
                    return string.Empty;
                }
                //同期用メソッド
                SyncServerToLocal(contentId, grade, clazz, number, String.Empty, String.Empty, String.Empty, commonInfo.HistorySaveType, commonInfo.Nendo);


                // The inner query groups the live rows by learner, period and year and keeps
                // MAX(start_datetime). The outer query then returns only period and that latest
                // time, for example one row per period with its most recent start.
                var strBuilder = new StringBuilder();
                strBuilder.AppendLine("SELECT ");
                strBuilder.AppendLine("    period ");
                strBuilder.AppendLine("   ,start_datetime ");
                strBuilder.AppendLine("FROM ");
                strBuilder.AppendLine(" (");
                strBuilder.AppendLine("  SELECT ");
                strBuilder.AppendLine("      grade");
                strBuilder.AppendLine("     ,class");
                strBuilder.AppendLine("     ,number");
                strBuilder.AppendLine("     ,period");
                strBuilder.AppendLine("     ,nendo");
                strBuilder.AppendLine("     ,MAX(start_datetime) AS start_datetime");
                strBuilder.AppendLine("   FROM t_learning_history ");
                strBuilder.AppendLine("  WHERE ");
                strBuilder.AppendLine("      del_flg = ? ");
                strBuilder.AppendLine("  AND content_id = ? ");
                strBuilder.AppendLine("  AND grade = ? ");
                strBuilder.AppendLine("  AND class = ? ");
                strBuilder.AppendLine("  AND number = ? ");
                strBuilder.AppendLine("  AND nendo = ? ");
                strBuilder.AppendLine("  GROUP BY ");
                strBuilder.AppendLine("      grade");
                strBuilder.AppendLine("     ,class");
                strBuilder.AppendLine("     ,number");
                strBuilder.AppendLine("     ,period");
                strBuilder.AppendLine("     ,nendo");
                strBuilder.AppendLine(" )");

                // Parameter order follows the placeholders: del_flg, content_id, grade, class,
                // number, nendo.
                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter() {
                                ParameterName = "del_flg",
                                DbType = System.Data.DbType.Byte,
                                Value = 0
                });
                paramList.Add(new SqlParameter() {
                                ParameterName = "content_id",
                                DbType = System.Data.DbType.String,
                                Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = number
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = commonInfo.Nendo
                });

                var conn = CommonUtil.GetLocalHistoryDbConnection();
                var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);

                return json;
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
        /// 登録・更新
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int SaveHistory(DbConnection conn,string contentId, LearningHistory model,bool isServer)
        {
            // Converts the model's numeric key fields to strings and forwards them to the full
            // overload. model.StudyDate is not passed, because the full overload derives the study
            // date from StartDateTime itself.
            return SaveHistory(conn, contentId, model.Grade.ToString(), model.Class.ToString(), model.Number.ToString(),
                               model.StartDateTime, model.AnswerDateTime,model.Period,model.Data,model.DataType.ToString(), model.FileInfo, model.SyncFlg, model.CreateDatetime, model.UpdateDatetime,isServer);
        }
        /// <summary>
        /// 登録・更新
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int SaveHistory(DbConnection conn, string contentId, string grade, string clazz, string number, 
                               string startDateTime, string ansserDateTime,string period, string data,string dataType,
                               string fileInfo, int syncFlg, string createDateTime, string updateDateTime, bool isServer)
        {
            // Always inserts a new row; it never updates an existing one. It returns the affected
            // row count from DBUtil.
            try
            {
                logger.Start();
                var commonInfo = CommonUtil.GetCommonInfo();

                // history_flg is 1 normally and becomes 0 when history is switched off or the
                // terminal type is 2, which the inline note marks as the teacher PC.
                int historyFlg = 1;
                if (commonInfo.HistoryType == (int)PFConstants.HistoryTypes.No)
                {
                    historyFlg = 0;
                }
                if (commonInfo.TerminalType == 2) {
                    historyFlg = 0;//講師PC
                }

                //登録・更新
                var studyDate = string.Empty;
                // The study date is taken only from a start time of exactly 19 characters, such as
                // the "yyyy/MM/dd HH:mm:ss" form. Its first 10 characters give "yyyy/MM/dd". Any
                // other length leaves the study date empty, so the column is left out.
                if (!string.IsNullOrEmpty(startDateTime) && startDateTime.Length == 19)
                {
                    studyDate = startDateTime.Substring(0, 10);
                }
                // key_seq numbers the rows that share one logical key. For example, if rows with
                // key_seq 1 and 3 exist, this row gets 4.
                var keySeq = GetKeySeq(conn, contentId, grade, clazz, number, studyDate, period, dataType, commonInfo.Nendo);

                var paramList = new List<DbParameter>();
                var strBuilder = new StringBuilder();
                strBuilder.AppendLine("INSERT INTO t_learning_history (");
                strBuilder.AppendLine("    key_seq");
                strBuilder.AppendLine("   ,content_id");
                strBuilder.AppendLine("   ,grade");
                strBuilder.AppendLine("   ,class");
                strBuilder.AppendLine("   ,number");
                // Study date, start time, answer time and data type are optional. Each appears in
                // the column list, the placeholder list and the parameter list under the same
                // condition. All three lists must stay aligned, or values would land in the wrong
                // columns.
                if (!string.IsNullOrEmpty(studyDate)) {
                    strBuilder.AppendLine("   ,study_date");
                 }
                if (!string.IsNullOrEmpty(startDateTime)) {
                    strBuilder.AppendLine("   ,start_datetime");
                }
                if (!string.IsNullOrEmpty(ansserDateTime))
                {
                    strBuilder.AppendLine("   ,answer_datetime");
                }

                strBuilder.AppendLine("   ,period");
                strBuilder.AppendLine("   ,nendo");
                if (!string.IsNullOrEmpty(dataType))
                {
                    strBuilder.AppendLine("   ,data_type");
                }
                strBuilder.AppendLine("   ,data");
                strBuilder.AppendLine("   ,history_flg");
                strBuilder.AppendLine("   ,file_info");
                strBuilder.AppendLine("   ,sync_flg");
                strBuilder.AppendLine("   ,del_flg");
                strBuilder.AppendLine("   ,create_datetime");
                strBuilder.AppendLine("   ,update_datetime");
                strBuilder.AppendLine(") VALUES (");
                strBuilder.AppendLine("?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                if (!string.IsNullOrEmpty(studyDate)) {
                    strBuilder.AppendLine(",?");
                }
                if (!string.IsNullOrEmpty(startDateTime))
                {
                    strBuilder.AppendLine(",?");
                }
                if (!string.IsNullOrEmpty(ansserDateTime))
                {
                    strBuilder.AppendLine(",?");
                }
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                if (!string.IsNullOrEmpty(dataType))
                {
                    strBuilder.AppendLine(",?");
                }
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(",?");
                strBuilder.AppendLine(")");

                paramList.Add(new SqlParameter()
                {
                    ParameterName = "keySeq",
                    DbType = System.Data.DbType.Int32,
                    Value = keySeq
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = number
                });
                if (!string.IsNullOrEmpty(studyDate)) {
                    paramList.Add(new SqlParameter() {
                        ParameterName = "study_date",
                        DbType = System.Data.DbType.String,
                        Value = studyDate
                    });
                 }
                if (!string.IsNullOrEmpty(startDateTime))
                {
                    paramList.Add(new SqlParameter() {
                        ParameterName = "start_datetime",
                        DbType = System.Data.DbType.String,
                        Value = startDateTime
                    });
                }
                if (!string.IsNullOrEmpty(ansserDateTime))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "answer_datetime",
                        DbType = System.Data.DbType.String,
                        Value = ansserDateTime
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period",
                    DbType = System.Data.DbType.String,
                    Value = period
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.String,
                    Value = commonInfo.Nendo
                });
                if (!string.IsNullOrEmpty(dataType))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "data_type",
                        DbType = System.Data.DbType.String,
                        Value = dataType
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data",
                    DbType = System.Data.DbType.String,
                    Value = data
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "history_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = historyFlg
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "file_info",
                    DbType = System.Data.DbType.String,
                    Value = fileInfo
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = syncFlg
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "create_datetime",
                    DbType = System.Data.DbType.String,
                    Value = createDateTime
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = updateDateTime
                });

                // Callers writing during sync, such as SyncServerToLocal, pass isServer false and
                // use the plain execute. isServer true routes the same statement through DBUtil's
                // locking variant.
                if (isServer) {
                    return DBUtil.ExecuteNonQueryWithLock(conn, strBuilder.ToString(), paramList);
                }
                return DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);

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
        /// アップデート
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public int UpdateHistory(DbConnection conn,string contentId, LearningHistory model,string ServerDbName)
        {
            // Overwrites the payload, file info, flags, timestamps and year of the rows that match
            // the model's key. It is used for the local table (ServerDbName "") and for the
            // attached server table ("insdb").
            try
            {
                logger.Start();
                var commonInfo = CommonUtil.GetCommonInfo();

                var strBuilder = new StringBuilder();
                // A non-empty name is used as a schema prefix. For example, "insdb" gives "UPDATE
                // insdb.t_learning_history", which reaches the server file that
                // UpdateServerHistory attached to this connection.
                if (ServerDbName == "")
                {
                    strBuilder.AppendLine("UPDATE t_learning_history ");
                } else
                {
                    strBuilder.AppendLine("UPDATE " + ServerDbName + ".t_learning_history ");
                }
                
                strBuilder.AppendLine(" SET");
                strBuilder.AppendLine("   data = ?");
                strBuilder.AppendLine("  ,file_info = ?");
                strBuilder.AppendLine("  ,sync_flg = ?");
                strBuilder.AppendLine("  ,del_flg = ?");
                strBuilder.AppendLine("  ,create_datetime = ?");
                strBuilder.AppendLine("  ,update_datetime = ?");
                strBuilder.AppendLine("  ,nendo = ?");
                strBuilder.AppendLine(" WHERE ");
                strBuilder.AppendLine("     content_id = ? ");
                strBuilder.AppendLine(" AND grade = ? ");
                strBuilder.AppendLine(" AND class = ? ");
                strBuilder.AppendLine(" AND number = ? ");
                // A key time column is only filtered when the model carries a value for it. An
                // empty study date, start time or answer time therefore widens the match to rows
                // with any value there.
                if (!string.IsNullOrEmpty(model.StudyDate))
                {
                    strBuilder.AppendLine(" AND study_date = ? ");
                }
                if (!string.IsNullOrEmpty(model.StartDateTime))
                {
                    strBuilder.AppendLine(" AND start_datetime = ? ");
                }
                if (!string.IsNullOrEmpty(model.AnswerDateTime))
                {
                    strBuilder.AppendLine(" AND answer_datetime = ? ");
                }
                strBuilder.AppendLine(" AND period = ? ");
                strBuilder.AppendLine(" AND data_type = ? ");

                var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                var paramList = new List<DbParameter>();
                // The SET values come first and the WHERE values after them, in placeholder order.
                // The three optional WHERE values are added under the same conditions that added
                // their clauses.
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data",
                    DbType = System.Data.DbType.String,
                    Value = model.Data
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "file_info",
                    DbType = System.Data.DbType.String,
                    Value = model.FileInfo
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = model.SyncFlg
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = model.DelFlg
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "create_datetime",
                    DbType = System.Data.DbType.String,
                    Value = model.CreateDatetime
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = model.UpdateDatetime
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Nendo
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Class
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Number
                });
                if (!string.IsNullOrEmpty(model.StudyDate))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "study_date",
                        DbType = System.Data.DbType.String,
                        Value = model.StudyDate
                    });
                }
                if (!string.IsNullOrEmpty(model.StartDateTime))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "start_datetime",
                        DbType = System.Data.DbType.String,
                        Value = model.StartDateTime
                    });
                }
                if (!string.IsNullOrEmpty(model.AnswerDateTime))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "answer_datetime",
                        DbType = System.Data.DbType.String,
                        Value = model.AnswerDateTime
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period",
                    DbType = System.Data.DbType.String,
                    Value = model.Period
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data_type",
                    DbType = System.Data.DbType.String,
                    Value = model.DataType
                });

                return DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);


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
        /// 削除データ同期
        /// サーバ更新後(IsServerFlag ： True)
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public int UpdateSyncFlgForDelete(DbConnection conn, LearningHistory model)
        {
            // Marks one row as synced after its deletion reached the server, matching it by
            // key_seq plus every key column and the year. It uses DBUtil's locking execute.
            try
            {
                logger.Start();
                var commonInfo = CommonUtil.GetCommonInfo();

                var strBuilder = new StringBuilder();
                // Every key column is compared with =, so the model must carry exactly the values
                // stored in the row. A column stored as NULL is never matched by =.
                strBuilder.AppendLine("UPDATE t_learning_history ");

                strBuilder.AppendLine(" SET");
                strBuilder.AppendLine("   sync_flg = ?");
                strBuilder.AppendLine("  ,update_datetime = ?");
                strBuilder.AppendLine(" WHERE ");
                strBuilder.AppendLine("     key_seq = ? ");
                strBuilder.AppendLine(" AND content_id = ? ");
                strBuilder.AppendLine(" AND grade = ? ");
                strBuilder.AppendLine(" AND class = ? ");
                strBuilder.AppendLine(" AND number = ? ");
                strBuilder.AppendLine(" AND study_date = ? ");
                strBuilder.AppendLine(" AND start_datetime = ? ");
                strBuilder.AppendLine(" AND answer_datetime = ? ");
                strBuilder.AppendLine(" AND period = ? ");
                strBuilder.AppendLine(" AND data_type = ? ");
                strBuilder.AppendLine(" AND nendo = ? ");

                var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                var paramList = new List<DbParameter>();
                // sync_flg is fixed at 1, and update_datetime comes from the model instead of the
                // clock.
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 1
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = model.UpdateDatetime
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "key_seq",
                    DbType = System.Data.DbType.Int32,
                    Value = model.KeySeq
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = model.ContentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Class
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Number
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "study_date",
                    DbType = System.Data.DbType.String,
                    Value = model.StudyDate
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "start_datetime",
                    DbType = System.Data.DbType.String,
                    Value = model.StartDateTime
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "answer_datetime",
                    DbType = System.Data.DbType.String,
                    Value = model.AnswerDateTime
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period",
                    DbType = System.Data.DbType.String,
                    Value = model.Period
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data_type",
                    DbType = System.Data.DbType.String,
                    Value = model.DataType
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = model.Nendo
                });

                return DBUtil.ExecuteNonQueryWithLock(conn, strBuilder.ToString(), paramList);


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
        /// 履歴を更新　２重登録防止機能
        /// ⇒複数データを1データに統合
        /// </summary>
        /// <returns></returns>
        public int UpdateHistoryAggregate(string contentId, string grade, string clazz, string number,
                               string period, string data, string fileInfo, string studyDate,
                               string startDateTime, string answerDateTime)
        {
            // Keeps one data_type 2 row per learner, content, period and exact time triple. It
            // updates that row when exactly one exists and inserts a new one otherwise, for
            // repeated saves of the same record.
            try
            {
                logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();

                // Same history_flg rule as in SaveHistory: 0 when history is off or on a type 2
                // terminal.
                int historyFlg = 1;
                if (commonInfo.HistoryType == (int)PFConstants.HistoryTypes.No)
                {
                    historyFlg = 0;
                }
                if (commonInfo.TerminalType == 2)
                {
                    historyFlg = 0;//講師PC
                }
                
                var conn = CommonUtil.GetLocalHistoryDbConnection();

                //Select文組み立て
                var strBuilder = new StringBuilder();
                // Searches live rows of data type 2 for this learner, content and year. Unlike
                // ExecuteLoadHistoryQuery, an empty study date, start time or answer time here
                // requires NULL in that column instead of dropping the filter. This makes the
                // lookup find exactly the row the insert branch would create.
                strBuilder.AppendLine("SELECT ");
                strBuilder.AppendLine("    * ");
                strBuilder.AppendLine(" FROM t_learning_history ");
                strBuilder.AppendLine("WHERE ");
                strBuilder.AppendLine("    del_flg = ? ");
                strBuilder.AppendLine("AND content_id = ? ");
                strBuilder.AppendLine("AND data_type = ? ");
                strBuilder.AppendLine("AND grade = ? ");
                strBuilder.AppendLine("AND class = ? ");
                strBuilder.AppendLine("AND number = ? ");
                strBuilder.AppendLine("AND nendo = ? ");
                // An empty period is the only empty argument that removes its filter, so such a
                // call can match rows of any period.
                if (!string.IsNullOrEmpty(period))
                {
                    strBuilder.AppendLine("AND period = ? ");
                }
                if (!string.IsNullOrEmpty(studyDate))
                {
                    strBuilder.AppendLine("AND study_date = ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND study_date IS NULL ");
                }
                if (!string.IsNullOrEmpty(startDateTime))
                {
                    strBuilder.AppendLine("AND start_datetime = ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND start_datetime IS NULL ");
                }
                if (!string.IsNullOrEmpty(answerDateTime))
                {
                    strBuilder.AppendLine("AND answer_datetime = ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND answer_datetime IS NULL ");
                }
                // Parameter order: del_flg, content_id, data_type, grade, class, number, nendo,
                // then the optional period and times in the order their clauses were appended.
                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter() {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                /** 受講記録は常に授業記録ファイルを履歴記録する。
                 */
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data_type",
                    DbType = System.Data.DbType.String,
                    Value = 2
                });

                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = number
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = commonInfo.Nendo
                });
                if (!string.IsNullOrEmpty(period))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "period",
                        DbType = System.Data.DbType.String,
                        Value = period
                    });
                }
                if (!string.IsNullOrEmpty(studyDate))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "study_date",
                        DbType = System.Data.DbType.String,
                        Value = studyDate
                    });
                }
                if (!string.IsNullOrEmpty(startDateTime))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "start_datetime",
                        DbType = System.Data.DbType.String,
                        Value = startDateTime
                    });
                }
                if (!string.IsNullOrEmpty(answerDateTime))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "answer_datetime",
                        DbType = System.Data.DbType.String,
                        Value = answerDateTime
                    });
                }
                var historyList = new List<LearningHistory>();

                string json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);
                // An empty result leaves historyList empty, which leads to the insert branch
                // below.
                if (!string.IsNullOrEmpty(json))//履歴が存在する場合
                {
                    historyList = CommonUtil.ConvertJson2EntityList<LearningHistory>(json);
                }

                strBuilder = new StringBuilder();
                int ret = 0;
                // With exactly one match, that row is updated by seq. With zero matches, or with
                // two or more, the else branch inserts another row.
                if (historyList.Count == 1)//履歴が１件の場合(更新)
                {
                    strBuilder.AppendLine("UPDATE t_learning_history ");

                    strBuilder.AppendLine(" SET ");
                    strBuilder.AppendLine("    data = ?");
                    strBuilder.AppendLine("   ,file_info = ?");
                    strBuilder.AppendLine("   ,sync_flg = ?");
                    strBuilder.AppendLine("   ,update_datetime = ?");
                    strBuilder.AppendLine(" WHERE ");
                    strBuilder.AppendLine("    seq = ?");

                    // The update sets sync_flg back to 0 so the change is pushed again. It also
                    // stamps update_datetime with the current time, which UpdateServerHistory
                    // compares to decide whether the server copy is older.
                    var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                    paramList = new List<DbParameter>();
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "data",
                        DbType = System.Data.DbType.String,
                        Value = data
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "file_info",
                        DbType = System.Data.DbType.String,
                        Value = fileInfo
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "sync_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = 0
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "update_datetime",
                        DbType = System.Data.DbType.String,
                        Value = sysDate
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "seq",
                        DbType = System.Data.DbType.Int64,
                        Value = historyList[0].Seq
                    });
                }
                else//履歴が無い場合(新規登録)
                {
                    // The key sequence is taken with an empty study date and data type "2". Rows
                    // of any study date therefore count toward the next key_seq.
                    var keySeq = GetKeySeq(conn, contentId, grade, clazz, number, String.Empty, period, "2", commonInfo.Nendo);

                    strBuilder.AppendLine("INSERT INTO t_learning_history (");
                    strBuilder.AppendLine("    key_seq");
                    strBuilder.AppendLine("   ,content_id");
                    strBuilder.AppendLine("   ,grade");
                    strBuilder.AppendLine("   ,class");
                    strBuilder.AppendLine("   ,number");
                    strBuilder.AppendLine("   ,study_date");
                    strBuilder.AppendLine("   ,start_datetime");
                    strBuilder.AppendLine("   ,answer_datetime");
                    strBuilder.AppendLine("   ,period");
                    strBuilder.AppendLine("   ,data_type");
                    strBuilder.AppendLine("   ,data");
                    strBuilder.AppendLine("   ,history_flg");
                    strBuilder.AppendLine("   ,file_info");
                    strBuilder.AppendLine("   ,sync_flg");
                    strBuilder.AppendLine("   ,del_flg");
                    strBuilder.AppendLine("   ,create_datetime");
                    strBuilder.AppendLine("   ,update_datetime");
                    strBuilder.AppendLine("   ,nendo");
                    strBuilder.AppendLine(") VALUES (");
                    strBuilder.AppendLine("?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(",?");
                    strBuilder.AppendLine(")");

                    var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                    paramList = new List<DbParameter>();
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "key_seq",
                        DbType = System.Data.DbType.Int32,
                        Value = keySeq
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = System.Data.DbType.String,
                        Value = contentId
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = grade
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "class",
                        DbType = System.Data.DbType.Int32,
                        Value = clazz
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "number",
                        DbType = System.Data.DbType.Int32,
                        Value = number
                    });
                    // Empty time values are stored as DBNull rather than as empty strings. The IS
                    // NULL lookup above can then find this row on the next call with the same
                    // empty arguments.
                    if (string.IsNullOrEmpty(studyDate))
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "study_date",
                            DbType = System.Data.DbType.String,
                            Value = DBNull.Value
                        });
                    }
                    else
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "study_date",
                            DbType = System.Data.DbType.String,
                            Value = studyDate
                        });
                    }
                    if (string.IsNullOrEmpty(startDateTime))
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "start_datetime",
                            DbType = System.Data.DbType.String,
                            Value = DBNull.Value
                        });
                    }
                    else
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "start_datetime",
                            DbType = System.Data.DbType.String,
                            Value = startDateTime
                        });
                    }
                    if (string.IsNullOrEmpty(answerDateTime))
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "answer_datetime",
                            DbType = System.Data.DbType.String,
                            Value = DBNull.Value
                        });
                    }
                    else
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "answer_datetime",
                            DbType = System.Data.DbType.String,
                            Value = answerDateTime
                        });
                    }
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "period",
                        DbType = System.Data.DbType.String,
                        Value = period
                    });

                    /** 自動保存は授業記録ファイルなので、メニュー状態の記録しない
                     */
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "data_type",
                        DbType = System.Data.DbType.String,
                        Value = 2
                    });

                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "data",
                        DbType = System.Data.DbType.String,
                        Value = data
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "history_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = historyFlg
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "file_info",
                        DbType = System.Data.DbType.String,
                        Value = fileInfo
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "sync_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = 0
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "del_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = 0
                    });
                    // A new row gets the same timestamp for creation and update.
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "create_datetime",
                        DbType = System.Data.DbType.String,
                        Value = sysDate
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "update_datetime",
                        DbType = System.Data.DbType.String,
                        Value = sysDate
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "nendo",
                        DbType = System.Data.DbType.String,
                        Value = commonInfo.Nendo
                    });
                }

                if (strBuilder.Length != 1)
                {
                    ret = DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);
                }
                return ret;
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
        /// 履歴データにつけるキーをContentID＋学年＋クラス＋番号＋学習年月で生成
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string GetSyncStatusDicKey(string contentId, LearningHistory model)
        {
            // Builds the key from the model's own fields, including its StudyDate. The dictionary
            // that uses the key is not shown here.
            return GetSyncStatusDicKey(contentId, model.Grade.ToString(), model.Class.ToString(), model.Number.ToString(), model.StudyDate, model.Period, model.DataType.ToString());
        }
        /// <summary>
        /// 履歴データにつけるキーをContentID＋学年＋クラス＋番号＋学習年月で生成
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        /// <param name="studyDate"></param>
        /// <returns></returns>
        public string GetSyncStatusDicKey(string contentId, string grade, string clazz, string number, string studyDate, string period, string dataType)
        {
            // Joins the seven parts with dashes. For example, content "C1", grade "3", class "2",
            // number "15", an empty study date, period "1" and data type "2" give
            // "C1-3-2-15--1-2"; an empty part leaves two dashes side by side.
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}", contentId, grade, clazz, number, studyDate, period, dataType);
        }
        /// <summary>
        /// Returns JSON that names either the requested image or, when that file cannot be opened
        /// for reading, the loading image, with isLoading telling the caller which one it got.
        /// </summary>
        public string GetImageForHistory(string imgFilePath, string loadingImgFilePath)
        {
            try
            {
                logger.Start();
                ImageFileInfo imageFileInfo = new ImageFileInfo();

                loadingImgFilePath = loadingImgFilePath.Replace("file:///", "").Replace("/", "\\");

                try
                {
                    // Opening the file for read and closing it at once is the whole check. A
                    // missing, locked or inaccessible file throws, and the catch below switches to
                    // the loading image.
                    using (FileStream fs = new FileStream(imgFilePath, FileMode.Open, FileAccess.Read))
                    {

                    }
                    imageFileInfo.FilePath = imgFilePath;
                    imageFileInfo.isLoading = false;
                }
                catch (Exception ex)
                {
                    logger.Error("データが取得できないため、ローディング中画像を返します。", ex);
                    imageFileInfo.FilePath = loadingImgFilePath;
                    imageFileInfo.isLoading = true;

                }

                return CommonUtil.ConvertEntity2Json< ImageFileInfo>(imageFileInfo);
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
        /// ローカルデータ→サーバ データを一定間隔で同期
        /// </summary>
        /// <param name="interval"></param>
        public void SyncLocalToServerByInterval(int interval) {
            // Starts a background loop that pushes local changes every interval seconds until
            // StopSyncLocalToServer is called. The method returns as soon as the loop is started.
            try {
                logger.Start();
                this.isStopSyncLocalToServer = false;
                Task.Factory.StartNew(() => {
                    while (!this.isStopSyncLocalToServer) {
                        try {
                            // The first push runs at once and each later one runs after the sleep.
                            // Exceptions are dropped so that one failed push does not end the
                            // loop.
                            SyncLocalToServer();
                        }
                        catch (Exception) {
                            // エラーはSyncLocalToServerで出力済み。次の間隔で再び同期する
                        }
                        // interval is in seconds. For example, 60 sleeps 60000 ms between runs.
                        System.Threading.Thread.Sleep(interval * 1000);
                    }
                });
            }
            catch (Exception ex) {
                logger.Error(ex);
                throw ex;
            }
            finally {
                logger.End();
            }
        }
        /// <summary>
        /// ローカル領域肥大化防止の為、一定間隔で超過したキャパシティ分削除
        /// </summary>
        public void DeleteLocalFileExceedsCapacityByInterval(int interval) {
            // Starts an endless background loop that trims synced local files to the configured
            // capacity. It has no stop flag.
            try {
                logger.Start();

                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        // The loop sleeps before each trim, so the first trim happens one interval
                        // after start.
                        Thread.Sleep(interval * 1000);
                        DeleteLocalFileExceedsCapacity();
                    }
                });
            }
            catch (Exception ex) {
                logger.Error(ex);
                throw ex;
            }
            finally {
                logger.End();
            }
        }
        /// <summary>
        /// Only sets the flag. A push already in progress finishes, and the loop ends when it next
        /// tests the flag after its sleep.
        /// </summary>
        public void StopSyncLocalToServer() {
            this.isStopSyncLocalToServer = true;
        }

        /// <summary>
        /// 学習履歴のローカル→サーババージョン
        /// </summary>
        public bool SyncLocalToServer() 
        {
            // Pushes every learner who has unsynced local rows into that learner's server database
            // file. It returns true when done or when there is nothing to do, and false when
            // skipped or on a KbnException.
            try
            {
                logger.Start();
                if (this.isSyncLocalToServer == true)
                {
                    logger.Info("現在同期中のため、スキップします。");
                    return false;
                }
                // The flag is set before the configuration checks below, and the finally block
                // clears it. Even the early true returns leave the flag false.
                this.isSyncLocalToServer = true;

                //ローカルDBコネクション取得
                var commoninfo = CommonUtil.GetCommonInfo();
                if (commoninfo.HistoryType == (int)PFConstants.HistoryTypes.No)
                {//機能が利用不可
                    return true;
                }
                //サーバー保存設定のみ有効
                if ( (int)PFConstants.HistorySaveTypes.Server != commoninfo.HistorySaveType)
                {
                    // The push happens only in server-save mode. Local-save mode keeps everything
                    // in the local table and reports success.
                    return true;
                }

                var localConn = CommonUtil.GetLocalHistoryDbConnection();

                //t_learning_history→未同期(sync_flg=0)のユーザー
                var unsyncUserList =  GetUnsyncUserList(localConn);
                // An empty result means no row has sync_flg 0.
                if (string.IsNullOrEmpty(unsyncUserList))
                {//同期対象無
                    return true;
                }
                var userHistoryList = CommonUtil.ConvertJson2EntityList<LearningHistory>(unsyncUserList);

                var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");
                int cnt = 0;

                foreach (var item in userHistoryList)
                {
                    
                    string UserDbPath;

                    // Learner files live in a folder beside HistorySavePath, named by two-digit
                    // grade and class. For example, grade 3 class 12 gives the folder "0312",
                    // holding kbnHistory<number>.db.
                    UserDbPath = Path.GetDirectoryName(commoninfo.HistorySavePath);
                    UserDbPath = UserDbPath + Path.DirectorySeparatorChar + item.Grade.ToString("00") + item.Class.ToString("00");

                    //ファイルの存在チェック＋なければ新規作成
                    if (!Directory.Exists(UserDbPath))
                    {
                        Directory.CreateDirectory(UserDbPath);
                    }
                    // A learner without a server file gets a copy of the template kbnHistory.db,
                    // overwriting if needed.
                    if (!File.Exists(UserDbPath + "\\kbnHistory" + item.Number + ".db"))
                    {
                        string dbPath = CommonUtil.GetFullPathForPF("..\\..\\Database\\kbnHistory.db");
                        File.Copy(dbPath,UserDbPath + "\\kbnHistory" + item.Number + ".db", true);

                        FileInfo dbCopyFile = new FileInfo(UserDbPath + "\\kbnHistory" + item.Number + ".db");
                        // The copy can carry the template's read-only attribute. Setting Normal
                        // lets the attached file accept the inserts and updates that follow.
                        if ((dbCopyFile.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            dbCopyFile.Attributes = FileAttributes.Normal;
                        }
                    }

                    // Waits as long as another terminal holds this learner's lock, retrying after
                    // HistoryDbAccessSleepTime each time. There is no retry limit, so a lock that
                    // is never released keeps this loop waiting.
                    while (true)
                    {                    
                        //ロックファイルを作成する
                        if (CommonUtil.EditLockFile(UserDbPath, item.Number, true))
                        {
                            // Inserts run before updates, and each step attaches and detaches the
                            // server file itself. The finally block releases the lock file even
                            // when either step throws.
                            try
                            {
                                //ローカルからサーバーに新規登録・更新
                                InsertServerHistory(localConn, UserDbPath + Path.DirectorySeparatorChar + "kbnHistory" + item.Number + ".db", item.Grade, item.Class, item.Number);
                                UpdateServerHistory(localConn, UserDbPath + Path.DirectorySeparatorChar + "kbnHistory" + item.Number + ".db", item.Grade, item.Class, item.Number);
                            }
                            finally
                            {
                                CommonUtil.EditLockFile(UserDbPath, item.Number, false);
                            }
                            break;
                        }
                        else
                        {//ロックがかかっている場合は、再チェック
                            Thread.Sleep(CommonUtil.GetPlatformSetting(false).HistoryDbAccessSleepTime);
                        }

                    }

                    //同期済み設定UPDATE(対応ユーザーのみ)

                    UpdateLocalSyncFlg(localConn, 1, sysDate, item.Grade, item.Class, item.Number, item.Nendo);
                    cnt++;

                    // Logs progress as learners done out of learners found, for example "3件/5件".
                    logger.Info(string.Format("学習履歴を同期しました。DB:{0}件/{1}件", cnt, userHistoryList.Count));
                }
                return true;
            }
            catch (KbnException kEx)
            {
                logger.Warn(kEx.Message);
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
                this.isSyncLocalToServer = false;
            }

        }

        /// <summary>
        /// 学習履歴の全件削除
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllLearningHistory()
        {
            // Logically deletes every live row in the local table, then clears the history folders
            // on a background task. It returns false on any error instead of throwing.
            try
            {
                logger.Start();

                bool result = true;


                var comInfo = CommonUtil.GetCommonInfo();

                string sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                //学習履歴のコネクション
                var LerningHistoryConn = CommonUtil.GetLocalHistoryDbConnection();
                if (LerningHistoryConn == null)
                {
                    return false;
                }

                //学習履歴削除処理
                var strBuilder = new StringBuilder();
                // sync_flg is reset to 0 together with del_flg 1, so the mass deletion is pushed
                // to the server files on the next sync.
                strBuilder.AppendLine("UPDATE ");
                strBuilder.AppendLine(" t_learning_history ");
                strBuilder.AppendLine("SET ");
                strBuilder.AppendLine(" sync_flg = ? ");
                strBuilder.AppendLine(",del_flg = ? ");
                strBuilder.AppendLine(",update_datetime = ? ");
                strBuilder.AppendLine("WHERE ");
                strBuilder.AppendLine(" del_flg = ? ");

                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 1
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysDate
                });
                // The fourth value fills the WHERE del_flg = ? placeholder, so only rows still
                // live are touched.
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg2",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });

                int res = DBUtil.ExecuteNonQueryWithLock(LerningHistoryConn, strBuilder.ToString(), paramList);

                // With an empty content id, DeleteHistoryFolder removes the folder containing
                // HistorySavePath in server mode. In local mode it removes the whole HistoryData
                // folder, since Path.Combine ignores the empty last part.
                Task.Factory.StartNew(() =>
                {
                    DeleteHistoryFolder(comInfo, String.Empty);
                });

                return result;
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

        }

        /// <summary>
        /// 学習履歴の削除
        /// </summary>
        /// <returns></returns>
        public bool DeleteLearningHistory(string contentId, string grade)
        {
            // Logically deletes the history of a content (and grade) that is being removed, plus
            // the history of contents that share history with it and are no longer installed. It
            // does nothing in server-save mode.
            try
            {
                logger.Start();
                bool result = true;


                string sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");
                var commonInfo = CommonUtil.GetCommonInfo();

                if ((int)PFConstants.HistorySaveTypes.Server == commonInfo.HistorySaveType)
                {
                    return result;
                }
                // If any installed content still shares history with this one, the rows are kept
                // and the method reports success without deleting.
                if (!IsDeleteAllShareLeaningHistoryContent(contentId, grade))
                {
                    return result;
                }
                // These deletes go to the system history database, not to the local history
                // connection used by the load and save methods.
                var systemHistoryConn = CommonUtil.GetSystemHistoryDbConnection();

                if (systemHistoryConn == null)
                {
                    return false;
                }
                DeleteLeaningHistoryByContentDelete(systemHistoryConn, commonInfo, contentId, grade, sysDate);

                // Partner contents are returned only when their install flag is NotInstalled, so
                // installed partners never lose their rows here.
                var shareLearningList = GetShareLeaningHistoryList(contentId,grade);
                foreach (var model in shareLearningList)
                {
                    Console.WriteLine($"contentId:{model.ShareContnetId} grade:{model.ShareContnetGrade}");
                    DeleteLeaningHistoryByContentDelete(systemHistoryConn, commonInfo, model.ShareContnetId, model.ShareContnetGrade.ToString(), sysDate);
                }

                return result;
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
        /// 容量に達するまで最新ローカルファイルを残してそれ以前の疎通済。かつ、他局教材は優先削除ファイルを削除
        /// </summary>
        public void DeleteLocalFileExceedsCapacity() {
            // Deletes the files of synced history rows, oldest first, until the files still listed
            // fit within the configured capacity. Rows still waiting to sync never lose their
            // files.
            try {
                logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();
                // 現在履歴のみを使用
                if (commonInfo.HistoryType == (int)PFConstants.HistoryTypes.No) {
                    return;
                }
                else if ((int)PFConstants.HistorySaveTypes.Local ==  commonInfo.HistorySaveType)
                {
                    return;
                }

                // The capacity setting is in megabytes. For example, 500 gives 500 × 1024 × 1024 =
                // 524288000 bytes, and the L suffix keeps the multiplication in long.
                long capacity = commonInfo.LearningHistoryLocalCapacity * 1024L * 1024L;

                // Only rows with sync_flg 1 are read, ordered by update_datetime ascending, so the
                // flattened file list starts with the least recently updated files.
                List<LearningHistory> fileInfoList = GetFileInfo(CommonUtil.GetLocalHistoryDbConnection(), isSynchronized: true);
                List<FileDetailInfo> fileDetailList = new List<FileDetailInfo>();

                //開いている他局教材の学習履歴は削除しない
                String OpenContentId = BridgeContent.GetInstance().OpenContentId;
                foreach (LearningHistory history in fileInfoList)
                {
                    if (!String.IsNullOrEmpty(history.FileInfo))
                    {
                        bool IsOpenContentHistory = false;
                        if (!String.IsNullOrEmpty(OpenContentId))
                        {
                            // The open content is found by a plain substring search of its id in
                            // the raw file_info JSON. Any row whose JSON mentions that id is kept
                            // entirely.
                            if (history.FileInfo.IndexOf(OpenContentId) > -1)
                            {
                                IsOpenContentHistory = true;
                            }
                        }
                        if (!IsOpenContentHistory)
                        {
                            fileDetailList.AddRange(CommonUtil.ConvertJson2EntityList<FileDetailInfo>(history.FileInfo));
                        }
                    }
                }

                // With nothing to delete, or a total already within capacity, the call returns at
                // once.
                DeleteFileUntilCapacity(capacity, fileDetailList);

            }
            catch (Exception ex) {
                logger.Error(ex);
                throw ex;
            }
            finally {
                logger.End();
            }
        }
        /// <summary>
        /// 強制ログアウトの設定値を確認する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">クラス</param>
        /// <param name="number">番号</param>
        /// <returns>true : 強制ログアウト対象、false : 強制ログアウト対象外</returns>
        public bool IsAlreadyLogin(string contentId, string grade, string clazz, string number)
        {
            // Returns true only when another IP address holds an active login for this learner and
            // content, and no live forced-logout record triggered from this IP exists. Once this
            // terminal has forced the other one out, it is no longer blocked.
            if (!String.IsNullOrEmpty(this.GetLoginInfo(contentId, grade, clazz, number, true, true))) //ログイン中で、かつ、他の端末でログインもしくはログアウトしていない場合
            {
                if (!String.IsNullOrEmpty(this.GetForceLogoutInfo(contentId, grade, clazz, number, false))) //強制ログアウトが実施済みである場合
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// ログイン状態を確認するために、学習者ログイン情報を取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">クラス</param>
        /// <param name="number">番号</param>
        /// <param name="isLogin">ログイン済みか</param>
        /// <param name="isExceptSelfIpAddress">自端末のIPアドレスを除外するか</param>
        /// <returns>ログイン情報</returns>
        public string GetLoginInfo(string contentId, string grade, string clazz, string number, bool isLogin, bool isExceptSelfIpAddress)
        {
            // Returns the matching t_login_info rows as JSON. An empty string means no match, no
            // system database connection, or an empty class.
            try
            {
                logger.Start();

                var ipAddress = CommonUtil.GetIpAddress();

                var conn = CommonUtil.GetSystemHistoryDbConnection();
                if (conn == null)
                {
                    return String.Empty;
                }
                // An empty class ends the lookup early with an empty result, which callers read as
                // "not logged in".
                if (String.IsNullOrEmpty(clazz))
                {
                    return String.Empty;
                }

                var strBuilder = new StringBuilder();
                strBuilder.AppendLine("SELECT ");
                strBuilder.AppendLine(" * ");
                strBuilder.AppendLine("FROM ");
                strBuilder.AppendLine(" t_login_info ");
                strBuilder.AppendLine("WHERE");
                strBuilder.AppendLine(" content_id = ? ");
                strBuilder.AppendLine("AND grade = ? ");
                strBuilder.AppendLine("AND class = ? ");
                // An empty number selects rows whose number is NULL, a class-level login, instead
                // of dropping the filter.
                if (!String.IsNullOrEmpty(number))
                {
                    strBuilder.AppendLine("AND number = ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND number IS NULL ");
                }

                // isLogin false leaves login_flg unfiltered. WriteLoginInfo uses this to find a
                // row for this IP whether it is logged in or out.
                if (isLogin) //isLogin == true　の場合、login_flg = 1で検索する。もしlogin_flgの値で検索する場合、isLogin == false
                {
                    strBuilder.AppendLine("AND login_flg = ? ");
                }

                // true looks for logins from other terminals; false looks for this terminal's own
                // row.
                if (isExceptSelfIpAddress)
                {
                    strBuilder.AppendLine("AND ip_address <> ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND ip_address = ? ");
                }

                // Parameter order matches the optional clauses. number and login_flg are added
                // only when their clauses were appended, while ip_address is always last.
                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter() {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String, 
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                if (!String.IsNullOrEmpty(number))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "number",
                        DbType = System.Data.DbType.Int32,
                        Value = number
                    });
                }
                if (isLogin)
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "login_flg",
                        DbType = System.Data.DbType.Int32,
                        Value = 1 //ログイン済
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "ip_address",
                    DbType = System.Data.DbType.String,
                    Value = ipAddress
                });

                string resultJson = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);
                return resultJson;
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
        /// 強制ログアウトにより、PF上表示されているすべてのコンテンツを閉じる(学習終了処理)
        /// </summary>
        /// <param name="interval">確認間隔（秒）</param>
        public void CheckAndForceLogoutByMultipleLoginByInterval(int interval)
        {
            // Starts an endless background loop that checks every interval seconds whether another
            // terminal forced this learner out of the open content. If so, it runs the logout
            // script and retires the record.
            try
            {
                logger.Start();
                // These locals are captured by the loop and persist across its iterations.
                // commonInfo is re-read only on the first pass or when the open content changes.
                string contentId = String.Empty;
                string oldContentId = String.Empty;
                CommonInfo commonInfo = null;

                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        try
                        {
                            contentId = BridgeContent.GetInstance().OpenContentId;
                            if (!String.IsNullOrEmpty(contentId))
                            {
                                if (commonInfo == null || contentId != oldContentId)
                                {
                                    commonInfo = CommonUtil.GetCommonInfo();
                                }
                                // The check needs history on (HistoryType 1), server-save mode,
                                // and a live forced-logout record for this learner that was
                                // triggered from a different IP address.
                                if (commonInfo.HistoryType == 1//サーバー保存状態
                                    && commonInfo.HistorySaveType == (int)PFConstants.HistorySaveTypes.Server //学習履歴を共有
                                    && !String.IsNullOrEmpty(GetForceLogoutInfo(contentId, commonInfo.Grade, commonInfo.Clazz, commonInfo.Number, true)))
                                {
                                    // The record is marked deleted right after the script runs, so
                                    // the same forced logout fires only once.
                                    BridgeContent.GetInstance().ExecuteForceLogoutScript();
                                    this.DeleteForceLogoutInfo(contentId, commonInfo.Grade, commonInfo.Clazz, commonInfo.Number);
                                }
                                oldContentId = contentId;
                            }
                        }
                        catch (Exception)
                        {
                            // 監視を続け、次の間隔で再び確認する
                        }
                        System.Threading.Thread.Sleep(interval * 1000);
                    }
                });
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
        /// 強制ログアウトの実施有無を確認する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">クラス</param>
        /// <param name="number">番号</param>
        /// <param name="isExceptSelfIpAddress">自端末のIPアドレスを除外するか</param>
        /// <returns>強制ログアウト情報</returns>
        public string GetForceLogoutInfo(string contentId, string grade, string clazz, string number, bool isExceptSelfIpAddress)
        {
            // Returns live (del_flg 0) t_force_logout rows for this learner as JSON.
            // isExceptSelfIpAddress true finds records triggered by other terminals, and false
            // finds those triggered here.
            try
            {
                logger.Start();

                var ipAddress = CommonUtil.GetIpAddress();

                var conn = CommonUtil.GetSystemHistoryDbConnection();
                if (conn == null)
                {
                    return String.Empty;
                }
                // As in GetLoginInfo, an empty class or a missing connection gives an empty result
                // rather than a query.
                if (String.IsNullOrEmpty(clazz))
                {
                    return String.Empty;
                }

                var strBuilder = new StringBuilder();
                strBuilder.AppendLine("SELECT ");
                strBuilder.AppendLine(" * ");
                strBuilder.AppendLine("FROM ");
                strBuilder.AppendLine(" t_force_logout ");
                strBuilder.AppendLine("WHERE");
                strBuilder.AppendLine(" content_id = ? ");
                strBuilder.AppendLine("AND grade = ? ");
                strBuilder.AppendLine("AND class = ? ");
                if (!String.IsNullOrEmpty(number))
                {
                    strBuilder.AppendLine("AND number = ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND number IS NULL ");
                }
                if (isExceptSelfIpAddress)
                {
                    strBuilder.AppendLine("AND trigger_ip_address <> ? ");
                }
                else
                {
                    strBuilder.AppendLine("AND trigger_ip_address = ? ");
                }
                strBuilder.AppendLine("AND del_flg = ? ");

                // trigger_ip_address and del_flg always come last, after the optional number,
                // matching the clause order.
                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                if (!String.IsNullOrEmpty(number))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "number",
                        DbType = System.Data.DbType.Int32,
                        Value = number
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "trigger_ip_address",
                    DbType = System.Data.DbType.String,
                    Value = ipAddress
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.String,
                    Value = 0
                });

                string resultJson = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);
                return resultJson;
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
        /// ログインした学習者情報及びログアウトした学習者情報を記録する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">クラス</param>
        /// <param name="number">番号</param>
        /// <param name="isLogin">ログインしたか、ログアウトしたか</param>
        /// <returns></returns>
        public int WriteLoginInfo(string contentId, string grade, string clazz, string number, bool isLogin)
        {
            // Records a login or logout for this learner from this terminal's IP. It inserts the
            // row on first use and updates it afterwards, so each learner has one row per IP
            // address.
            try
            {
                logger.Start();

                var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");
                var ipAddress = CommonUtil.GetIpAddress();

                var conn = CommonUtil.GetSystemHistoryDbConnection();
                if (conn == null)
                {
                    return 0;
                }
                if (String.IsNullOrEmpty(clazz))
                {
                    return 0;
                }

                // The column name is chosen from two fixed literals, so the concatenated SQL can
                // only name login_datetime or logout_datetime.
                string date = isLogin ? "login_datetime" : "logout_datetime";

                var strBuilder = new StringBuilder();
                var paramList = new List<DbParameter>();

                // The lookup uses isLogin false and this terminal's own IP, so it finds an
                // existing row for this IP in either login state.
                if (String.IsNullOrEmpty(GetLoginInfo(contentId, grade, clazz, number, false, false)))
                {
                    strBuilder.AppendLine("INSERT INTO t_login_info (");
                    strBuilder.AppendLine(" content_id ");
                    strBuilder.AppendLine(",grade ");
                    strBuilder.AppendLine(",class ");
                    // Without a number the column is left out, storing NULL, which the NULL number
                    // lookups in GetLoginInfo expect.
                    if (!String.IsNullOrEmpty(number))
                    {
                        strBuilder.AppendLine(",number ");
                    }
                    strBuilder.AppendLine(",ip_address ");
                    strBuilder.AppendLine(",login_flg ");
                    strBuilder.AppendLine("," + date + " ");
                    strBuilder.AppendLine(" ) VALUES ( ");
                    strBuilder.AppendLine(" ? ");
                    strBuilder.AppendLine(",? ");
                    strBuilder.AppendLine(",? ");
                    if (!String.IsNullOrEmpty(number))
                    {
                        strBuilder.AppendLine(",? ");
                    }
                    strBuilder.AppendLine(",? ");
                    strBuilder.AppendLine(",? ");
                    strBuilder.AppendLine(",? ");
                    strBuilder.AppendLine(" ) ");

                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = System.Data.DbType.String,
                        Value = contentId
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = grade
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "class",
                        DbType = System.Data.DbType.Int32,
                        Value = clazz
                    });
                    if (!String.IsNullOrEmpty(number))
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "number",
                            DbType = System.Data.DbType.Int32,
                            Value = number
                        });
                    }
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "ip_address",
                        DbType = System.Data.DbType.String,
                        Value = ipAddress
                    });
                    // login_flg is 1 for a login and 0 for a logout.
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "login_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = isLogin ? 1 : 0
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = date,
                        DbType = System.Data.DbType.String,
                        Value = sysDate
                    });
                }
                else
                {
                    strBuilder.AppendLine("UPDATE ");
                    strBuilder.AppendLine(" t_login_info ");
                    strBuilder.AppendLine("SET ");
                    strBuilder.AppendLine("    login_flg = ? ");
                    strBuilder.AppendLine("   ," + date + " = ? ");
                    // A fresh login clears the previous logout time, so the row never shows a
                    // logout older than the current login as current.
                    if (isLogin)
                    {
                        strBuilder.AppendLine("   ,logout_datetime = null ");
                    }
                    strBuilder.AppendLine("WHERE ");
                    strBuilder.AppendLine("    content_id = ? ");
                    strBuilder.AppendLine("AND grade = ? ");
                    strBuilder.AppendLine("AND class = ? ");
                    if (!String.IsNullOrEmpty(number))
                    {
                        strBuilder.AppendLine("AND number = ? ");
                    }
                    // The update touches only the row of this terminal's IP, leaving other
                    // terminals' rows for the same learner unchanged.
                    strBuilder.AppendLine("AND ip_address = ? ");

                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "login_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = isLogin ? 1 : 0
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = date,
                        DbType = System.Data.DbType.String,
                        Value = sysDate
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "content_id",
                        DbType = System.Data.DbType.String,
                        Value = contentId
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "grade",
                        DbType = System.Data.DbType.Int32,
                        Value = grade
                    });
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "class",
                        DbType = System.Data.DbType.Int32,
                        Value = clazz
                    });
                    if (!String.IsNullOrEmpty(number))
                    {
                        paramList.Add(new SqlParameter()
                        {
                            ParameterName = "number",
                            DbType = System.Data.DbType.Int32,
                            Value = number
                        });
                    }
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "ip_address",
                        DbType = System.Data.DbType.String,
                        Value = ipAddress
                    });
                }

                int result = DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);

                return result;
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
        /// 強制ログアウトが実施されたことを記録する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">クラス</param>
        /// <param name="number">番号</param>
        /// <returns></returns>
        public int WriteForceLogoutInfo(string contentId, string grade, string clazz, string number)
        {
            // Inserts a live forced-logout record, triggered from this terminal's IP, for a
            // learner and content. The watch loop on other terminals finds it through
            // GetForceLogoutInfo with isExceptSelfIpAddress true.
            try
            {
                logger.Start();

                var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");
                var ipAddress = CommonUtil.GetIpAddress();

                var conn = CommonUtil.GetSystemHistoryDbConnection();
                if (conn == null)
                {
                    return 0;
                }
                if (String.IsNullOrEmpty(clazz))
                {
                    return 0;
                }

                var strBuilder = new StringBuilder();
                var paramList = new List<DbParameter>();

                // Each call adds a new record. Older live records for the same learner stay until
                // DeleteForceLogoutInfo marks them deleted.
                strBuilder.AppendLine("INSERT INTO t_force_logout (");
                strBuilder.AppendLine(" content_id ");
                strBuilder.AppendLine(",grade ");
                strBuilder.AppendLine(",class ");
                if (!String.IsNullOrEmpty(number))
                {
                    strBuilder.AppendLine(",number ");
                }
                strBuilder.AppendLine(",trigger_ip_address ");
                strBuilder.AppendLine(",del_flg ");
                strBuilder.AppendLine(",create_datetime ");
                strBuilder.AppendLine(",update_datetime ");
                strBuilder.AppendLine(" ) VALUES ( ");
                strBuilder.AppendLine(" ? ");
                strBuilder.AppendLine(",? ");
                strBuilder.AppendLine(",? ");
                if (!String.IsNullOrEmpty(number))
                {
                    strBuilder.AppendLine(",? ");
                }
                strBuilder.AppendLine(",? ");
                strBuilder.AppendLine(",? ");
                strBuilder.AppendLine(",? ");
                strBuilder.AppendLine(",? ");
                strBuilder.AppendLine(" ) ");

                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                if (!String.IsNullOrEmpty(number))
                {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "number",
                        DbType = System.Data.DbType.Int32,
                        Value = number
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "trigger_ip_address",
                    DbType = System.Data.DbType.String,
                    Value = ipAddress
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "create_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysDate
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysDate
                });

                int result = DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);

                return result;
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
        /// 同期未完了の受講者一覧を取得する
        /// </summary>
        /// <param name="conn"></param>
        private List<LearningHistory> GetUnsynchronizedHistory(DbConnection conn)
        {
            // Returns every row of the given table with sync_flg 0 as a list, or an empty list
            // when the query yields nothing.
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("SELECT ");
            strBuilder.AppendLine("    *");
            strBuilder.AppendLine(" FROM t_learning_history ");
            strBuilder.AppendLine("WHERE ");
            strBuilder.AppendLine("    sync_flg = ? ");

            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "sync_flg",
                DbType = System.Data.DbType.String,
                Value = 0
            });
            var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);

            var resultList = new List<LearningHistory>();
            if (!string.IsNullOrEmpty(json))
            {
                resultList = CommonUtil.ConvertJson2EntityList<LearningHistory>(json);
            }

            return resultList;

        }

        /// <summary>
        /// 学習履歴取得
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        /// <param name="studyDate"></param>
        /// <param name="isIncludingDeletedData"></param>
        /// <returns></returns>
        private string ExecuteLoadHistoryQuery(DbConnection conn, string keySeq, string contentId, string grade, string clazz, string number,
                                               string studyDate,string period,string dataType, bool isIncludingDeletedData ,string nendo)
        {
            // Builds one SELECT with only the filters whose arguments are non-empty and returns
            // the raw JSON. Several callers take element [0] of the result as the newest row.
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("SELECT ");
            strBuilder.AppendLine("    * ");
            strBuilder.AppendLine(" FROM t_learning_history ");
            strBuilder.AppendLine("WHERE ");
            strBuilder.AppendLine("    content_id = ? ");
            // With deleted data included, the result holds live rows plus deleted rows not yet
            // pushed (del_flg 1 with sync_flg 0). GetKeySeq and the server read in
            // SyncServerToLocal use this mode.
            if (isIncludingDeletedData)
            {
                strBuilder.AppendLine("AND ((del_flg = ? AND sync_flg = ? ) OR (del_flg = ?))");
            }
            else
            {
                strBuilder.AppendLine("AND del_flg = ? ");
            }


            // Every empty argument drops its clause, so an empty value means "any". For example,
            // an empty grade returns rows of all grades.
            if (!string.IsNullOrEmpty(keySeq)) {
                strBuilder.AppendLine("AND key_seq = ? ");
            }
            if (!string.IsNullOrEmpty(grade))
            {
                strBuilder.AppendLine("AND grade = ? ");
            }
            if (!string.IsNullOrEmpty(clazz))
            {
                strBuilder.AppendLine("AND class = ? ");
            }
            if (!string.IsNullOrEmpty(number))
            {
                strBuilder.AppendLine("AND number = ? ");
            }
            if (!string.IsNullOrEmpty(studyDate))
            {
                strBuilder.AppendLine("AND study_date = ? ");
            }
            if (!string.IsNullOrEmpty(period))
            {
                strBuilder.AppendLine("AND period = ? ");
            }
            if (!string.IsNullOrEmpty(dataType))
            {
                strBuilder.AppendLine("AND data_type = ? ");
            }
            if (!string.IsNullOrEmpty(nendo)) {
                strBuilder.AppendLine("AND nendo = ? ");
            }
            // Newest answer first, then newest start, so [0] is the latest attempt.
            strBuilder.AppendLine("ORDER BY answer_datetime DESC, start_datetime DESC ");

            // The three del_flg and sync_flg values fill the compound clause in the order del_flg
            // 1, sync_flg 0, del_flg 0. Each optional value follows in the same order its clause
            // was appended.
            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = System.Data.DbType.String,
                Value = contentId
            });
            if (isIncludingDeletedData)
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 1
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg2",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
            }
            else
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Byte,
                    Value = 0
                });
            }
            if (!string.IsNullOrEmpty(keySeq))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "keySeq",
                    DbType = System.Data.DbType.Int32,
                    Value = keySeq
                });
            }
            if (!string.IsNullOrEmpty(grade))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
            }
            if (!string.IsNullOrEmpty(clazz))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
            }
            if (!string.IsNullOrEmpty(number))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = number
                });
            }
            if (!string.IsNullOrEmpty(studyDate))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "study_date",
                    DbType = System.Data.DbType.String,
                    Value = studyDate
                });
            }
            if (!string.IsNullOrEmpty(period))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period",
                    DbType = System.Data.DbType.String,
                    Value = period
                });
            }
            if (!string.IsNullOrEmpty(dataType))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data_type",
                    DbType = System.Data.DbType.String,
                    Value = dataType
                });
            }
            if (!string.IsNullOrEmpty(nendo)) {
                paramList.Add(new SqlParameter() {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = nendo
                });
            }
            var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);

            return json;

        }

        /// <summary>
        /// 未同期の受講者一覧を取得する
        /// </summary>
        /// <param name="conn"></param>
        private string GetUnsyncUserList(DbConnection conn)
        {
            //t_learning_history→未同期(sync_flg=0)のユーザー
            var strBuilder = new StringBuilder();
            // One row per learner and school year that has at least one unsynced row.
            // SyncLocalToServer processes each such row once.
            strBuilder.AppendLine(" SELECT DISTINCT grade ");
            strBuilder.AppendLine("                ,class ");
            strBuilder.AppendLine("                ,number ");
            strBuilder.AppendLine("                ,nendo ");
            strBuilder.AppendLine("   FROM t_learning_history ");
            strBuilder.AppendLine("  WHERE sync_flg = ? ");

            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "sync_flg",
                DbType = System.Data.DbType.String,
                Value = 0
            });

            var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);
            return json;            
        }

        /// <summary>
        /// ローカルの学習履歴DBのデータをサーバーに保存（新規登録）
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="serverFilePath"></param>
        private void InsertServerHistory(DbConnection conn, string serverFilePath, int grade, int clazz, int number)
        {
            // Copies local unsynced rows of one learner into that learner's server file when the
            // server has no row with the same key. The server file is attached to the local
            // connection as insdb only for this call.
            using (var attachCommand = conn.CreateCommand())
            {
                // localのDB(pf.db)に、サーバーのDB(kbnHistory***.db)を、insdbという名前でアタッチ
                attachCommand.CommandText = "ATTACH [" + serverFilePath + "] AS insdb;";
                attachCommand.ExecuteNonQuery();
            }

            // The transaction begins after the attach and ends (commit or rollback) before the
            // finally block detaches.
            var transaction = conn.BeginTransaction();
            try
            {
                var strBuilder = new StringBuilder();
                strBuilder.AppendLine(" INSERT INTO insdb.t_learning_history ");
                strBuilder.AppendLine("     (key_seq ");
                strBuilder.AppendLine("     ,content_id ");
                strBuilder.AppendLine("     ,grade ");
                strBuilder.AppendLine("     ,class ");
                strBuilder.AppendLine("     ,number ");
                strBuilder.AppendLine("     ,study_date ");
                strBuilder.AppendLine("     ,start_datetime ");
                strBuilder.AppendLine("     ,answer_datetime ");
                strBuilder.AppendLine("     ,period ");
                strBuilder.AppendLine("     ,data_type ");
                strBuilder.AppendLine("     ,data ");
                strBuilder.AppendLine("     ,history_flg ");
                strBuilder.AppendLine("     ,file_info ");
                strBuilder.AppendLine("     ,sync_flg ");
                strBuilder.AppendLine("     ,del_flg ");
                strBuilder.AppendLine("     ,create_datetime ");
                strBuilder.AppendLine("     ,update_datetime ");
                strBuilder.AppendLine("     ,nendo) ");
                // The copied rows are stored on the server with sync_flg 1, not the local 0.
                strBuilder.AppendLine(" SELECT ins.key_seq ");
                strBuilder.AppendLine("       ,ins.content_id ");
                strBuilder.AppendLine("       ,ins.grade ");
                strBuilder.AppendLine("       ,ins.class ");
                strBuilder.AppendLine("       ,ins.number ");
                strBuilder.AppendLine("       ,ins.study_date ");
                strBuilder.AppendLine("       ,ins.start_datetime ");
                strBuilder.AppendLine("       ,ins.answer_datetime ");
                strBuilder.AppendLine("       ,ins.period ");
                strBuilder.AppendLine("       ,ins.data_type ");
                strBuilder.AppendLine("       ,ins.data ");
                strBuilder.AppendLine("       ,ins.history_flg ");
                strBuilder.AppendLine("       ,ins.file_info ");
                strBuilder.AppendLine("       ,1 ");
                strBuilder.AppendLine("       ,ins.del_flg ");
                strBuilder.AppendLine("       ,ins.create_datetime ");
                strBuilder.AppendLine("       ,ins.update_datetime ");
                strBuilder.AppendLine("       ,ins.nendo ");
                strBuilder.AppendLine("  FROM t_learning_history ins ");
                // The join key is content, learner, period, study date, start time, answer time
                // and year, with NULL matching NULL. data_type is not part of it. A local row
                // whose key is already on the server is skipped here and left to
                // UpdateServerHistory.
                strBuilder.AppendLine("  LEFT JOIN insdb.t_learning_history ");
                strBuilder.AppendLine("         ON ins.content_id = insdb.t_learning_history.content_id ");
                strBuilder.AppendLine("        AND ins.grade = insdb.t_learning_history.grade ");
                strBuilder.AppendLine("        AND ins.class = insdb.t_learning_history.class ");
                strBuilder.AppendLine("        AND ins.number =insdb. t_learning_history.number ");
                strBuilder.AppendLine("        AND (ins.period = insdb.t_learning_history.period ");
                strBuilder.AppendLine("         OR (ins.period IS NULL AND insdb.t_learning_history.period IS NULL)) ");
                strBuilder.AppendLine("        AND (ins.study_date = insdb.t_learning_history.study_date ");
                strBuilder.AppendLine("         OR (ins.study_date IS NULL AND insdb.t_learning_history.study_date IS NULL)) ");
                strBuilder.AppendLine("        AND (ins.start_datetime = insdb.t_learning_history.start_datetime ");
                strBuilder.AppendLine("         OR (ins.start_datetime IS NULL AND insdb.t_learning_history.start_datetime IS NULL)) ");
                strBuilder.AppendLine("        AND (ins.answer_datetime = insdb.t_learning_history.answer_datetime ");
                strBuilder.AppendLine("         OR (ins.answer_datetime IS NULL AND insdb.t_learning_history.answer_datetime IS NULL)) ");
                strBuilder.AppendLine("        AND (ins.nendo = insdb.t_learning_history.nendo ");
                strBuilder.AppendLine("         OR (ins.nendo IS NULL AND insdb.t_learning_history.nendo IS NULL)) ");
                // A NULL seq on the joined side means no server row matched, which keeps only rows
                // new to the server.
                strBuilder.AppendLine(" WHERE insdb.t_learning_history.seq IS NULL ");
                strBuilder.AppendLine("  AND ins.sync_flg = ? ");
                strBuilder.AppendLine("  AND ins.grade = ?");
                strBuilder.AppendLine("  AND ins.class = ?");
                strBuilder.AppendLine("  AND ins.number = ?");

                // sync_flg, grade, class and number fill the four WHERE placeholders in order.
                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.String,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int16,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int16,
                    Value = clazz
                });      
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int16,
                    Value = number
                });
                

                DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                using (var detachCommand = conn.CreateCommand())
                {
                    // pf.dbからkbnHistoryをDETACHにする
                    detachCommand.CommandText = "DETACH DATABASE insdb";
                    detachCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// ローカルの学習履歴DBのデータでサーバーを更新
        /// ＜注意事項＞
        ///   更新時、「pf.t_learning_history」と、「insdb.t_learning_history」に重複データは無い前提で実装しています。
        ///   ロジック上、キー項目は重複しない仕組みですが、複雑なSQLのため、もし不具合発生した場合は、
        /// 　キー項目の重複が無いかチェックしてください。
        /// 　※このテーブルにはPKなし。
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="serverFilePath"></param>
        private void UpdateServerHistory(DbConnection conn, string serverFilePath, int grade, int clazz, int number)
        {
            // Copies local unsynced rows of one learner over their server twins when the local
            // copy was updated later. The server file is attached as insdb for the duration.
            using (var attachCommand = conn.CreateCommand())
            {
                // localのDB(pf.db)に、サーバーのDB(kbnHistory***.db)を、insdbという名前でアタッチ
                attachCommand.CommandText = "ATTACH [" + serverFilePath + "] AS insdb;";
                attachCommand.ExecuteNonQuery();
            }

            var transaction = conn.BeginTransaction();
            try
            {
                //ローカルの結合キーを使って、サーバー側より新しいローカルデータを抽出する。
                //複数あった場合はNG。（この前提条件を崩すと、画面・DBに重複したデータが現れる）
                var strBuilder = new StringBuilder();
                // Finds local rows whose key matches a server row where the server's
                // update_datetime is earlier or NULL. Times are compared as text, which follows
                // time order for the fixed "yyyy/MM/dd HH:mm:ss" form.
                strBuilder.AppendLine(" SELECT t_learning_history.* ");
                strBuilder.AppendLine("   FROM t_learning_history ");
                strBuilder.AppendLine("       ,insdb.t_learning_history AS ins ");
                strBuilder.AppendLine(" WHERE ins.content_id = t_learning_history.content_id ");
                strBuilder.AppendLine("         AND ins.grade = t_learning_history.grade ");
                strBuilder.AppendLine("         AND ins.class = t_learning_history.class ");
                strBuilder.AppendLine("         AND ins.number = t_learning_history.number ");
                strBuilder.AppendLine("         AND (ins.period = t_learning_history.period ");
                strBuilder.AppendLine("          OR (ins.period IS NULL AND t_learning_history.period IS NULL)) ");
                strBuilder.AppendLine("         AND (ins.study_date = t_learning_history.study_date ");
                strBuilder.AppendLine("          OR (ins.study_date IS NULL AND t_learning_history.study_date IS NULL)) ");
                strBuilder.AppendLine("         AND (ins.start_datetime = t_learning_history.start_datetime ");
                strBuilder.AppendLine("          OR (ins.start_datetime IS NULL AND t_learning_history.start_datetime IS NULL)) ");
                strBuilder.AppendLine("         AND (ins.answer_datetime = t_learning_history.answer_datetime ");
                strBuilder.AppendLine("          OR (ins.answer_datetime IS NULL AND t_learning_history.answer_datetime IS NULL)) ");
                strBuilder.AppendLine("         AND (ins.nendo = t_learning_history.nendo ");
                strBuilder.AppendLine("          OR (ins.nendo IS NULL AND t_learning_history.nendo IS NULL)) ");
                strBuilder.AppendLine("         AND (ins.update_datetime < t_learning_history.update_datetime ");
                strBuilder.AppendLine("          OR  ins.update_datetime IS NULL) ");
                strBuilder.AppendLine("  AND t_learning_history.sync_flg = ? ");
                strBuilder.AppendLine("  AND t_learning_history.grade = ?");
                strBuilder.AppendLine("  AND t_learning_history.class = ?");
                strBuilder.AppendLine("  AND t_learning_history.number = ?");

                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.String,
                    Value = 0
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int16,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int16,
                    Value = clazz
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int16,
                    Value = number
                });

                var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);

                // With nothing newer locally, the transaction is rolled back and the method
                // returns. The finally block still detaches insdb.
                if (json == "")
                {//一件も更新対象が無い場合
                    transaction.Rollback();
                    return;
                }
                var historyList = CommonUtil.ConvertJson2EntityList<LearningHistory>(json);
                // Each local row is written over its server twin through UpdateHistory with the
                // "insdb" prefix. The update runs on this same connection, inside the open
                // transaction.
                foreach (var history in historyList)
                {
                    //サーバーに、更新対象データを反映する。
                    UpdateHistory(conn, history.ContentId, history,"insdb");
                }

                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                using (var detachCommand = conn.CreateCommand())
                {
                    // pf.dbからkbnHistoryをDETACHにする
                    detachCommand.CommandText = "DETACH DATABASE insdb";
                    detachCommand.ExecuteNonQuery();
                }
            }

        }
        /// <summary>
        /// 学習履歴を同期する処理の中で、「同期状態」を更新する処理
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="syncflg"></param>
        /// <param name="sysDate"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        private void UpdateLocalSyncFlg(DbConnection conn, int syncflg, string sysDate, int grade, int clazz, int number,int nendo)
        {
            //ローカルDBへのトランザクションを開始
            var transaction = conn.BeginTransaction();
            try
            {
                var strBuilder = new StringBuilder();
                strBuilder.AppendLine(" UPDATE t_learning_history ");
                strBuilder.AppendLine("    SET sync_flg = ?");
                strBuilder.AppendLine("       ,update_datetime = ?");
                strBuilder.AppendLine("  WHERE grade = ?");
                strBuilder.AppendLine("    AND class = ?");
                strBuilder.AppendLine("    AND number = ?");
                strBuilder.AppendLine("    AND nendo = ?");

                var paramList = new List<DbParameter>();
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "sync_flg",
                    DbType = System.Data.DbType.String,
                    Value = syncflg
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysDate
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int16,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int16,
                    Value = clazz
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int16,
                    Value = number
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int16,
                    Value = nendo
                });

                DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }
        /// <summary>
        /// 学習履歴DBのデータをローカルDBに登録（PC用メソッド）
        /// </summary>
        /// <param name="conn">ローカルのDB</param>
        /// <param name="UpdCnt"></param>
        private void InsertLocalHistory(DbConnection conn,int UpdCnt)
        {
            // The same INSERT ... SELECT text is reused for every attached server file, and only
            // the FROM alias changes between them.
            string strSql;
            strSql = " INSERT INTO t_learning_history ";
            strSql = strSql + "     (key_seq ";
            strSql = strSql + "     ,content_id ";
            strSql = strSql + "     ,grade ";
            strSql = strSql + "     ,class ";
            strSql = strSql + "     ,number ";
            strSql = strSql + "     ,study_date ";
            strSql = strSql + "     ,start_datetime ";
            strSql = strSql + "     ,answer_datetime ";
            strSql = strSql + "     ,period ";
            strSql = strSql + "     ,data_type ";
            strSql = strSql + "     ,data ";
            strSql = strSql + "     ,history_flg ";
            strSql = strSql + "     ,file_info ";
            strSql = strSql + "     ,sync_flg ";
            strSql = strSql + "     ,del_flg ";
            strSql = strSql + "     ,create_datetime ";
            strSql = strSql + "     ,update_datetime ";
            strSql = strSql + "     ,nendo) ";
            strSql = strSql + " SELECT ins.key_seq ";
            strSql = strSql + "       ,ins.content_id ";
            strSql = strSql + "       ,ins.grade ";
            strSql = strSql + "       ,ins.class ";
            strSql = strSql + "       ,ins.number ";
            strSql = strSql + "       ,ins.study_date ";
            strSql = strSql + "       ,ins.start_datetime ";
            strSql = strSql + "       ,ins.answer_datetime ";
            strSql = strSql + "       ,ins.period ";
            strSql = strSql + "       ,ins.data_type ";
            strSql = strSql + "       ,ins.data ";
            strSql = strSql + "       ,ins.history_flg ";
            strSql = strSql + "       ,ins.file_info ";
            strSql = strSql + "       ,ins.sync_flg ";
            strSql = strSql + "       ,ins.del_flg ";
            strSql = strSql + "       ,ins.create_datetime ";
            strSql = strSql + "       ,ins.update_datetime ";
            strSql = strSql + "       ,ins.nendo ";


            // 《注意事項》「insdbの重複データが無い前提」のロジックとしています。
            string fromSql;
            // Server rows are copied when no local row shares their key, with NULL matching NULL.
            // Their own sync_flg and del_flg are kept, so deleted server rows are copied too.
            fromSql = "  LEFT JOIN t_learning_history ";
            fromSql = fromSql + "         ON ins.content_id = t_learning_history.content_id ";
            fromSql = fromSql + "        AND ins.grade = t_learning_history.grade ";
            fromSql = fromSql + "        AND ins.class = t_learning_history.class ";
            fromSql = fromSql + "        AND ins.number = t_learning_history.number ";
            fromSql = fromSql + "        AND (ins.period = t_learning_history.period ";
            fromSql = fromSql + "         OR (ins.period IS NULL AND t_learning_history.period IS NULL)) ";
            fromSql = fromSql + "        AND (ins.study_date = t_learning_history.study_date ";
            fromSql = fromSql + "         OR (ins.study_date IS NULL AND t_learning_history.study_date IS NULL)) ";
            fromSql = fromSql + "        AND (ins.start_datetime = t_learning_history.start_datetime ";
            fromSql = fromSql + "         OR (ins.start_datetime IS NULL AND t_learning_history.start_datetime IS NULL)) ";
            fromSql = fromSql + "        AND (ins.answer_datetime = t_learning_history.answer_datetime ";
            fromSql = fromSql + "         OR (ins.answer_datetime IS NULL AND t_learning_history.answer_datetime IS NULL)) ";
            fromSql = fromSql + "        AND (ins.nendo = t_learning_history.nendo ";
            fromSql = fromSql + "         OR (ins.nendo IS NULL AND t_learning_history.nendo IS NULL)) ";
            fromSql = fromSql + " WHERE t_learning_history.seq IS NULL ";

            var paramList = new List<DbParameter>();
            var transaction = conn.BeginTransaction();
            try
            {
                // UpdCnt is the number of files attached as insdb0 to insdb(UpdCnt-1). For
                // example, 3 runs the insert against insdb0, insdb1 and insdb2.
                for (int i = 0; i < UpdCnt; i++)
                {
                    var strBuilder = new StringBuilder();
                    strBuilder.AppendLine(strSql);
                    strBuilder.AppendLine("  FROM insdb" + i + ".t_learning_history AS ins ");
                    strBuilder.AppendLine(fromSql);

                    DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                transaction.Rollback();
                return;
            }

            transaction.Commit();
        }
        /// <summary>
        /// 学習履歴DBのデータでローカルDBのデータをUPDATE（PC用メソッド）
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="UpdCnt"></param>
        private void UpdateLocalHistory(DbConnection conn, int UpdCnt)
        {
            // Updates local rows whose server twin in any attached file has a later
            // update_datetime, or whose own update time is NULL. Like InsertLocalHistory, it
            // swallows failures after rolling back.
            string strWhere;
            strWhere = " WHERE ins.content_id = t_learning_history.content_id ";
            strWhere = strWhere + "         AND ins.grade = t_learning_history.grade ";
            strWhere = strWhere + "         AND ins.class = t_learning_history.class ";
            strWhere = strWhere + "         AND ins.number = t_learning_history.number ";
            strWhere = strWhere + "         AND (ins.period = t_learning_history.period ";
            strWhere = strWhere + "          OR (ins.period IS NULL AND t_learning_history.period IS NULL)) ";
            strWhere = strWhere + "         AND (ins.study_date = t_learning_history.study_date ";
            strWhere = strWhere + "          OR (ins.study_date IS NULL AND t_learning_history.study_date IS NULL)) ";
            strWhere = strWhere + "         AND (ins.start_datetime = t_learning_history.start_datetime ";
            strWhere = strWhere + "          OR (ins.start_datetime IS NULL AND t_learning_history.start_datetime IS NULL)) ";
            strWhere = strWhere + "         AND (ins.answer_datetime = t_learning_history.answer_datetime ";
            strWhere = strWhere + "          OR (ins.answer_datetime IS NULL AND t_learning_history.answer_datetime IS NULL)) ";
            strWhere = strWhere + "         AND (ins.nendo = t_learning_history.nendo ";
            strWhere = strWhere + "          OR (ins.nendo IS NULL AND t_learning_history.nendo IS NULL)) ";
            strWhere = strWhere + "         AND (ins.update_datetime > t_learning_history.update_datetime ";
            strWhere = strWhere + "          OR  t_learning_history.update_datetime IS NULL) ";

            // 《注意事項》「insdbの重複データが無い前提」のロジックとしています。

            var paramList = new List<DbParameter>();
            var transaction = conn.BeginTransaction();
            try
            {
                for (int j = 0; j < UpdCnt; j++)
                {
                    var strBuilder = new StringBuilder();
                    strBuilder.AppendLine(" SELECT ins.* ");
                    strBuilder.AppendLine("   FROM t_learning_history ");
                    strBuilder.AppendLine("       ,insdb" + j + ".t_learning_history AS ins ");
                    strBuilder.AppendLine(strWhere);

                    // Each attached file is queried separately, and each newer server row is
                    // applied to the local table through UpdateHistory with an empty schema name.
                    var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);
                    if (json != "")
                    {
                        var historyList = CommonUtil.ConvertJson2EntityList<LearningHistory>(json);

                        foreach (var history in historyList)
                        {
                            //更新
                            UpdateHistory(conn, history.ContentId,history ,"");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                transaction.Rollback();
                return;
            }
            transaction.Commit();
        }

        /// <summary>
        /// ローカルの学習履歴DB(履歴データ)を論理削除
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="contentId"></param>
        private int ExecuteDeleteHistoryQuery(DbConnection conn, string contentId, string grade, string clazz, string number,
                                                         string studyDate, string period, string dataType, string nendo)
        {
            // Logically deletes the live rows matching the non-empty filters and returns the count
            // changed.
            string sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("UPDATE ");
            strBuilder.AppendLine(" t_learning_history ");
            strBuilder.AppendLine(" SET ");
            // Sets del_flg 1 and sync_flg 0, with a fresh update time, so the deletion is pushed
            // and wins the newer-time comparison. Rows already deleted keep their earlier update
            // time.
            strBuilder.AppendLine("    sync_flg = ? ");
            strBuilder.AppendLine("   ,del_flg = ? ");
            strBuilder.AppendLine("   ,update_datetime = ? ");
            strBuilder.AppendLine("WHERE ");
            strBuilder.AppendLine("    del_flg = ? ");
            strBuilder.AppendLine("AND content_id = ? ");
            // Each empty filter is left out, widening the delete. With only contentId given, every
            // live row of that content goes.
            if (!string.IsNullOrEmpty(grade))
            {
                strBuilder.AppendLine("AND grade = ? ");
            }
            if (!string.IsNullOrEmpty(clazz))
            {
                strBuilder.AppendLine("AND class = ? ");
            }
            if (!string.IsNullOrEmpty(number))
            {
                strBuilder.AppendLine("AND number = ? ");
            }
            if (!string.IsNullOrEmpty(studyDate))
            {
                strBuilder.AppendLine("AND study_date = ? ");
            }
            if (!string.IsNullOrEmpty(period))
            {
                strBuilder.AppendLine("AND period = ? ");
            }
            if (!string.IsNullOrEmpty(dataType))
            {
                strBuilder.AppendLine("AND data_type = ? ");
            }
            if (!string.IsNullOrEmpty(nendo))
            {
                strBuilder.AppendLine("AND nendo = ? ");
            }

            // The first four values fill sync_flg, del_flg, update_datetime and the del_flg WHERE
            // clause. content_id and the optional filters follow in the order their clauses were
            // added.
            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "sync_flg",
                DbType = System.Data.DbType.Byte,
                Value = 0
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "del_flg",
                DbType = System.Data.DbType.Byte,
                Value = 1
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "update_datetime",
                DbType = System.Data.DbType.String,
                Value = sysDate
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "del_flg2",
                DbType = System.Data.DbType.Byte,
                Value = 0
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = System.Data.DbType.String,
                Value = contentId
            });
            if (!string.IsNullOrEmpty(grade))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
            }
            if (!string.IsNullOrEmpty(clazz))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
            }
            if (!string.IsNullOrEmpty(number))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.Int32,
                    Value = number
                });
            }
            if (!string.IsNullOrEmpty(studyDate))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "study_date",
                    DbType = System.Data.DbType.String,
                    Value = studyDate
                });
            }
            if (!string.IsNullOrEmpty(period))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "period",
                    DbType = System.Data.DbType.String,
                    Value = period
                });
            }
            if (!string.IsNullOrEmpty(dataType))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "data_type",
                    DbType = System.Data.DbType.String,
                    Value = dataType
                });
            }
            if (!string.IsNullOrEmpty(nendo))
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "nendo",
                    DbType = System.Data.DbType.Int32,
                    Value = nendo
                });
            }

            return DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);
        }

        /// <summary>
        /// 同期済み更新
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="seq"></param>
        /// <param name="syncFlg"></param>
        /// <returns></returns>
        private int UpdateSyncFlg(DbConnection conn, long seq, int syncFlg)
        {
            // Sets the sync flag of one row chosen by its seq and returns the affected count, 0 or
            // 1.
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("UPDATE ");
            strBuilder.AppendLine(" t_learning_history ");
            strBuilder.AppendLine(" SET ");
            strBuilder.AppendLine("    sync_flg = ? ");
            strBuilder.AppendLine("WHERE ");
            strBuilder.AppendLine("    seq = ? ");

            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "sync_flg",
                DbType = System.Data.DbType.Byte,
                Value = syncFlg
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "seq",
                DbType = System.Data.DbType.Int64,
                Value = seq
            });

            return DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);
        }
        /// <summary>
        /// 学習履歴の日付をCompareする
        /// </summary>
        /// <param name="history"></param>
        /// <param name="history2"></param>
        /// <returns></returns>
        private int CompareHistoryUpdateDate(LearningHistory history1, LearningHistory history2)
        {
            // DateTime.Parse throws on an empty or unreadable value. SyncServerToLocal checks for
            // empty update times before calling this. The result is positive when history1 is
            // later.
            var date = DateTime.Parse(history1.UpdateDatetime);
            var date2 = DateTime.Parse(history2.UpdateDatetime);

            return date.CompareTo(date2);
        }

        /// <summary>
        /// 学習ファイル情報の日付をCompareする
        /// </summary>
        /// <param name="history"></param>
        /// <param name="history2"></param>
        /// <returns></returns>
        private int CompareHistoryUpdateDate(FileDetailInfo fileInfo1, FileDetailInfo fileInfo2)
        {
           // An empty update time counts as DateTime.MinValue. An entry without a time is older
           // than any dated entry, and two empty entries compare as equal.
           DateTime date = DateTime.MinValue;
           DateTime date2 = DateTime.MinValue;

            if (!string.IsNullOrEmpty(fileInfo1.UpdateDateTime)) {
                date = DateTime.Parse(fileInfo1.UpdateDateTime);
            }
            if (!string.IsNullOrEmpty(fileInfo2.UpdateDateTime)) {
                date2 = DateTime.Parse(fileInfo2.UpdateDateTime);
            }
            return date.CompareTo(date2);
        }

        /// <summary>
        /// 「サーバーのDB」をローカルにコピー（同期）
        /// </summary>
        /// <param name="contentId"></param>
        private void SyncServerToLocal(string contentId, string grade, string clazz, string number, string studyDate, string period,string dataType, int historySaveType, string nendo)
        {
            // Runs the merge only in server-save mode; local-save mode has no server copy to read.
            if (historySaveType == (int)PFConstants.HistorySaveTypes.Server) //サーバー保存
            {
                SyncServerToLocal(contentId, grade, clazz, number, studyDate, period, dataType, nendo);
            }
        }

        /// <summary>
        /// 「サーバーのDB」をローカルにコピー（同期）
        /// </summary>
        /// <param name="contentId"></param>
        private void SyncServerToLocal(string contentId, string grade, string clazz, string number, string studyDate, string period, string dataType, string nendo)
        {
            // Merges server history into the local table. In mode 2 it merges every learner file
            // in the class folder; otherwise it merges just this learner's file. Newer server rows
            // replace local ones, and server rows missing locally are added.
            try
            {
                logger.Start();
                var commoninfo = CommonUtil.GetCommonInfo();

                if (commoninfo.HistorySaveType == (int)PFConstants.HistorySaveTypes.Server)//サーバーか否かの判定
                {
                    //ローカルDBコネクション取得＋「pf.db」
                    var localConn = CommonUtil.GetLocalHistoryDbConnection();

                    //１．サーバーから「指定の受講者」に関するデータをローカルのDBにデータをコピー
                    try
                    {
                        //サーバー保存用パスをローカル領域に展開
                        //サーバー上に存在しない場合、ローカルファイルとしてコピー処理実行する可能性がある為、
                        //存在する場合のみ

                        var UserDbPath = Path.GetDirectoryName(@"" + commoninfo.HistorySavePath + "");
                        // A grade or class that fails to parse becomes 0. For example, grade "3"
                        // with an empty class gives the folder "0300".
                        int clazzint;
                        int gradeint;
                        Int32.TryParse(clazz, out clazzint);
                        Int32.TryParse(grade, out gradeint);

                        UserDbPath = UserDbPath + Path.DirectorySeparatorChar + gradeint.ToString("00") + clazzint.ToString("00");


                        // Mode 2 with an existing class folder merges every learner file in that
                        // folder, in batches. The contentId and other filters are not applied in
                        // this branch.
                        if (commoninfo.Mode == 2 && Directory.Exists(@UserDbPath))
                        {
                            //========================================================
                            //サーババージョン
                            //----------------
                            //個人でなく共有に存在する
                            //----------------

                            //サーバーからローカルに全件更新
                            //フォルダパス
                            var strFolderPath = UserDbPath;

                            string[] filePaths = Directory.GetFiles(strFolderPath, "*.db");

                            int index = 0;
                            foreach (var filePath in filePaths)
                            {
                                // The check is a substring test on the full path, so any .db file
                                // whose path contains "kbnHistory" is attached.
                                if (filePath.Contains("kbnHistory"))//学習履歴DBファイルのみ
                                {
                                    using (var attachCommand = localConn.CreateCommand())
                                    {
                                        //localのDB(pf.db)に、サーバーのDB(kbnHistory***.db)を、insdb(+index+)という名前でアタッチ
                                        attachCommand.CommandText = "ATTACH [" + filePath + "] AS insdb" + index + ";";
                                        attachCommand.ExecuteNonQuery();
                                        index++;
                                    }
                                    // When index reaches 10, the batch is merged and all ten
                                    // aliases are detached before counting restarts. For example,
                                    // 23 files run as batches of 10, 10 and then 3 after the loop.
                                    if (index > 9)//処理速度を上げるため、10学習者分を纏めて同期処理
                                    {
                                        InsertLocalHistory(localConn, index);
                                        UpdateLocalHistory(localConn, index);
                                        for (int i = 0; i < index; i++)
                                        {
                                            using (var detachCommand = localConn.CreateCommand())
                                            {
                                                // pf.dbからkbnHistoryをDETACHにする
                                                detachCommand.CommandText = "DETACH DATABASE insdb" + i + ";";
                                                detachCommand.ExecuteNonQuery();
                                            }
                                        }
                                        index = 0;
                                    }
                                }
                            }
                            //残りの学習者分を同期処理
                            if (index > 0)
                            {
                                InsertLocalHistory(localConn, index);
                                UpdateLocalHistory(localConn, index);
                                for (int i = 0; i < index; i++)
                                {
                                    using (var detachCommand = localConn.CreateCommand())
                                    {
                                        // pf.dbからkbnHistoryをDETACHにする
                                        detachCommand.CommandText = "DETACH DATABASE insdb" + i + ";";
                                        detachCommand.ExecuteNonQuery();
                                    }
                                }                               
                            }
                        }
                        else
                        if (File.Exists(@UserDbPath + "\\" + "kbnHistory" + number + ".db"))
                        {//サーバー側にファイルが存在しない場合、ローカルファイルのコピー処理が行われるのを防ぐ
                         //ローカルファイル宛に処理されると、シングルタスク制限がかかるDBの為、強制システム終了となる


                            //サーバーのファイルパス取得
                            UserDbPath = UserDbPath.Replace(@"\\", @"\\\\");

                            //serverDBコネクション取得＋「kbnHistory＋学習者番号.db」
                            var serverConn = DBUtil.OpenDb(@UserDbPath + "\\" + "kbnHistory" + number + ".db", "");
                            if (serverConn == null)
                            {
                                throw new KbnException("サーバに接続できませんでした。");
                            }
                            //学習履歴取得
                            var json = ExecuteLoadHistoryQuery(serverConn, String.Empty, contentId, grade, clazz, number, studyDate, period, dataType, true, nendo);
                            DBUtil.CloseDb(serverConn);

                            var serverHistoryList = new List<LearningHistory>();
                            if (!string.IsNullOrEmpty(json))
                            {
                                serverHistoryList = CommonUtil.ConvertJson2EntityList<LearningHistory>(json);
                            }
                            var addiHistoryList = new List<LearningHistory>();
                            var updateHistoryList = new List<LearningHistory>();

                            //ローカルDBコネクション取得
                            var localDbConnection = CommonUtil.GetLocalHistoryDbConnection();

                            // Each server row is compared with the newest live local row that has
                            // the same key.
                            foreach (var serverHistory in serverHistoryList)
                            {
                                //ローカルDBに取得
                                var json2 = ExecuteLoadHistoryQuery(localDbConnection, String.Empty, contentId, serverHistory.Grade.ToString(), serverHistory.Class.ToString(),
                                        serverHistory.Number.ToString(), serverHistory.StudyDate, serverHistory.Period, serverHistory.DataType.ToString(), false, serverHistory.Nendo.ToString());
                                var localHistory = new LearningHistory();
                                if (!string.IsNullOrEmpty(json2))
                                {//ローカルデータがあった場合
                                    localHistory = CommonUtil.ConvertJson2EntityList<LearningHistory>(json2)[0];

                                    //更新日時の考慮
                                    int compareResult;
                                    // Decision table: an empty local update time takes the server
                                    // row; an empty server time keeps the local row; otherwise the
                                    // dates are compared. Only a result of 1, the server being
                                    // later, queues an update.
                                    if (localHistory.UpdateDatetime == "")
                                    {
                                        compareResult = 1;
                                    }
                                    else if (serverHistory.UpdateDatetime == "")
                                    {
                                        compareResult = 0;
                                    }
                                    else
                                    {
                                        compareResult = CompareHistoryUpdateDate(serverHistory, localHistory);
                                    }
                                    if (compareResult == 1)
                                    {//サーバー側が未来の場合
                                        updateHistoryList.Add(serverHistory);
                                    }
                                    //サーバー側が過去の場合はローカルが正として、処理しない
                                }
                                else
                                {   //ローカルデータが無い場合、サーバー側データ追加対象
                                    // A server row with no local twin is added only when it is
                                    // live. A deleted server row with nothing local to delete is
                                    // ignored.
                                    if (serverHistory.DelFlg == 0)//削除済みデータの場合、ローカルにデータが無い為、取り込みは行わない
                                    {
                                        addiHistoryList.Add(serverHistory);
                                    }
                                }
                            }
                            //サーバーからローカルに新規取込✙更新対象
                            foreach (var history in addiHistoryList)
                            {
                                //新規登録、同期中に登録・更新等データが発生しても後で良いのでチェック・ロックはかけない
                                history.SyncFlg = 1;

                                // SaveHistory inserts with a key_seq computed locally and a study
                                // date derived again from the start time, not taken from the
                                // server row.
                                SaveHistory(localDbConnection, contentId, history, false);
                            }
                            foreach (var history in updateHistoryList)
                            {
                                //更新
                                history.SyncFlg = 1;
                                UpdateHistory(localDbConnection, contentId, history, "");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        logger.Debug(ex);
                        return;
                    }
                }

            }
            catch (PF.OriginalException.KbnException )
            {
                throw ;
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
        /// ローカルとサーバーのファイル情報を比較してローカルDB用に情報を取得する
        /// </summary>
        /// <param name="serverJson"></param>
        /// <param name="localJson"></param>
        /// <returns></returns>
        private List<FileDetailInfo> GetSyncFileListForLoadHistory(string serverJson, string localJson, bool isDelete)
        {
            // Picks the server file entries the local side should fetch. An entry is chosen when
            // no local entry has the same path, when the server entry is newer, or when the local
            // file is missing on disk. isDelete true selects every server entry and flags each
            // one.
            try
            {
                logger.Start();

                var resultList = new List<FileDetailInfo>();
                var serverFileList = new List<FileDetailInfo>();
                var localFileList = new List<FileDetailInfo>();

                if (!string.IsNullOrEmpty(serverJson))
                {
                    serverFileList = CommonUtil.ConvertJson2EntityList<FileDetailInfo>(serverJson);
                }
                if (!string.IsNullOrEmpty(localJson))
                {
                    localFileList = CommonUtil.ConvertJson2EntityList<FileDetailInfo>(localJson);
                }

                foreach (var serverFileInfo in serverFileList) {
                    var isSync = false;
                    // Entries are matched by exact FilePath, and only the first local match is
                    // compared.
                    var fileInfos = localFileList.Where(model => model.FilePath == serverFileInfo.FilePath).ToList();

                    if (fileInfos.Count > 0) //ローカルにデータがあるとき
                    {
                        if (CompareHistoryUpdateDate(serverFileInfo, fileInfos[0]) > 0) {
                            isSync = true;
                        } else if (!File.Exists(fileInfos[0].FilePath)) {
                            isSync = true;
                        }
                    } else //ローカルにデータが無いとき
                    {
                        isSync = true;
                    }
                    // Each chosen entry gets IsDelete set from the argument, so with isDelete true
                    // the caller receives the whole server list marked for deletion.
                    if ((isSync == true) || isDelete) {
                        serverFileInfo.IsDelete = isDelete;
                        resultList.Add(serverFileInfo);
                    }
                }

                return resultList;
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
        /// キーとなるユニークなSeqの取得（同期の際には連番を消して再度同期かけるため専用のSEQを作る）
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="clazz"></param>
        /// <param name="number"></param>
        /// <param name="studyDate"></param>
        /// <returns></returns>
        private int GetKeySeq(DbConnection conn, string contentId, string grade, string clazz, string number, string studyDate,string period, string dataType,string nendo)
        {
            // Returns the next key_seq for the given key, counting live rows and deletions not yet
            // pushed. It returns 1 when there are none. For example, existing values 1, 2 and 4
            // give 5.
            try
            {
                logger.Start();
                var json = ExecuteLoadHistoryQuery(conn, String.Empty, contentId, grade, clazz, number, studyDate, period, dataType, true, nendo);

                if (string.IsNullOrEmpty(json))
                {
                    return 1;
                }
                var seq = CommonUtil.ConvertJson2EntityList<LearningHistory>(json).Max(model => model.KeySeq) + 1;

                return seq;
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
        /// 履歴データを削除
        /// </summary>
        /// <param name="commoninfo"></param>
        /// <param name="contentId"></param>
        private void DeleteHistoryFolder(CommonInfo commoninfo,string contentId)
        {
            // Server-save mode removes the folder containing HistorySavePath, which holds every
            // grade-class folder. Local-save mode removes HistoryData\<contentId> under the
            // default user's app data folder.
            string strFilePath = "";
            if (commoninfo.HistorySaveType == (int)PFConstants.HistorySaveTypes.Server)
            {
                //サーバー保存の場合
                if (!string.IsNullOrEmpty(commoninfo.HistorySavePath))
                {
                    strFilePath = Path.GetDirectoryName(commoninfo.HistorySavePath);
                }
            }
            else
            {
                //ローカル保存の場合
                strFilePath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "HistoryData", contentId);
            }
            // An empty path or a missing folder leaves the disk untouched.
            if (!string.IsNullOrEmpty(strFilePath) && Directory.Exists(strFilePath))
            {
                CommonUtil.DeleteFolder(strFilePath);
            }
        }

        /// <summary>
        /// Returns file_info and update_datetime of rows that carry file info, least recently
        /// updated first. With isSynchronized true, it returns only rows already pushed.
        /// </summary>
        private List<LearningHistory> GetFileInfo(DbConnection conn, bool isSynchronized) {
            try {
                logger.Start();

                var strBuilder = new StringBuilder();
                strBuilder.AppendLine("SELECT ");
                strBuilder.AppendLine("    file_info ");
                strBuilder.AppendLine("   ,update_datetime ");
                strBuilder.AppendLine(" FROM t_learning_history ");
                strBuilder.AppendLine("WHERE ");
                strBuilder.AppendLine("   (file_info IS NOT NULL or file_info <> '') ");
                if (isSynchronized) {
                    strBuilder.AppendLine("AND sync_flg = ? ");
                }
                strBuilder.AppendLine("ORDER BY update_datetime ");

                var paramList = new List<DbParameter>();
                if (isSynchronized) {
                    paramList.Add(new SqlParameter()
                    {
                        ParameterName = "sync_flg",
                        DbType = System.Data.DbType.Byte,
                        Value = 1
                    });
                }
                var json = DBUtil.ExecuteQuery(conn, strBuilder.ToString(), paramList);

                var resultList = new List<LearningHistory>();
                if (!string.IsNullOrEmpty(json)) {
                    resultList = CommonUtil.ConvertJson2EntityList<LearningHistory>(json);
                }

                return resultList;
            }
            catch (Exception ex) {
                logger.Error(ex);
                throw ex;
            }
            finally {
                logger.End();
            }
        }
        /// <summary>
        /// Drops entries from the front of the list, deleting each file, until the recorded sizes
        /// of the remaining entries fit within capacity. For example, capacity 100 with sizes 60,
        /// 50 and 30 (total 140) deletes the 60 entry and stops at 80.
        /// </summary>
        private void DeleteFileUntilCapacity(long capacity, List<FileDetailInfo> fileList) {
            if (fileList.Count == 0) {
                return;
            }
            // The total is the sum of the recorded FileSize values, taken again on every call,
            // whether or not the files still exist.
            if (fileList.Sum(f => f.FileSize) <= capacity) {
                return;
            }

            var file = fileList[0];
            // The entry leaves the list even if its file cannot be deleted, so a locked file's
            // size no longer counts toward the total.
            fileList.RemoveAt(0);

            if (File.Exists(file.FilePath)) {
                try {
                    File.Delete(file.FilePath);
                } catch (IOException) {
                    // ロック中のファイルは残して処理を継続
                }
            }

            // Each recursion handles one file, so the call depth equals the number of files
            // removed.
            DeleteFileUntilCapacity(capacity, fileList);
        }

        /// <summary>
        /// Marks every live forced-logout record for this learner and content as deleted, whatever
        /// IP triggered it, and returns how many changed.
        /// </summary>
        private int DeleteForceLogoutInfo(string contentId, string grade, string clazz, string number)
        {
            try
            {
                logger.Start();

                var sysDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                var conn = CommonUtil.GetSystemHistoryDbConnection();
                var strBuilder = new StringBuilder();
                var paramList = new List<DbParameter>();


                strBuilder.AppendLine("UPDATE t_force_logout ");
                strBuilder.AppendLine(" SET ");
                strBuilder.AppendLine(" del_flg = ? ");
                strBuilder.AppendLine(",update_datetime = ? ");
                strBuilder.AppendLine("WHERE ");
                strBuilder.AppendLine("    content_id = ? ");
                strBuilder.AppendLine("AND grade = ? ");
                strBuilder.AppendLine("AND class = ? ");
                if (!String.IsNullOrEmpty(number))
                {
                    strBuilder.AppendLine("AND number = ? ");
                }
                // del_flg is set to 1 only where it is still 0, so repeated calls leave
                // update_datetime of retired records as it was.
                strBuilder.AppendLine("AND del_flg = ? ");

                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg",
                    DbType = System.Data.DbType.Int32,
                    Value = 1
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysDate
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "content_id",
                    DbType = System.Data.DbType.String,
                    Value = contentId
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.Int32,
                    Value = grade
                });
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.Int32,
                    Value = clazz
                });
                if (!String.IsNullOrEmpty(number))
                {
                    paramList.Add(new SqlParameter() {
                        ParameterName = "number",
                        DbType = System.Data.DbType.Int32,
                        Value = number
                    });
                }
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "del_flg2",
                    DbType = System.Data.DbType.Int32,
                    Value = 0
                });

                int result = DBUtil.ExecuteNonQuery(conn, strBuilder.ToString(), paramList);

                return result;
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
        /// Returns true when no installed content shares learning history with the given content,
        /// which allows the history to be removed. A grade of "0" or empty checks all grades.
        /// </summary>
        private bool IsDeleteAllShareLeaningHistoryContent(string contentId, string grade)
        {
            var leaningHistoryConn = CommonUtil.GetSystemDbConnection();
            var strBuilder = new StringBuilder();
            // COUNT returns one row even when nothing matches, so the "cnt" key is always present.
            strBuilder.AppendLine(" SELECT COUNT(t1.install_flg ) AS cnt");
            strBuilder.AppendLine("   FROM t_content_setting t1");
            strBuilder.AppendLine("  INNER JOIN m_share_leaning_history m1");
            strBuilder.AppendLine("     ON t1.content_id = m1.share_content_id");
            strBuilder.AppendLine("    AND t1.grade = m1.share_content_grade");
            strBuilder.AppendLine(" WHERE m1.content_id = ?");
            strBuilder.AppendLine("   AND t1.install_flg = ?");
            // The grade filter and its parameter use the same condition, so the placeholders and
            // values stay aligned.
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                strBuilder.AppendLine("   AND m1.grade = ?");
            }

            var paramList = new List<DbParameter>();

            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = System.Data.DbType.String,
                Value = contentId
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "install_flg",
                DbType = System.Data.DbType.String,
                Value = (int)PF.Util.Common.InstallStatus.Installed
            });
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.String,
                    Value = grade
                });
            }
            var systemDbJson = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), strBuilder.ToString(), paramList);
            var dic = CommonUtil.ConvertJson2Dic(systemDbJson);
            string cnt = dic["cnt"];


            // For example, cnt "0" gives true (delete allowed) and "2" gives false.
            return int.Parse(cnt) == 0;
        }
        /// <summary>
        /// Lists the partner contents of the given content whose install flag is NotInstalled, or
        /// an empty list when there are none. A grade of "0" or empty means all grades.
        /// </summary>
        private List<ShareLeaningHistory> GetShareLeaningHistoryList(string contentId, string grade)
        {
            var leaningHistoryConn = CommonUtil.GetSystemDbConnection();
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine(" SELECT m1.*");
            strBuilder.AppendLine("   FROM m_share_leaning_history m1");
            strBuilder.AppendLine(" INNER JOIN t_content_setting t1");
            strBuilder.AppendLine("    ON m1.share_content_id = t1.content_id ");
            strBuilder.AppendLine("   AND m1.share_content_grade = t1.grade ");
            strBuilder.AppendLine(" ");
            strBuilder.AppendLine(" ");
            strBuilder.AppendLine(" WHERE m1.content_id = ?");
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                strBuilder.AppendLine("   AND m1.grade = ?");
            }
            // The install_flg clause comes after the optional grade clause, and its value is added
            // last to match.
            strBuilder.AppendLine("   AND t1.install_flg = ?");
            
            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = System.Data.DbType.String,
                Value = contentId
            });
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.String,
                    Value = grade
                });
            }
            paramList.Add(new SqlParameter()
            {
                ParameterName = "install_flg",
                DbType = System.Data.DbType.String,
                Value = (int)PF.Util.Common.InstallStatus.NotInstalled
            });


            var json = DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), strBuilder.ToString(), paramList);
            if (string.IsNullOrEmpty(json))
            {
                return new List<ShareLeaningHistory>();
            }

            return CommonUtil.ConvertJson2EntityList<ShareLeaningHistory>(json);  
        }
        /// <summary>
        /// Logically deletes the live rows of one content, and one grade unless the grade is 0, in
        /// the given connection. It clears that content's history folder in the background and
        /// returns false when no row changed.
        /// </summary>
        private bool DeleteLeaningHistoryByContentDelete(DbConnection systemConn,CommonInfo commonInfo, string contentId,string grade,string sysDate)
        {
            bool result = true;
            //学習履歴削除処理 
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("UPDATE ");
            strBuilder.AppendLine(" t_learning_history ");
            strBuilder.AppendLine("SET ");
            strBuilder.AppendLine(" sync_flg = ? ");
            strBuilder.AppendLine(",del_flg = ? ");
            strBuilder.AppendLine(",update_datetime = ? ");
            strBuilder.AppendLine("WHERE");
            strBuilder.AppendLine("    content_id = ? ");
            strBuilder.AppendLine("AND del_flg = ? ");

            var paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter()
            {
                ParameterName = "sync_flg",
                DbType = System.Data.DbType.Byte,
                Value = 0
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "del_flg",
                DbType = System.Data.DbType.Byte,
                Value = 1
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "update_datetime",
                DbType = System.Data.DbType.String,
                Value = sysDate
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "content_id",
                DbType = System.Data.DbType.String,
                Value = contentId
            });
            paramList.Add(new SqlParameter()
            {
                ParameterName = "del_flg2",
                DbType = System.Data.DbType.Byte,
                Value = 0
            });

            // Convert.ToInt32 turns a null grade into 0, which skips the grade filter; a
            // non-numeric grade throws. The grade clause is appended last, and its value is added
            // last to keep the order aligned.
            if (Convert.ToInt32(grade) != 0)
            {
                strBuilder.AppendLine("AND grade = ? ");
                paramList.Add(new SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.String,
                    Value = grade
                });
            }

            int resTR = DBUtil.ExecuteNonQueryWithLock(systemConn, strBuilder.ToString(), paramList);

            // The folder is removed on a background task, so the result reflects only the row
            // update.
            Task.Factory.StartNew(() =>
            {
                this.DeleteHistoryFolder(commonInfo, contentId);
            });

            if (resTR == 0)
            {
                result = false;
            }

            return result;
        }

    }
}
