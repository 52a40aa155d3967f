extern alias updater;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Xunit;
using DBUtil = updater::PF.Util.DBUtil;

namespace HimaPoke.Tests
{
    /// <summary>
    /// ビルドが作るPFROOTのコアDB: コードのパスワードで開けて共通設定が読め、違うパスワードでは開けない。
    /// </summary>
    public class DataLayoutTest
    {
        [Fact]
        public void BuiltCoreDatabaseOpensOnlyWithTheCodesPassword()
        {
            string corePath = Path.Combine(TestPaths.PFRoot, "Database", "kbnCore.db");
            DbConnection conn = DBUtil.OpenDb(corePath, 1, "<DB_PASSWORD>");
            Assert.Equal("[{\"nendo\":\"2020\"}]", DBUtil.ExecuteQuery(conn, "SELECT nendo FROM t_common_setting"));
            DBUtil.CloseDb(conn);

            DbConnection wrong = DBUtil.OpenDb(corePath, 1, "DB_PASSWORD_PLACEHOLDER");
            Assert.ThrowsAny<SQLiteException>(() => DBUtil.ExecuteQuery(wrong, "SELECT nendo FROM t_common_setting"));
            DBUtil.CloseDb(wrong);
        }
    }
}
