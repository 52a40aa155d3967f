/*
 * Implements the database operations with System.Data.SQLite behind one shared instance. OpenDb
 * builds a connection string from the path and opens it. ExecuteQuery runs a SELECT and returns
 * every row as a JSON array of string values, and ExecuteNonQuery runs an insert or update and
 * returns the affected-row count. CloseDb releases the connection and the provider's pooled
 * handles. Both execute methods bind parameters by position, log the SQL and its parameters
 * between Start and End lines, and log and rethrow any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Security.Permissions;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace PF.Util
{
    public class SQLiteAccessor : DBAccessor
    {
        /// <summary>
        /// Created once, on first use of the class; the private constructor makes GetInstance the
        /// only way to reach it.
        /// </summary>
        private static SQLiteAccessor instance = new SQLiteAccessor();
        /// <summary>
        /// Field initializers run inside the constructor, so the stack frame LoggerPool inspects
        /// belongs to this class and the logger is named after SQLiteAccessor.
        /// </summary>
        private ILogger logger = LoggerPool.GetLogger();

        private SQLiteAccessor()
        {

        }

        public static SQLiteAccessor GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// SQLite DBを開くメソッドです。
        /// </summary>
        /// <param name="dbPath">dbのパス</param>
        /// <returns>DBConnection</returns>
        public override DbConnection OpenDb(string dbPath)
        {
            DbConnection conn = new SQLiteConnection(("Data Source =" + dbPath + "").Replace("file:///", "").Replace("/", @"\").Replace('\\', Path.DirectorySeparatorChar));
            conn.Open();

            return conn;
        }

        /// <summary>
        /// SQLite DBを開くメソッドです。
        /// </summary>
        /// <param name="dbPath">dbのパス</param>
        /// <param name="decrpytPassword">復号パスワード</param>
        /// <returns>DBConnection</returns>
        public override DbConnection OpenDb(string dbPath, string decrpytPassword)
        {
            // The same replacements apply to the whole string, password part included, before the
            // provider opens and decrypts the file.
            DbConnection conn = new SQLiteConnection(("Data Source =" + dbPath + ";password=" + decrpytPassword).Replace("file:///", "").Replace("/", @"\").Replace('\\', Path.DirectorySeparatorChar));
            conn.Open();

            return conn;
        }

        /// <summary>
        /// 引数のDBに対してSQLを実行するメソッドです。
        /// SELECT 対象文字列
        ///   FROM 対象テーブル
        ///   WHERE 条件１ = パラメータ１ 等と記述しパラメータ１に対する値を引き渡す。      
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <param name="sql">SQL文</param>
        /// <param name="paramList">パラメータリスト</param>
        /// <returns>検索結果(JSON文字列)</returns>
        public override string ExecuteQuery(DbConnection conn, string sql, List<DbParameter> paramList = null)
        {
            try
            {
                logger.Start();

                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                MemoryStream ms = new MemoryStream();
                XmlDictionaryWriter jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(ms);
                StringBuilder sbAll = new StringBuilder();

                SQLiteCommand command = ((SQLiteConnection)conn).CreateCommand();
                command.CommandText = sql;


                //ログ出力
                StringBuilder sbLog = new StringBuilder();
                sbLog.AppendFormat("SQL:{0}{1}", Environment.NewLine, sql);

                if (paramList != null)
                {
                    sbLog.AppendLine("");
                    sbLog.AppendLine("Parameters:");

                    int count = 1;
                    foreach (DbParameter param in paramList)
                    {
                        // Only DbType and Value are copied; the new parameter has no name, so
                        // values bind to the ? placeholders in list order.
                        command.Parameters.Add(new SQLiteParameter(param.DbType, param.Value));

                        //ログ出力
                        sbLog.AppendFormat("No:{0},Name:{1},Value:{2}{3}", count++, param.ParameterName, param.Value, Environment.NewLine);
                    }

                    // Prepare runs only when parameters were supplied.
                    command.Prepare();
                }
                //ログ出力
                logger.Info(sbLog.ToString());

                sbAll.Append("[");
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // A statement that returns no columns or no rows yields an empty string, not
                    // "[]"; the finally block still writes the End log.
                    if (reader.FieldCount == 0 || !reader.HasRows)
                    {
                        return "";
                    }

                    while (reader.Read())
                    {
                        //変数初期化
                        dicResult = new Dictionary<string, string>();
                        // A fresh stream and writer for each row make each row a separate JSON
                        // object that is appended to sbAll.
                        ms = new MemoryStream();
                        jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(ms);

                        //列数分スキャンしクエリの結果を格納
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Every value is stored through ToString, so numbers become strings
                            // and a NULL column becomes an empty string; columns that share a name
                            // collapse into one entry.
                            dicResult[reader.GetName(i)] = reader[reader.GetName(i)].ToString();
                        }

                        //書き込み
                        jsonWriter.WriteStartDocument();
                        // A root element typed as object makes the writer emit one JSON object
                        // with a string member per column, for example {"id":"1","grade":"3"}.
                        jsonWriter.WriteStartElement("root");
                        jsonWriter.WriteAttributeString("type", "object");
                        foreach (var result in dicResult)
                        {
                            jsonWriter.WriteStartElement(result.Key);
                            jsonWriter.WriteValue(result.Value);
                            jsonWriter.WriteEndElement();
                        }
                        jsonWriter.WriteEndElement();
                        jsonWriter.Flush();
                        // The stream is rewound so the flushed bytes can be read back as text.
                        ms.Position = 0;
                        StreamReader re = new StreamReader(ms);
                        sbAll.Append(re.ReadToEnd());
                        sbAll.Append(",");
                    }
                }
                // The comma after the last row is dropped before the array is closed, so two rows
                // give [{...},{...}].
                sbAll.Remove(sbAll.Length - 1, 1);
                sbAll.Append("]");
                return sbAll.ToString();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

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
        public override int ExecuteNonQuery(DbConnection conn, string sql, List<DbParameter> paramList)
        {
            try
            {
                logger.Start();

                SQLiteCommand command = ((SQLiteConnection)conn).CreateCommand();
                command.CommandText = sql;

                //ログ出力
                StringBuilder sbLog = new StringBuilder();
                sbLog.AppendFormat("SQL:{0}{1}", Environment.NewLine, sql);
                sbLog.AppendLine("");
                sbLog.AppendLine("Parameters:");

                int count = 1;
                foreach (DbParameter param in paramList)
                {
                    // Unlike ExecuteQuery, this method needs a non-null paramList, since the
                    // foreach would throw on null, and Prepare always runs.
                    command.Parameters.Add(new SQLiteParameter(param.DbType, param.Value));
                    //ログ出力
                    sbLog.AppendFormat("No:{0},Name:{1},Value:{2}{3}", count++, param.ParameterName, param.Value, Environment.NewLine);
                }
                command.Prepare();

                //ログ出力
                logger.Info(sbLog.ToString());

                // Returns SQLite's affected-row count, for example 1 for a single-row insert;
                // errors such as constraint violations are logged and rethrown as SQLiteException,
                // which InsertVersionUpInfo20 checks for.
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// DBを閉じるメソッドです。
        /// </summary>
        /// <param name="conn">DBコネクション</param>
        /// <returns>true=成功/false=失敗</returns>
        public override bool CloseDb(DbConnection conn)
        {
            conn.Close();
            conn.Dispose();
            // After the close, pooled connections are cleared and finalizers are run, so no
            // leftover SQLite handle keeps the database file open.
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }

        /// <summary>
        /// DBを作成するメソッドです。
        /// </summary>
        /// <param name="path">DBファイルのパス</param>
        /// <returns>true=成功/false=失敗</returns>
        public override bool CreateDb(string path)
        {
            try
            {
                // CreateFile makes an empty database file, and any failure is reported as false
                // rather than thrown.
                SQLiteConnection.CreateFile(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
