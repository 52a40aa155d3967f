/*
 * A static front for the database calls: each method fetches the accessor from
 * SQLiteAccessor.GetInstance() on every call and hands its arguments on unchanged, so callers
 * never hold an accessor themselves. A connection from OpenDb is what ExecuteQuery,
 * ExecuteNonQuery and CloseDb expect as their first argument. CreateDb is the only method that
 * adds a check of its own before delegating.
 */
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using PF.Util;

namespace TorneTec.Model
{
    /// <summary>
    /// データベースユーティリティ
    /// </summary>
    public static class DBUtil
    {
        /// <summary>
        /// データベースを開く
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="decryptPassword"></param>
        /// <returns></returns>
        public static DbConnection OpenDb(string dbPath, string decryptPassword = "")
        {
            var dba = SQLiteAccessor.GetInstance();
            // A null or empty password picks the one-argument overload, so the default "" means
            // opening without a password.
            return string.IsNullOrEmpty(decryptPassword) ? dba.OpenDb(dbPath) : dba.OpenDb(dbPath, decryptPassword);
        }

        /// <summary>
        /// クエリを実行する。
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(DbConnection conn, string sql, List<DbParameter> paramList)
        {
            var dba = SQLiteAccessor.GetInstance();
            return dba.ExecuteNonQuery(conn, sql, paramList);
        }

        /// <summary>
        /// クエリの実行
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public static string ExecuteQuery(DbConnection conn, string sql, List<DbParameter> paramList = null)
        {
            var dba = SQLiteAccessor.GetInstance();
            return dba.ExecuteQuery(conn, sql, paramList);
        }

        /// <summary>
        /// データベースを閉じる
        /// </summary>
        /// <returns></returns>
        public static bool CloseDb(DbConnection conn)
        {
            var dba = SQLiteAccessor.GetInstance();
            return dba.CloseDb(conn);
        }

        /// <summary>
        /// データベースを生成する
        /// </summary>
        /// <returns></returns>
        public static bool CreateDb(string path)
        {
            // If a file already exists at the path, the method returns false and the path is never
            // passed to the accessor's CreateDb. This keeps an existing file from being handed to
            // it again.
            if (File.Exists(path))
            {
                return false;
            }

            var dba = SQLiteAccessor.GetInstance();
            return dba.CreateDb(path);
        }
    }
}
