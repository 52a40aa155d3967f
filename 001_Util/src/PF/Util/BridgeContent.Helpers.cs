/*
 * Bridges the desktop host and the page in the embedded browser `wbb` by calling named JavaScript
 * functions through `Document.InvokeScript`. It manages external executables, finds content on
 * CD-ROM and removable drives, and tracks which content IDs come and go between ROM reload
 * callbacks. It also wraps speech calls with start/end logging, keeps a working copy of the
 * content history database, and resets state when playback ends. Methods that can run off the UI
 * thread, such as process exit handlers and background tasks, marshal script calls through
 * `InvokeRequired`/`Invoke`. Most session fields (`openContentId`, `contentDbPath`,
 * `stopWatchProcess`, the monitoring flag) are set elsewhere and cleared together in
 * `FinishContentToStartContent`.
 */
using log4net;
using log4net.Appender;
using log4net.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PF.Constant;
using PF.ExternalTool;
using PF.Logic;
using PF.Model;
using PF.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PF.Util
{
    public partial class BridgeContent
    {
        /// <summary>
        /// Single static instance created when the type is first initialized and shared across the
        /// process.
        /// </summary>
        static BridgeContent instance = new BridgeContent();

        /// <summary>
        /// Common settings state for the open content; `FinishContentToStartContent` replaces it
        /// with a fresh empty object.
        /// </summary>
        private static CommonInfo commonInfoStatus = new CommonInfo();

        /// <summary>
        /// Per-content setting state; replaced with an empty list when playback finishes, so
        /// nothing carries over to the next content.
        /// </summary>
        private static List<ContentSetting> contentSettingStatus = new List<ContentSetting>();

        /// <summary>
        /// 不正利用対策処理結果コールバック
        /// </summary>
        /// <param name="obj"></param>
        private void ContentScanCallback(object obj)
        {
            // Stores the result as a string; the cast throws if the callback receives a non-string
            // object.
            contentScanResult = (string)obj;
        }

        /// <summary>
        /// 外部ファイルアイコンの生成
        /// </summary>
        /// <param name="entity"></param>
        private void CreateExternalFileIcon(ExternalProcess entity)
        {
            // Calls the script directly with no thread marshaling, so this must run on the
            // browser's UI thread. The six values are passed positionally and must match the
            // script function's parameter order.
            wbb.Document.InvokeScript("kbnCreateExternalFileIcon",
                new object[] {
                    entity.Id,
                    entity.IconPath,
                    entity.TapIconPath,
                    entity.ActiveIconPath,
                    entity.IsActive,
                    entity.Position
                });
        }

        /// <summary>
        /// 外部ファイルアイコンの表示を裏画面用に変更する
        /// </summary>
        private void ChangeExternalFileIcon(bool isActive, int id = -1)
        {
            // When no id is given, -1 is sent; how the script reads that value is up to the page.
            wbb.Document.InvokeScript("kbnChangeExternalFileIcon",
                new object[] {
                    isActive,
                    id
                });
        }

        /// <summary>
        /// 外部ファイルプロセス終了時の処理
        /// </summary>
        private void FinishExternalFile(object sender, EventArgs e)
        {
            // Raised from the Process.Exited event, which can fire on a worker thread; that is why
            // each script call below checks InvokeRequired.
            var wk = (System.Diagnostics.Process)sender;

            // 外部ファイル管理リストから削除
            for (int i = externalProcessList.Count - 1; i >= 0; i--)
            {
                // ストップウォッチプロセスが終了した場合の処理
                if (stopWatchProcess != null && externalProcessList[i].Id == stopWatchProcess.Id && wk.Id == stopWatchProcess.Id)
                {

                    // ストップウォッチの終了に対応する決められたJavaScriptメソッドを呼び出す
                    var stopWatchArgs = this.GetStopWatchProcessList(false);
                    MethodInvoker func = () =>
                        this.wbb.Document.InvokeScript("kbnChangeStopwatchIcon",
                            stopWatchArgs);
                    if (this.wbb.InvokeRequired)
                    {
                        this.wbb.Invoke(func);
                    }
                    else
                    {
                        func.Invoke();
                    }

                    // ストップウォッチアイコンの削除
                    func = () =>
                        this.wbb.Document.InvokeScript("kbnCheckStopwatchIcon",
                        new object[] { "delete" });
                    if (this.wbb.InvokeRequired)
                    {
                        this.wbb.Invoke(func);
                    }
                    else
                    {
                        func.Invoke();
                    }

                    stopWatchProcess.IsActive = false;
                }

                // 外部プロセスリストから該当IDを削除
                if (externalProcessList[i].Id == wk.Id)
                {
                    // Removes the first match found scanning backwards and then stops, so only one
                    // entry is removed even if the same id appears twice.
                    externalProcessList.RemoveAt(i);
                    break;
                }
            }

            //Javascript経由でアイコンを消す
            DeleteExternalFileIcon(wk.Id);
        }

        /// <summary>
        /// Sends the process id to the page as a string rather than an int, and marshals to the UI
        /// thread when needed so it can be called from the exit handler.
        /// </summary>
        private void DeleteExternalFileIcon(int id)
        {
            var callbackArgs = new object[] { id.ToString() };

            // 外部アイコンの削除に対応する決められたJavaScriptメソッドを呼び出す
            MethodInvoker func = () =>
                this.wbb.Document.InvokeScript("kbnDeleteExternalFileIcon", callbackArgs);
            if (this.wbb.InvokeRequired)
            {
                this.wbb.Invoke(func);
            }
            else
            {
                func.Invoke();
            }
        }

        /// <summary>
        /// 内部ブラウザ再開用アイコンの生成
        /// </summary>
        private void CreateReOpenInternalBrowserIcon()
        {
            // Direct script call with no marshaling; it has to be called on the UI thread.
            wbb.Document.InvokeScript("kbnCreateReOpenInternalBrowserIcon");
        }

        /// <summary>
        /// ROM読み込みのコールバック処理
        /// </summary>
        /// <param name="obj"></param>
        private void RomLoadingCallBack(object obj)
        {
            // Compares the content IDs of the previous and current ROM lists to find which one was
            // removed, then reports every current content to the page. On the first call the old
            // list is seeded with the new one, so nothing is treated as removed.
            var i = 0;
            var hasNew = "";
            var hasOld = "";
            var removeRomPath = "";
            var contentList = (List<ContentInfo>)obj;

            if (this.oldContentList == null)
            {
                this.oldContentList = contentList;
            }

            // Each ID is joined with a leading comma, so A,B,C becomes ",A,B,C" and splitting
            // gives four items, the first of them empty. The lists are compared as ordered
            // strings, so the same IDs in a new order also count as a change.
            foreach (var oldContent in oldContentList)
            {
                hasOld = hasOld + "," + oldContent.ContentId;
            }

            foreach (var newContent in contentList)
            {
                hasNew = hasNew + "," + newContent.ContentId;
            }

            if (hasNew != hasOld)
            {
                //追加か削除されたのか判断し変数を更新
                romTargetPath = new string[1];
                var hasOldSplit = hasOld.Split(',');
                var hasNewSplit = hasNew.Split(',');

                // A removal is looked for only when the new list is shorter; additions leave
                // removeRomPath empty. Example: old ",A,B,C" and new ",A,C" differ first at index
                // 2, so "B" is picked. Old ",A,B,C" and new ",A,B" match up to index 2, then index
                // 3 goes past the new array, and the catch picks "C".
                if (hasNewSplit.Count() < hasOldSplit.Count())
                {
                    foreach (var contentId in hasOldSplit)
                    {
                        // Stops at the first difference found. The check sits at the top of the
                        // loop, so the index where the difference was recorded is never
                        // overwritten.
                        if (removeRomPath != "")
                        {
                            break;
                        }

                        try
                        {
                            if(hasOldSplit[i] != hasNewSplit[i])
                            {
                                removeRomPath = hasOldSplit[i];
                            }
                        }
                        catch(Exception){
                            removeRomPath = hasOldSplit[i];
                        }
                        
                        i++;
                    }
                }

                // Remembers the current list so the next callback compares against it.
                oldContentList = contentList;
            }

            // One shared argument array is captured by the delegate and changed before each call.
            // Each Invoke completes synchronously, so every call sees the values set just before
            // it.
            object[] callbackParams = new object[] { "","","" };

            var wk = new MethodInvoker(
                ()=> this.wbb.Document.InvokeScript("pfRomLoading", callbackParams)
            );

            // An empty list still produces one call with three empty strings, so the page hears
            // that no ROM is present.
            if (contentList.Count == 0)
            {
                if (this.wbb.InvokeRequired)
                {
                    this.wbb.Invoke(wk);
                }
                else
                {
                    wk.Invoke();
                }
            }
            else
            {
                // One script call per content. The same removeRomPath goes with every row, and the
                // finally block makes the call even if filling the arguments throws.
                foreach (var content in contentList)
                {
                    try
                    {
                        callbackParams[0] = content.ContentId;
                        callbackParams[1] = content.Grade;
                        callbackParams[2] = removeRomPath;
                    }
                    finally
                    {

                        if (this.wbb.InvokeRequired)
                        {
                            this.wbb.Invoke(wk);
                        }
                        else
                        {
                            wk.Invoke();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// This and the following speech and grade wrappers share one pattern: log start, pass the
        /// call on to the logic object (speech calls also receive the browser), log and rethrow any
        /// exception, and log end in every case.
        /// </summary>
        public void ReadingBook(string ssml, int rate)
        {
            try
            {
                logger.Start();
                speechSynthesizerLogic.ReadingBook(ssml, rate, wbb);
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

        public void PauseReading()
        {
            try
            {
                logger.Start();
                speechSynthesizerLogic.PauseReading();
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

        public void CancelSpeaking()
        {
            try
            {
                logger.Start();
                speechSynthesizerLogic.CancelSpeaking();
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

        public string GetEnableInputGrade(string contentId)
        {
            try
            {
                logger.Start();
                ContentCommonLogic cc = new ContentCommonLogic();
                return cc.GetEnableInputGrade(contentId);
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

        public void changePlaySpeed(string ssml, int rate)
        {
            try
            {
                logger.Start();
                speechSynthesizerLogic.changePlaySpeed(ssml, rate, wbb);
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

        public void SetVolume(int value)
        {
            try
            {
                logger.Start();
                // Called on the type rather than on the speechSynthesizerLogic instance, so the
                // volume is not tied to a particular synthesizer object.
                SpeechSynthesizerLogic.SetVolume(value);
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
        /// コンテンツ取得処理
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <param name="contentId"></param>
        /// <param name="discId"></param>
        /// <param name="targetFolderPath"></param>
        private string GetTargetPathForROM(string searchPattern, string contentId, string discId = null, string targetFolderPath = null)
        {
            // Searches only ready CD-ROM and removable drives for files matching searchPattern
            // under each disc folder of the platform content path. Returns the first hit's path,
            // or an empty string if nothing is found. The romTargetPath field is left holding the
            // result array as a side effect.
            try
            {
                logger.Start();
                logger.Info($"[パラメータ] searchPattern:{searchPattern},contentId:{contentId},diskId:{discId},targetFolderPath:{targetFolderPath}");

                // 存在フラグ：都度trueデフォルトfalse
                bool existsFlg = false;

                // ROMがある場合はその情報がセットされている
                romTargetPath = null;

                // Drives are searched in the order the system lists them, and the first drive that
                // yields a match ends the search.
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    //リムーバブルディスク、光学メディア対応
                    if (driveInfo.DriveType != DriveType.CDRom && driveInfo.DriveType != DriveType.Removable)
                    {
                        continue;
                    }

                    // ドライブの準備ができているかどうかのチェック（大半のパス情報で問題が発生するので）
                    if (!driveInfo.IsReady)
                    {
                        continue;
                    }

                    // 配布コンテンツだけ検索。エラーはスキップ
                    try
                    {
                        // Any failure while listing or reading one drive goes to the catch below
                        // and that drive is skipped, so a bad disc does not stop the search of the
                        // others.
                        string[] directories = Directory.GetDirectories(Path.Combine(driveInfo.Name, CommonUtil.GetPlatformSetting().ContentPath));

                        if (!string.IsNullOrEmpty(discId))
                        {
                            // Plain substring match on the full directory path, so a discId that
                            // appears anywhere in the path selects that folder.
                            directories = directories.Where(x => x.IndexOf(discId) > -1).ToArray();
                        }

                        romTargetPath = null;
                        foreach (var dir in directories)
                        {
                            // Without targetFolderPath the whole folder tree is searched; with it,
                            // only files directly inside dir\targetFolderPath are checked.
                            if (string.IsNullOrEmpty(targetFolderPath))
                            {
                                logger.Info($"ターゲットパス未指定のため全検索実行 対象フォルダ:{dir},検索パターン:{searchPattern}");
                                romTargetPath = Directory.GetFiles(dir, searchPattern, SearchOption.AllDirectories);
                            }
                            else
                            {
                                romTargetPath = Directory.GetFiles(Path.Combine(dir, targetFolderPath), searchPattern, SearchOption.TopDirectoryOnly);
                            }

                            //コンテンツIDチェック
                            if (romTargetPath.Length > 0)
                            {
                                // When a discId was given, finding any file is enough. Otherwise
                                // the first file found is read as ContentInfo XML and must carry
                                // the requested contentId; if not, the result is cleared and the
                                // next folder is tried.
                                if (!string.IsNullOrEmpty(discId))
                                {
                                    existsFlg = true;
                                    break;
                                }
                                else
                                {
                                    var uri = new Uri(romTargetPath[0]);

                                    ContentInfo info = CommonUtil.ReadXmlFile<ContentInfo>(uri.LocalPath);
                                    if (info.ContentId == contentId)
                                    {
                                        existsFlg = true;
                                        break;
                                    }
                                    romTargetPath = null;
                                }
                            }
                        }

                        if (existsFlg)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                //取得済みのROMパス情報を返却
                if (romTargetPath != null && romTargetPath.Length > 0)
                {
                    // Only the first matching path is returned, even when several files matched.
                    logger.Info($"targetPath:{romTargetPath[0]}");
                    return romTargetPath[0];
                }

                logger.Info($"targetPath not found");
                return string.Empty;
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
        /// フラッシュバージョンチェック
        /// </summary>
        /// <param name="flashVersion"></param>
        /// <returns>true:要件を満たしている</returns>
        private bool CheckFlashVersion(string flashVersion)
        {
            // Expects exactly four comma-separated integers; any other count returns false, and a
            // non-numeric part makes int.Parse throw.
            var splitVersion = flashVersion.Split(',');
            if (splitVersion.Length != 4)
            {
                return false;
            }

            var currentVersion = new int[]{
                        int.Parse(splitVersion[0]),
                        int.Parse(splitVersion[1]),
                        int.Parse(splitVersion[2]),
                        int.Parse(splitVersion[3])};

            // Compares part by part from the left: the first larger part passes, the first smaller
            // part fails, and all equal passes. For example, if the required version were
            // 10,2,0,0, then "11,0,0,0" passes at the first part and "10,1,9,9" fails at the
            // second. FLASH_REQUIRED_VERSION must have at least four entries.
            for (int i = 0; i < currentVersion.Length; i++)
            {
                // 判定
                if (currentVersion[i] > PFConstants.FLASH_REQUIRED_VERSION[i])
                {
                    // メジャーバージョンが上回っている場合はチェックを抜ける
                    break;
                }
                else if (currentVersion[i] < PFConstants.FLASH_REQUIRED_VERSION[i])
                {
                    // メジャーバージョンが下回っている場合ｆはfalseを返却
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 自身を管理者権限で再起動する。
        /// </summary>
        /// <returns>管理者権限として再起動できた場合はtrue,失敗した場合はfalse</returns>
        private bool RunSelfAsAdmin()
        {
            try
            {
                logger.Start();

                // Passes the call on to CommonUtil, adding start/end and error logging; exceptions
                // are rethrown.
                return CommonUtil.RunSelfAsAdmin();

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
        /// Web教材コピー用のフォルダを削除
        /// </summary>
        private void DeleteDecryptFolder()
        {
            // Removes the tmp2 working folder and everything in it, including the database copy
            // made by CopyContentDb. Errors are logged and swallowed so cleanup never breaks the
            // caller.
            try
            {

                //Web教材コピー用のtmp2フォルダを削除
                var torimodoshiPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2");

                if (Directory.Exists(torimodoshiPath))
                {
                    Directory.Delete(torimodoshiPath, true);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// FreeDbのパスを取得
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        private string GetFreeDbPath(string contentId)
        {

            // Builds the per-content database path, for example contentId "ABC" becomes <AppData
            // default user>\Database\ABC.db. The file is not checked for existence.
            var filename = string.Format("{0}.db", contentId);
            return Path.Combine(CommonUtil.GetAppDataDefaultUser(), "Database\\", filename);
        }

        /// <summary>
        /// スタンドアロンEXEファイルを起動
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private Process ExecuteExternalFile(string filePath, string args, ProcessWindowStyle? style = null)
        {
            // Returns the started process, or null when the startup page check fails or the
            // program is already running. Callers must handle null.
            var externalUir = new Uri(filePath);

            // 起動しようとしているポートの使われ方が異なる場合は起動終了
            if (!CheckContentStartupPage(externalUir.LocalPath))
            {
                return null;
            }

            // すでに起動していない場合プロセスを起動する
            // すでに起動している場合はフォーカスをあてる
            foreach (var e in externalProcessList)
            {
                // Matches an already tracked process by exact path string. Instead of starting a
                // second copy, it brings the existing one to the front and, for the stopwatch,
                // refreshes its icon.
                if (e.ExecutePath == filePath)
                {
                    e.IsActive = true;
                    ActivateExternalProcess(e.Id);

                    if (this.stopWatchProcess != null)
                    {
                        if (e.Id == this.stopWatchProcess.Id)
                        {
                            var callbackArgs = this.GetStopWatchProcessList(false);
                            wbb.Document.InvokeScript("kbnChangeStopwatchIcon", callbackArgs);
                        }
                    }

                    return null;
                }
            }

            //2021から併用するらしい
            if (filePath.EndsWith(@"ひまわり先生2021.exe"))
            {
                //ウィンドウのタイトルをもとにプロセスを取得
                var processList = WindowUtil.GetProcessesByWindow("ひまわり先生2021");
                //エクスプローラーを除いてフィルタする

                processList = processList.Where(proc => proc.ProcessName != "explorer").ToArray();

                if (processList.Length > 0)
                {
                    ActivateExternalProcess(processList[0].Id);
                    return null;
                }
            }
            var builder = new System.Text.StringBuilder();

            if (args != null)
            {
                // Splits on single spaces and rejoins with a trailing space, so "a b" becomes "a b
                // " and repeated spaces are kept as they were.
                foreach (var str in args.Split(' '))
                {
                    builder.Append(str);
                    builder.Append(" ");
                }
            }

            var p = new System.Diagnostics.Process();
            p.StartInfo = new ProcessStartInfo(filePath, builder.ToString());

            var uri = new Uri(filePath);
            // The working directory is set to the executable's own folder, so relative paths
            // inside the launched program resolve next to it.
            p.StartInfo.WorkingDirectory = Directory.GetParent(uri.LocalPath).FullName;

            // EnableRaisingEvents must be true for Exited to fire; FinishExternalFile then removes
            // the tracking entry and the icon. The process is not added to externalProcessList
            // here.
            p.EnableRaisingEvents = true;
            p.Exited += new EventHandler(FinishExternalFile);

            if (style != null)
            {
                p.StartInfo.WindowStyle = style.Value;
            }

            p.Start();

            return p;
        }

        private string GetDiscId(string contentId, string grade)
        {
            return CommonUtil.GetDiscId(contentId, grade);
        }

        /// <summary>
        /// コンテンツ用学習履歴データベースのコピーを作成します。
        /// </summary>
        /// <param name="orignalDbPath"></param>
        private string CopyContentDb(string orignalDbPath)
        {
            // Copies the source database only when the requested path differs from the cached
            // contentDbPath; otherwise the existing copy path is returned unchanged. The cache is
            // cleared in FinishContentToStartContent, so the next content always gets a fresh
            // copy.
            var isUpdate = false;

            // どの科目のコンテンツか分からない場合はオープンしたコンテンツをコピー
            if (string.IsNullOrEmpty(contentDbPath))
            {
                contentDbPath = orignalDbPath;
                isUpdate = true;
            }
            // 科目が変わっている場合はオープンした科目のコンテンツで更新
            else if (contentDbPath != orignalDbPath)
            {
                contentDbPath = orignalDbPath;
                isUpdate = true;
            }

            // コンテンツ用学習履歴データベースの再作成
            if (isUpdate)
            {
                var tempPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2");
                contentDbCopyPath = Path.Combine(tempPath, "contentOrignal.db");

                // File.Copy below does not overwrite, so any old copy is deleted first; the folder
                // is created because DeleteDecryptFolder may have removed it.
                if (File.Exists(contentDbCopyPath))
                {
                    File.Delete(contentDbCopyPath);
                }

                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // Web sources are downloaded to the copy path; local sources are given as URIs and
                // turned into file paths before copying.
                if (CommonUtil.IsWebApp(orignalDbPath))
                {
                    var contentsManager = new ContentsManager();
                    contentsManager.DownloadFile(orignalDbPath, contentDbCopyPath, false);
                }
                else
                {
                    File.Copy(new Uri(orignalDbPath).LocalPath, contentDbCopyPath);
                }

                FileAttributes attribute = File.GetAttributes(contentDbCopyPath);
                // Clears only the read-only flag, which a copy from read-only media can carry, so
                // the copy can be written; other attributes stay as they were.
                File.SetAttributes(contentDbCopyPath, attribute & ~FileAttributes.ReadOnly);
                logger.Info(string.Format("コンテンツDBをコピーしました。{0} > {1}", new Uri(orignalDbPath).LocalPath, contentDbCopyPath));
            }

            return contentDbCopyPath;
        }

        private void AlertLeaningHistoryDbNotFound()
        {
        }

        /// <summary>
        /// ファイル選択ダイアログを開く処理
        /// </summary>
        /// <param name="defaultFileName">デフォルトのファイル名</param>
        /// <returns>選択したファイルのパス</returns>
        private string OpenFileSelectDialog(string defaultFileName)
        {
            // Returns an empty string when the dialog is cancelled. CheckFileExists is false, so a
            // name that does not yet exist can be returned.
            var selectedFilePath = "";

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = defaultFileName;
            ofd.Multiselect = false;
            ofd.RestoreDirectory = true;
            ofd.CheckFileExists = false;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                selectedFilePath = ofd.FileName;
            }

            return selectedFilePath;
        }

        /// <summary>
        /// デジタル教材学習終了時のログイン回数の増加処理を行う
        /// </summary>
        private void WriteLoinInfoByFinishContent()
        {
            // Skips writing when history type 1 is combined with local save. Every other
            // combination records the login for the open content with a final argument of false.
            CommonInfo info = CommonUtil.GetCommonInfo();

            if (info.HistoryType == 1 && info.HistorySaveType == (int)PFConstants.HistorySaveTypes.Local)
            {
                return;
            }

            learningHistoryLogic.WriteLoginInfo(openContentId, info.Grade, info.Clazz, info.Number, false);
        }

        /// <summary>
        /// ソフトウェアキーボードが閉じられるまで監視を行う処理
        /// </summary>
        private void MonitoringUntilSoftwareKeyboardClosed()
        {
            // Runs on a background task in two phases. First it polls every 100 ms until the
            // on-screen keyboard appears. Then it waits until two checks taken 500 ms apart both
            // find it hidden. If the flag is cleared from outside, for example by
            // FinishContentToStartContent, both loops stop and the callback is skipped.
            Task.Factory.StartNew(() =>
            {
                this.isStartMonitoringSoftwareKeyboardClosed = true;
                while (!WindowUtil.IsShowSoftwareKeyboard() && this.isStartMonitoringSoftwareKeyboardClosed)
                {
                    Thread.Sleep(100);
                }

                var isClosed = false;
                while (this.isStartMonitoringSoftwareKeyboardClosed)
                {
                    if (WindowUtil.IsShowSoftwareKeyboard())
                    {
                        // A keyboard seen again resets the pending close, so a brief hide followed
                        // by a re-show does not count as closed.
                        isClosed = false;
                        Thread.Sleep(100);
                        continue;
                    }

                    if (isClosed)
                    {
                        break;
                    }

                    isClosed = true;
                    Thread.Sleep(500);
                }

                if (this.isStartMonitoringSoftwareKeyboardClosed)
                {
                    try
                    {
                        var jsHelper = new JavaScriptHelper(wbb);
                        // A failure here is logged as a warning and not rethrown, because nothing
                        // on the background task would observe the exception.
                        jsHelper.InvokeScript("kbnHideSoftwareKeyboardCallback", null);
                    }
                    catch (Exception e)
                    {
                        this.logger.Warn("ソフトウェアキーボードを閉じる際のコールバック呼び出しに失敗しました。(処理は続行します) > " + e.StackTrace);
                    }
                }

                // Cleared on every exit path, so a later call can start a new monitor.
                this.isStartMonitoringSoftwareKeyboardClosed = false;
            });
        }

        /// <summary>
        /// contents.xmlファイルの作成年度情報を取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="discId">ディスクID</param>
        private string GetContentsXmlNendo(string contentId, string discId)
        {
            try
            {
                logger.Start();

                // Looks for contents.xml directly inside <disc folder>\Contents\conf\ on the disc
                // matching discId. It returns an empty string when the file is not found;
                // otherwise it returns the year value read from the XML.
                var contentsXmlName = "contents.xml";
                var targetFolderPath = @"Contents\conf\";
                var contentRomPath = GetTargetPathForROM(contentsXmlName, contentId, discId, targetFolderPath);

                if (string.IsNullOrEmpty(contentRomPath))
                {
                    return string.Empty;
                }
                else
                {
                    var uri = new Uri(contentRomPath);
                    ContentInfo info = CommonUtil.ReadXmlFile<ContentInfo>(uri.LocalPath);
                    return info.Nendo;
                }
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
        /// contents.xmlファイルの標準リソースかどうか情報を取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="discId">ディスクID</param>
        private string GetContentsXmlStandardId(string contentId, string discId)
        {
            try
            {
                logger.Start();

                // Same lookup as GetContentsXmlNendo, but returns the IsStandardRom value from the
                // same file, or an empty string when no disc matches.
                var contentsXmlName = "contents.xml";
                var targetFolderPath = @"Contents\conf\";
                var contentRomPath = GetTargetPathForROM(contentsXmlName, contentId, discId, targetFolderPath);

                if (string.IsNullOrEmpty(contentRomPath))
                {
                    return string.Empty;
                }
                else
                {
                    Uri uri = new Uri(contentRomPath);
                    ContentInfo info = CommonUtil.ReadXmlFile<ContentInfo>(uri.LocalPath);
                    return info.IsStandardRom;
                }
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
        /// 再生を終了した際にコンテンツのトップ画面を表示する
        /// </summary>
        public void FinishContentToStartContent()
        {
            try
            {
                this.logger.Start();

                // Does nothing when no content is open, so calling it twice is harmless.
                if (openContentId == null)
                {
                    return;
                }

                // The history sync runs in the background so navigation is not blocked. The
                // current sync is stopped before a new one starts.
                Task.Factory.StartNew(() =>
                {
                    learningHistoryLogic.StopSyncLocalToServer();
                    learningHistoryLogic.SyncLocalToServer();
                });

                ExternalToolHelper.GetInstance().DisposeCleanJudgment();

                // デジタル教材起動前にPCの画面情報を元に戻す
                ChangeFullScreenMode(1);

                // 再生を終了してコンテンツのトップ画面へ
                var pageUri = CommonUtil.GetFullPathForPF(@"..\..\web\html\index.html");
                // The page is given the ID of the content that just ended, so the top page can
                // start from it. This must run before openContentId is cleared below.
                pageUri = pageUri + "?startContentId=" + openContentId;
                PageTransition(pageUri);

                // トップ画面の学習履歴エリアを再読込するために、起動を終了したコンテンツが存在する行の作成日時を更新する
                UpdateReturnConentsInfo(openContentId, string.Empty);

                // 利用者情報を初期化
                this.useInfo = null;

                // ユーザDBの解放
                if (this.userConn != null)
                {
                    // Closes the user database connection and clears the reference, so the next
                    // content opens its own.
                    DBUtil.CloseDb(this.userConn);
                    this.userConn = null;
                }

                // Web教材コピー場所等初期化
                this.contentDbCopyPath = null;
                // Clearing both fields makes the next CopyContentDb call make a fresh copy. The
                // copy folder is then deleted.
                this.contentDbPath = null;

                // Web教材コピー用のフォルダを削除
                this.DeleteDecryptFolder();

                // ログイン回数の増加
                this.WriteLoinInfoByFinishContent();

                // 設定情報の初期化
                contentSettingStatus = new List<ContentSetting>();
                commonInfoStatus = new CommonInfo();


                // Session fields are reset only after every step above that reads them has run.
                BridgeContent.openContentId = null;
                BridgeContent.openGrade = null;
                this.stopWatchProcess = null;
                this.isContentRomStart = false;
                isOnlineStartContent = false;

                SetEnabledBrowserShortcut(false);

                //ソフトウェアキーボード再生成のための処理(202104)
                this.isStartMonitoringSoftwareKeyboardClosed = false;

                // Unloads the second browser view by clearing its URL.
                wbv.Url = null;

                SetOnlineMode(false);
            }
            catch (Exception e)
            {
                this.logger.Error(e);
                throw e;
            }
            finally
            {
                this.logger.End();
            }
        }
    }
}
