/*
 * Creates an encrypted SQLite database through the updater assembly's DBUtil and writes one row.
 * It reads the row back as JSON, then reopens the file with another password and expects the first
 * query to fail. The extern alias picks the updater's copy of PF.Util.DBUtil.
 */
extern alias updater;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using Xunit;
using DBUtil = updater::PF.Util.DBUtil;

namespace HimaPoke.Tests
{
    /// <summary>
    /// SQLiteAccessor(004・ビューアー共通)をDBUtil経由で使う: 暗号化DBの作成、JSONでの取得、誤パスワードの拒否。
    /// </summary>
    public class SQLiteAccessorTest
    {
        [Fact]
        public void EncryptedDatabaseRoundTripAndWrongPasswordRefused()
        {
            // TempDir gives a fresh folder on every call, so the database starts absent.
            string path = Path.Combine(TestPaths.TempDir(), "enc.db");
            Assert.True(DBUtil.CreateDb(path));

            DbConnection conn = DBUtil.OpenDb(path, 1, "secret");
            DBUtil.ExecuteNonQuery(conn, "CREATE TABLE t_sample (id INTEGER, name TEXT, memo TEXT)", new List<DbParameter>());
            // Values bind to the "?" placeholders in list order; the DBNull for memo comes back as
            // an empty string in the JSON.
            int count = DBUtil.ExecuteNonQuery(conn, "INSERT INTO t_sample VALUES (?, ?, ?)",
                new List<DbParameter>
                {
                    // 呼出し側と同じくSqlParameterで渡す
                    new SqlParameter { DbType = DbType.Int32, Value = 1 },
                    new SqlParameter { DbType = DbType.String, Value = "一" },
                    new SqlParameter { DbType = DbType.String, Value = System.DBNull.Value },
                });
            Assert.Equal(1, count);

            // 値はすべて文字列、NULLは空文字になる
            Assert.Equal("[{\"id\":\"1\",\"name\":\"一\",\"memo\":\"\"}]", DBUtil.ExecuteQuery(conn, "SELECT * FROM t_sample"));
            // A query that matches no row yields an empty string, not "[]".
            Assert.Equal("", DBUtil.ExecuteQuery(conn, "SELECT * FROM t_sample WHERE id = ?", new List<DbParameter> { new SqlParameter { DbType = DbType.Int32, Value = 2 } }));
            DBUtil.CloseDb(conn);

            // Opening with the wrong password does not throw here; the failure comes on the first
            // query, which SQLite reports as "not a database".
            DbConnection wrong = DBUtil.OpenDb(path, 1, "other");
            var ex = Assert.ThrowsAny<SQLiteException>(() => DBUtil.ExecuteQuery(wrong, "SELECT * FROM t_sample"));
            Assert.Contains("not a database", ex.Message);
            DBUtil.CloseDb(wrong);
        }
    }
}
