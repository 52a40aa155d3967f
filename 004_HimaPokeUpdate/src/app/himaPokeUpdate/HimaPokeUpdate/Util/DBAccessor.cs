using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PF.Util
{
    /// <summary>
    /// Base contract for database access. ExecuteQuery returns the rows as a JSON array string.
    /// Parameters are bound by position to "?" placeholders, so the order of paramList must follow
    /// the placeholders in the SQL, and parameter names carry no meaning for binding.
    /// </summary>
    public abstract class DBAccessor
    {
        /// <summary>
        /// DBを開くメソッドです。
        /// </summary>
        /// <param name="dbPath">dbのパス</param>
        /// <returns>DBConnection</returns>
        public abstract DbConnection OpenDb(string dbPath);

        /// <summary>
        /// DBを開くメソッドです。
        /// </summary>
        /// <param name="dbPath">DBのパス</param>
        /// <param name="decrpytPassword">復号パスワード</param>
        /// <returns></returns>
        public abstract DbConnection OpenDb(string dbPath, string decrpytPassword);

        /// <summary>
        /// 引数のDBに対してSQLを実行するメソッドです。
        /// SELECT 対象文字列
        ///   FROM 対象テーブル
        ///   WHERE 条件１ = パラメータ１ 等と記述しパラメータ１に対する値を引き渡す。      
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <param name="sql">SQL文</param>
        /// <param name="paramList">パラメータクラスリスト</param>
        /// <returns>検索結果(JSON文字列)</returns>
        public abstract String ExecuteQuery(DbConnection conn, String sql,
                              List<DbParameter> paramList = null);

        /// <summary>
        /// 更新系SQLを実行するメソッドです。
        /// UPDATE FROM 対象テーブル
        ///  SET 項目名 = 変更値
        ///  WHERE 条件１ = パラメータ１ や
        /// INSERT INTO 対象テーブル
        ///   (項目名１, 項目名２) VALUES(?,?) 等と記述しパラメータに対する値を引き渡す。
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <param name="sql">SQL文</param>
        /// <param name="paramList">パラメータリスト</param>
        /// <returns>1:成功 2:失敗</returns>
        public abstract int ExecuteNonQuery(DbConnection conn, String sql,
                               List<DbParameter> paramList);
        /// <summary>
        /// DBを閉じるメソッドです。
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <returns>true=成功/false=失敗</returns>
        public abstract bool CloseDb(DbConnection conn);

        /// <summary>
        /// DBを作成するメソッドです。
        /// </summary>
        /// <param name="path">DBファイルのパス</param>
        /// <returns>true=成功/false=失敗</returns>
        public abstract bool CreateDb(string path);
    }
}
