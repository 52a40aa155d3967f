/*
 * Runs the updater once. It resolves the AppData folder and, when the version database folder
 * needs admin rights, restarts itself elevated and returns early. Otherwise it registers each
 * version entry read from the updater into that database and maps the outcome to an exit code.
 * That code is also written to a result file under AppData's tmp folder, which the restart path
 * skips.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using PF.Model;
using PF.Util;

namespace HimaPokeUpdate
{
    /// <summary>
    /// Updaterの起動クラスです。
    /// 引数: [AppDataのパス](省略時はプラットフォーム設定ファイルのappDataSavePath)
    /// 終了コード: 0 登録した / 1 登録対象なし / 2 管理者権限で再起動した / 9 エラー
    /// 終了コード 0, 1, 9 は {AppData}\tmp\HimaPokeUpdateResult.txt にも書き出す(ビューアーが次回起動時に読む)。
    /// </summary>
    static class Program
    {
        private static ILogger logger = LoggerPool.GetLogger();

        public const int RESULT_REGISTERED = 0;
        public const int RESULT_NOTHING = 1;
        public const int RESULT_RESTART_AS_ADMIN = 2;
        public const int RESULT_ERROR = 9;

        [STAThread]
        static int Main(string[] args)
        {
            logger.Start(args);
            // A command-line argument takes precedence over the settings file.
            string appData = args.Length > 0 ? args[0] : CommonUtil.ReadXmlFile<PlatformSetting>(CommonUtil.GetFullPathForPF(@"..\..\Xml\platform-setting.xml")).AppDataSavePath;
            // An empty or missing path from the settings file falls back to a HimaPoke folder
            // under the default user's AppData.
            if (string.IsNullOrEmpty(appData))
            {
                appData = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "HimaPoke");
            }
            int result;
            try
            {
                string localVersionDbPath = CommonUtil.GetLocalVersionDBPath(appData);
                if (CommonUtil.IsNeedAdminForUpdate(Path.GetDirectoryName(localVersionDbPath)))
                {
                    CommonUtil.RestartAsAdmin();
                    return RESULT_RESTART_AS_ADMIN;
                }

                // 20年度のバージョン情報をUpdaterで管理しているDBに登録
                List<VersionInfo> versionInfoList = CommonUtil.GetVersionInfoFromUpdater(appData);
                DbConnection conn = DBUtil.OpenDb(localVersionDbPath);
                int count = 0;
                foreach (VersionInfo versionInfo in versionInfoList)
                {
                    // The count adds up the value returned for each entry. With three entries
                    // returning 1, 0 and 1 it is 2, giving result 0; if all return 0, the result
                    // is 1.
                    count += CommonUtil.InsertVersionUpInfo20(conn, versionInfo);
                }
                DBUtil.CloseDb(conn);
                logger.Info(string.Format("登録件数:{0}", count));
                result = count > 0 ? RESULT_REGISTERED : RESULT_NOTHING;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                result = RESULT_ERROR;
            }
            try
            {
                File.WriteAllText(Path.Combine(appData, @"tmp\HimaPokeUpdateResult.txt"), result.ToString());
            }
            catch (Exception ex)
            {
                // AppDataが無い等で結果ファイルを書けない
                logger.Error(ex);
                // If the result cannot be recorded, the run is reported as an error even when
                // registration succeeded.
                result = RESULT_ERROR;
            }
            logger.End(result);
            return result;
        }
    }
}
