/*
 * Defines the abstract contract for database access: opening a database with or without a
 * decryption password, running queries that return a string, running statements that return a
 * count, and closing or creating a database.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace PF.Util
{
    public abstract class DBAccessor
    {
        public abstract DbConnection OpenDb(string dbPath);
        public abstract DbConnection OpenDb(string dbPath,string decrpytPassword);
        /// <summary>
        /// The parameter list is optional here, but ExecuteNonQuery requires one to be passed.
        /// </summary>
        public abstract string ExecuteQuery(DbConnection conn, string sql,List<DbParameter> paramList=null);
        public abstract int ExecuteNonQuery(DbConnection conn, string sql, List<DbParameter> paramList);
        public abstract bool CloseDb(DbConnection conn);
        public abstract bool CreateDb(string path);
    }
}
