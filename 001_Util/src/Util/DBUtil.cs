/*
 * Provides a static front end that passes database calls to the SQLiteAccessor instance. The
 * OpenDb overload that takes a mode records a startup mode, and ExecuteNonQuery later checks that
 * mode to skip writes in PC mode. ExecuteNonQueryWithLock waits until a lock-file check on the
 * history save location succeeds, runs the write, and then removes the lock file.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;

using PF.Model;


namespace PF.Util
{
    public static class DBUtil
    {
        /// <summary>
        /// 起動モード
        /// </summary>
        static int startupMode = 0;

        /// <summary>
        /// DBSQLiteを開いて、DbConnectionを戻す
        /// </summary>
        /// <param name="dbpath"></param>
        public static DbConnection OpenDb(string dbPath, string decryptPassword = "")
        {
            DBAccessor accessor = SQLiteAccessor.GetInstance();

            // A null or empty password selects the accessor overload that takes no password.
            if (!string.IsNullOrEmpty(decryptPassword))
            {
                return accessor.OpenDb(dbPath,decryptPassword);
            }
            else
            {
                return accessor.OpenDb(dbPath);
            }

        }


        public static DbConnection OpenDb(string dbPath, int mode, string decryptPassword = "")
        {
            // The mode is stored before the database is opened and stays in effect for every later
            // ExecuteNonQuery, including calls made through the lock wrapper.
            startupMode = mode;
            DBAccessor accessor = SQLiteAccessor.GetInstance();

            if (!string.IsNullOrEmpty(decryptPassword))
            {
                return accessor.OpenDb(dbPath, decryptPassword);
            }
            else
            {
                return accessor.OpenDb(dbPath);
            }
        }

        public static string ExecuteQuery(DbConnection conn, string sql, List<DbParameter> paramList = null)
        {
            var db = SQLiteAccessor.GetInstance();
            // ContentScan converts this returned string with ConvertJson2EntityList, so callers
            // treat it as JSON.
            return db.ExecuteQuery(conn, sql, paramList);
        }

        /// <summary>
        /// SQLを実行し、更新件数を戻す
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(DbConnection conn, string sql, List<DbParameter> paramList)
        {
            // In PC mode this returns -1 without touching the database, so callers get -1 instead
            // of an affected-row count.
            if (startupMode == (int)CommonConst.PF_Mode.PF_MODE_PC)
            {
                return -1;
            }
            var db = SQLiteAccessor.GetInstance();
            return db.ExecuteNonQuery(conn, sql, paramList);
        }

        /// <summary>
        /// UPDATE/INSERT/DELETEを実行し、更新件数を戻す(ロック制御付き)
        /// ※cameo_history.dbへアクセスする場合に以下メソッドを使う
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public static int ExecuteNonQueryWithLock(DbConnection conn, string sql, List<DbParameter> paramList)
        {
            // The same HistorySavePath and HistorySaveType are used for both the lock check and
            // the lock deletion.
            CommonInfo com = CommonUtil.GetCommonInfo();
            // ファイル削除時間
            int pfDelFlgtime = CommonUtil.GetPlatformSetting().DeleteLockFileTime;

            // ロックファイルチェック
            while (!CommonUtil.checkLockFile(com.HistorySavePath, com.HistorySaveType, pfDelFlgtime))
            {
                // ロックファイルがある⇒ロックファイルが削除されるまでSleepをはさみつつループ
                Thread.Sleep(CommonUtil.GetPlatformSetting().HistoryDbAccessSleepTime);
                // The loop has no attempt limit; it sleeps HistoryDbAccessSleepTime between checks
                // until checkLockFile returns true.
                continue;
            }

            // The finally block deletes the lock file even when the statement throws or PC mode
            // returns -1.
            try
            {
                // いわゆるロック中DBアクセス処理
                return DBUtil.ExecuteNonQuery(conn, sql.ToString(), paramList);
            }
            finally
            {
                //  ロックファイル削除
                CommonUtil.deleteLockFile(com.HistorySavePath, com.HistorySaveType);
            }
        }

        /// <summary>
        /// SQLiteのDBを閉じる
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static bool CloseDb(DbConnection conn)
        {
            var accessor = SQLiteAccessor.GetInstance();
            accessor.CloseDb(conn);
            // True is returned whatever the accessor's CloseDb result is.
            return true;
        }

        /// <summary>
        /// SQLiteのDBを作成する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool CreateDb(string path)
        {
            //ファイルがなければCreate
            if (System.IO.File.Exists(path))
            {
                // An existing file is left untouched and reported as false; otherwise the
                // accessor's result is returned.
                return false;
            }
            else
            {
                var accessor = SQLiteAccessor.GetInstance();
                return accessor.CreateDb(path);
            }
        }
    }
}
