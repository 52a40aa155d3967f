using System.Collections.Generic;
using System.Data.Common;

namespace TorneTec.Model
{
    /// <summary>
    /// データベースアクセスプロバイダ的　互換性調整用
    /// </summary>
    public abstract class DBAccessor
    {
        /// <summary>
        /// データベースを開く
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public abstract DbConnection OpenDb(string dbPath);

        /// <summary>
        /// データベースを開く
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="decrpytPassword"></param>
        /// <returns></returns>
        public abstract DbConnection OpenDb(string dbPath, string decrpytPassword);

        /// <summary>
        /// クエリの実行
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public abstract string ExecuteQuery(DbConnection conn, string sql, List<DbParameter> paramList = null);

        /// <summary>
        /// データベース系の更新SQL
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public abstract int ExecuteNonQuery(DbConnection conn, string sql, List<DbParameter> paramList);

        /// <summary>
        /// データベースを閉じる
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public abstract bool CloseDb(DbConnection conn);

        /// <summary>
        /// データベースを生成する
        /// </summary>
        /// <returns></returns>
        public abstract bool CreateDb(string path);
    }
}
