/*
 * Static entry point to the database layer. Each call forwards to the single SQLiteAccessor
 * instance, so every connection opened here is a SQLite connection, and one accessor with its
 * logger serves all callers. OpenDb picks the password overload only for a non-empty password.
 * ExecuteQuery and ExecuteNonQuery pass straight through, and CloseDb and CreateDb wrap the
 * accessor with fixed results.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace PF.Util
{
    public static class DBUtil
    {
        /// <summary>
        /// OpenDbメソッドです。
        /// </summary>
        /// <param name="dbPath">DBファイルのパス</param>
        /// <param name="decryptPassword">復号パスワード</param>
        /// <returns>DBコネクション</returns>
        public static DbConnection OpenDb(String dbPath, String decryptPassword = "")
        {
            DBAccessor accsessor = SQLiteAccessor.GetInstance();

            // An empty or null password opens the file with a plain connection string; any other
            // value goes into the password part of it.
            if (!String.IsNullOrEmpty(decryptPassword))
            {
                return accsessor.OpenDb(dbPath, decryptPassword);
            }
            else
            {
                return accsessor.OpenDb(dbPath);
            }
        }

        /// <summary>
        /// OpenDbメソッドです。
        /// </summary>
        /// <param name="dbPath">DBファイルのパス</param>
        /// <param name="mode">OPEN モード</param>
        /// <param name="decryptPassword">復号パスワード</param>
        /// <returns>DBコネクション</returns>
        public static DbConnection OpenDb(String dbPath, int mode, String decryptPassword = "")
        {
            DBAccessor accsessor = SQLiteAccessor.GetInstance();

            if (!String.IsNullOrEmpty(decryptPassword))
            {
                return accsessor.OpenDb(dbPath, decryptPassword);
            }
            else
            {
                return accsessor.OpenDb(dbPath);
            }
        }

        /// <summary>
        /// SELECT文を実行し、結果をStringで取得するメソッドです。
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <param name="sql">SQL</param>
        /// <param name="paramList">パラメータリスト</param>
        /// <returns>JSON文字列</returns>
        public static String ExecuteQuery(DbConnection conn, String sql,
                              List<DbParameter> paramList = null)
        {
            return SQLiteAccessor.GetInstance().ExecuteQuery(conn, sql, paramList);
        }

        /// <summary>
        /// updateを実行するメソッドです
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <param name="sql">SQL</param>
        /// <param name="paramList">パラメータリスト</param>
        /// <returns>1=処理成功/2=処理失敗/3=一意制約エラー</returns>
        public static int ExecuteNonQuery(DbConnection conn, String sql,
                               List<DbParameter> paramList)
        {
            // Returns SQLite's affected-row count; a failing statement is logged and thrown rather
            // than turned into an error code.
            return SQLiteAccessor.GetInstance().ExecuteNonQuery(conn, sql, paramList);
        }

        /// <summary>
        /// DBを閉じるメソッドです。
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <returns>true=成功/false=false</returns>
        public static bool CloseDb(DbConnection conn)
        {
            SQLiteAccessor.GetInstance().CloseDb(conn);
            // Always reports true; the accessor's own result is not checked, and a failure inside
            // it throws instead.
            return true;
        }

        /// <summary>
        /// DBを作成するメソッドです。
        /// </summary>
        /// <param name="path">DBファイルのパス</param>
        /// <returns>true=成功/false=失敗</returns>
        public static bool CreateDb(string path)
        {
            // An existing file is left untouched and reported as false, so an existing database is
            // never overwritten.
            if (File.Exists(path))
            {
                return false;
            }

            return SQLiteAccessor.GetInstance().CreateDb(path);
        }
    }
}
