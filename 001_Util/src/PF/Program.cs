/*
 * Runs the viewer as a single instance: a named mutex built from the product name is taken without
 * waiting, and a launch that fails to get it does nothing. When the registry check passes, Main
 * runs a fixed chain of static setup steps before Application.Run blocks on the Viewer form. These
 * steps set the log folder, hand the startup parameters to the BridgeContent singleton, check the
 * install, copy files, update the DB file, clean up folders, register the key and set browser
 * compatibility mode. After the form closes, or if anything throws, the browser mode is restored
 * through SetBrowserFinishMode.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Data.Common;
using System.Collections.Generic;
using PF.Util;
using PF.Util.Common;
using PF.Logic;
using System.Threading.Tasks;

namespace PF
{
    /// <summary>
    /// ここからビューワー(本体)が呼ばれる
    /// </summary>
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Any exception from setup or from the form's message loop reaches the catch below,
            // which restores the browser mode before rethrowing.
            try
            {
                //多重起動防止時に ”ProductName”で多重起動検知するので、そちらをmutex名にする
                Mutex mutex = new Mutex(false, Application.ProductName);

                //WaitOneの引数が0なので待たずに結果が返る。falseの場合は既に起動済みなので何もしない。
                if (mutex.WaitOne(0, false))
                {
                    CommonUtil.SetLogOutputFolder();

                    // The arguments are converted and stored on the BridgeContent singleton;
                    // args[0] is also read on its own below as the console name.
                    Dictionary<string, string> startupParamDic = CommonUtil.ConvertArgsToDic(args);
                    BridgeContent.GetInstance().SetStartupParameters(startupParamDic);
                    CommonUtil.WriteTextTerminalSpec();

                    // 起動モードの取得
                    CommonUtil.GetStartupMode();

                    // レジストリにPFのパスが登録されているか
                    if (CommonUtil.CheckPFRegistry())
                    {
                        string osaifuConsoleName = string.Empty;
                        // With no arguments the console name stays empty and is passed to the
                        // install check that way.
                        if (args.Length > 0)
                        {
                            osaifuConsoleName = args[0];
                        }

                        //// サーバ登録済みの場合のみ処理を行う ////
                        // 管理者権限有無のフラグをこの時点で取得しておく
                        // ここでの処理がこのタイミングで行われなくても大丈夫なので非同期で開始させる
                        Task.Factory.StartNew(() =>
                        {
                            // Runs on a thread-pool task that is never awaited, so it may still be
                            // running while the steps below and the form start.
                            BridgeContent.GetInstance().IsAdministratorsMember();
                        });

                        // 各種パスのレジストリ登録チェック
                        CommonUtil.WriteAppDataPath();

                        // インストールが完了していない場合はここで処理を終了
                        if (!CommonUtil.CheckInstallCompleted(osaifuConsoleName))
                        {
                            return;
                        }

                        CommonUtil.CopyPFUseFile();

                        // DBファイルの存在チェックと更新確認処理
                        ContentCommonLogic cm = new ContentCommonLogic();
                        cm.CheckUpdateDBFile();

                        // 不要フォルダ削除処理(既存の他PFに影響がないようインストール完了の判定後に行う) 
                        CommonUtil.DeleteUnnecessaryFolder();

                        // 設置したPFのシリアル登録
                        new ContentCommonLogic().RegisterInstallKeyIfNeed();

                        //flashtrustファイルの作成
                        CommonUtil.CreateFlashTrustFile();

                        //ブラウザを互換モードに設定する
                        WebUtil.SetBrowserCompatibilityMode(true);

                        Application.EnableVisualStyles();

                        //意図しない動作を防ぐため追加
                        Application.SetCompatibleTextRenderingDefault(false);

                        // Blocks until the Viewer form closes; the browser-mode restore just after
                        // it covers this normal exit path.
                        Application.Run(new Viewer());

                        //ブラウザ情報をもとに戻す
                        CommonUtil.SetBrowserFinishMode();
                    }
                }

                // Keeps the mutex reachable through Application.Run, so the garbage collector
                // cannot finalize it and release the single-instance lock while the viewer is
                // open.
                System.GC.KeepAlive(mutex);
                mutex.Close();
            }
            catch (Exception e)
            {
                CommonUtil.SetBrowserFinishMode();
                throw e;
            }
        }

    }
}
